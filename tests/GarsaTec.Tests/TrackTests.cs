/*
 * Checks how a list of Track objects sorts, how CompareTo treats a null or a non-Track argument,
 * and how Key joins a track's name with its layout.
 */
using System.Collections.Generic;
using Xunit;

namespace GarsaTec.Tests
{
    public class TrackTests
    {
        [Fact]
        public void Tracks_sort_by_favorite_then_title_and_key_joins_the_layout()
        {
            var spa = new Track("spa", "gp", "Spa", "BE");
            var monza = new Track("monza", "", "Monza", "IT");
            var imola = new Track("imola", "", "Imola", "IT");
            imola.favorite = 2;
            var tracks = new List<Track> { spa, monza, imola };
            tracks.Sort();

            Assert.Equal(new[] { imola, monza, spa }, tracks);
            // Comparing with null or with an object that is not a Track gives 1.
            Assert.Equal(1, spa.CompareTo(null));
            Assert.Equal(1, spa.CompareTo("spa"));
            Assert.Equal("spa-gp", spa.Key());
            // An empty layout gives the name alone, without a '-'.
            Assert.Equal("monza", monza.Key());
        }
    }
}
