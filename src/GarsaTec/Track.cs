/*
 * Holds one track's descriptive data and tags, builds a lookup key from name and layout, and
 * orders tracks favorites first, then by title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarsaTec
{
    public class Track : IComparable {        
        public string Name { get; set; }
        public string Layout { get; set; }
        public string Title { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Length { get; set; }

        /// <summary>
        /// Created empty in the constructor; only addTag and hasTag touch it.
        /// </summary>
        private List<string> Tags;

        /// <summary>
        /// Ranking weight used by CompareTo, where higher values sort earlier; the constructor
        /// leaves it at 0.
        /// </summary>
        public int favorite;

        public Track(string name, string layout, string title, string country) {
            Name = name;
            Title = title;
            Layout = layout;
            Country = country;
            Tags = new List<string>();
        }

        public void addTag(string tag) {
            this.Tags.Add(tag);
        }

        public bool hasTag(string tag) {
            return this.Tags.Contains(tag);
        }

        /// <summary>
        /// For example Name "spa" with Layout "gp" gives "spa-gp", while an empty Layout gives just
        /// "spa".
        /// </summary>
        public string Key() {
            if (this.Layout != String.Empty) {
                return this.Name + "-" + this.Layout;
            }
            else {
                return this.Name;
            }
        }

        public int CompareTo(object t)
        {
            // A null or non-Track argument returns 1, placing this track after it.
            if (t == null) return 1;

            var track = t as Track;
            if (track == null) return 1;

            // Reversed order: a track with favorite 2 compares as -1 against one with favorite 1,
            // so it sorts first.
            if (this.favorite > track.favorite)
            {
                return -1;
            }

            if (this.favorite < track.favorite)
            {
                return 1;
            }

            // Equal favorite values fall back to comparing titles as strings.
            return this.Title.CompareTo(track.Title);
        }
    }
}
