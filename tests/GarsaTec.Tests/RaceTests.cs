/*
 * Tests the graphics layout and a full race run. The race test starts a race from the page and
 * checks the written race.ini and the "acactive" reply. It then acts as the game: it creates the
 * shared-memory page and writes frames, and waits until the launcher has read each one. The laps
 * it posts are then checked on the laptimes server.
 */
using AssettoCorsaSharedMemory;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace GarsaTec.Tests
{
    [Collection("launcher")]
    public class RaceTests
    {
        /// <summary>
        /// Increases with each frame, so the handler can tell whether the launcher has read the
        /// frame just written or an earlier one.
        /// </summary>
        private int packetId;

        [Fact]
        public void The_graphics_page_keeps_the_games_offsets()
        {
            // Offsets near the start, middle and end pin down the Pack=4 Unicode layout of the
            // page.
            Assert.Equal(132, (int)Marshal.OffsetOf(typeof(Graphics), "CompletedLaps"));
            Assert.Equal(144, (int)Marshal.OffsetOf(typeof(Graphics), "iLastTime"));
            Assert.Equal(268, (int)Marshal.OffsetOf(typeof(Graphics), "Flag"));
        }

        [Fact]
        public void A_race_is_started_from_the_page_and_its_two_laps_are_posted()
        {
            string acPath = LauncherFixture.NewGameFolder();
            SdLauncher.player = Player.auth("pilot", "fast", true);
            using (var page = new PageClient())
            {
                page.Send("start:roc_car|red|roc_track|gp");
                // Set once the launcher has started the game process.
                LauncherFixture.WaitFor(() => SdLauncher.acProcess != null);
                string ini = File.ReadAllText(Path.Combine(acPath, "docs", "cfg", "race.ini"));
                Assert.Contains("TRACK=roc_track", ini);
                Assert.Contains("SKIN=red", ini);
                Assert.Contains("CONFIG_TRACK=gp", ini);
                Assert.Contains("DRIVER_NAME=Paul Pilot", ini);
                Assert.Contains("GUID=76561190000000002", ini);
                Assert.DoesNotContain("{", ini);
                // Starting the race also installs the track folder in the game folder.
                Assert.True(Directory.Exists(Path.Combine(acPath, "content", "tracks", "roc_track")));
                page.Next("acactive");

                // The game's part: under Mono only this process sees the shared memory.
                var read = new AutoResetEvent(false);
                // Subscribed before the page exists, so the first read after connecting is caught.
                SdLauncher.AcSharedMemory.GraphicsUpdated += (s, e) =>
                {
                    if (e.Graphics.PacketId == packetId)
                        read.Set();
                };
                // Creating the named mapping lets the launcher's 2-second connection retry find
                // it.
                using (var memory = MemoryMappedFile.CreateNew("Local\\acpmf_graphics", Marshal.SizeOf(typeof(Graphics))))
                {
                    Frame(memory, read, AC_STATUS.AC_LIVE, 0, 0, AC_FLAG_TYPE.AC_NO_FLAG);
                    Frame(memory, read, AC_STATUS.AC_LIVE, 1, 61000, AC_FLAG_TYPE.AC_NO_FLAG);
                    // Lap count goes 0, then 1, then back to 0, and no lap time has been collected
                    // yet.
                    Frame(memory, read, AC_STATUS.AC_LIVE, 0, 0, AC_FLAG_TYPE.AC_NO_FLAG);
                    Assert.Empty(SdLauncher.laptimes);

                    Frame(memory, read, AC_STATUS.AC_LIVE, 1, 62000, AC_FLAG_TYPE.AC_NO_FLAG);
                    Frame(memory, read, AC_STATUS.AC_LIVE, 2, 63000, AC_FLAG_TYPE.AC_CHECKERED_FLAG);
                    JObject posted = JObject.Parse(page.Next("info:").Substring(5));
                    Assert.Equal(1, (int)posted["laps"]);
                    // One lap of 125000 ms is stored. That is 62000 + 63000, the last-lap times
                    // written after the count went back to 0. The 61000 before the reset is not
                    // part of it.
                    Assert.Equal(125000, (int)posted["best"]);
                    DateTimeOffset time = DateTimeOffset.Parse((string)LaptimesServer.Program.laps.Last()["time"], CultureInfo.InvariantCulture);
                    // The lap's time field must parse and be within 5 minutes of now.
                    Assert.True(Math.Abs((DateTimeOffset.Now - time).TotalMinutes) < 5);

                    // AC_OFF makes the launcher send the player info again and clear goneLive.
                    Frame(memory, read, AC_STATUS.AC_OFF, 0, 0, AC_FLAG_TYPE.AC_NO_FLAG);
                    page.Next("info:");
                    Assert.False(SdLauncher.goneLive);
                }

                SdLauncher.acProcess.Kill();
                // Killing the game process must make the page receive "acstopped".
                page.Next("acstopped");
            }
        }

        /// <summary>
        /// Marshals one Graphics with a new PacketId into a buffer and writes it at offset 0, where
        /// the launcher reads. It then waits up to 10 s for the handler to see that PacketId. The
        /// AutoResetEvent resets after each wait.
        /// </summary>
        private void Frame(MemoryMappedFile memory, AutoResetEvent read, AC_STATUS status, int completedLaps, int lastTime, AC_FLAG_TYPE flag)
        {
            var graphics = new Graphics { PacketId = ++packetId, Status = status, CompletedLaps = completedLaps, iLastTime = lastTime, Flag = flag };
            byte[] bytes = new byte[Marshal.SizeOf(typeof(Graphics))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // fDeleteOld is false because the fresh buffer holds no earlier structure to free.
            Marshal.StructureToPtr(graphics, handle.AddrOfPinnedObject(), false);
            handle.Free();
            using (var stream = memory.CreateViewStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            Assert.True(read.WaitOne(10000), "frame " + packetId + " was not read");
        }
    }
}
