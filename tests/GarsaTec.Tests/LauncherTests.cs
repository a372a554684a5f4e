/*
 * End-to-end tests against the running launcher. They fetch its pages from port 8065, send page
 * commands over the WebSocket through PageClient, and log in at the laptimes server with
 * Player.auth. They read and set SdLauncher's static state directly.
 */
using GarsaTec.Properties;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace GarsaTec.Tests
{
    /// <summary>
    /// Sharing the "launcher" collection with RaceTests makes xUnit run these tests one at a time,
    /// since they all change SdLauncher.player and Settings.
    /// </summary>
    [Collection("launcher")]
    public class LauncherTests
    {

        [Fact]
        public void The_started_form_serves_its_pages_and_accepts_the_socket()
        {
            using (var web = new WebClient())
            {
                // The "?ver=" query does not reach the file lookup, so this fetches the file named
                // login and checks it for "login:".
                Assert.Contains("login:", web.DownloadString("http://127.0.0.1:8065/login?ver=" + SdLauncher.version));
                Assert.Contains("function start", web.DownloadString("http://127.0.0.1:8065/launcher.js"));
                // WebClient turns the 404 for an absent file into a WebException that carries the
                // response.
                var missing = Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:8065/missing"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
            // The empty block only checks that a socket to the page handler opens and closes
            // without throwing.
            using (new PageClient())
            {
            }
        }

        [Fact]
        public void Login_from_the_page_remembers_the_player_and_a_wrong_password_is_refused()
        {
            // Resetting to null means the wait below can only succeed through this login.
            SdLauncher.player = null;
            using (var page = new PageClient())
            {
                page.Send("login:racer secret");
                LauncherFixture.WaitFor(() => SdLauncher.player != null);
                Assert.Equal("Rita", SdLauncher.player.firstname);
                // The "login" command passes remember=true, so the pair is stored exactly as
                // typed.
                Assert.Equal("racer secret", Settings.Default.user);

                // A wrong password gets a 403 from the server, so auth returns null and the
                // launcher's player goes back to null.
                page.Send("login:racer wrong");
                LauncherFixture.WaitFor(() => SdLauncher.player == null);
            }
        }

        [Fact]
        public void Player_auth_without_remember_leaves_the_stored_user()
        {
            // Clearing first means the final assert can show that auth with remember=false did not
            // write the setting.
            Settings.Default.user = "";
            Player player = Player.auth("pilot", "fast", false);
            Assert.Equal("76561190000000002", player.guid);
            Assert.Equal("Pilot", player.lastname);
            Assert.Equal("", Settings.Default.user);
        }

        [Fact]
        public void The_page_gets_the_event_and_the_player_info()
        {
            SdLauncher.player = Player.auth("racer", "secret", true);
            using (var page = new PageClient())
            {
                page.Send("event");
                // The event reply must name the car "roc_car", quoted as JSON.
                Assert.Contains("\"roc_car\"", page.Next("event:"));
                page.Send("info");
                Assert.Contains("\"Racer\"", page.Next("info:"));
            }
        }

        [Fact]
        public void Starting_with_a_car_the_server_does_not_have_is_cancelled()
        {
            LauncherFixture.NewGameFolder();
            SdLauncher.player = Player.auth("racer", "secret", true);
            using (var page = new PageClient())
            {
                // "nocar" has no folder on the laptimes server, which answers 404 for it, and the
                // page is expected to receive "cancel".
                page.Send("start:nocar|red|roc_track|gp");
                page.Next("cancel");
            }
        }

        [Fact]
        public void Install_downloads_a_missing_car_and_checks_its_hash()
        {
            string acPath = LauncherFixture.NewGameFolder();
            // The car is absent from the new game folder, so install_car downloads it and returns
            // true once the hashes agree.
            Assert.True(SdLauncher.install_car("roc_car"));
            string kn5 = Path.Combine(acPath, "content", "cars", "roc_car", "roc_car.kn5");
            Assert.True(File.Exists(kn5));

            // Appending to the model changes its MD5, so the folder hash no longer matches the
            // server's and install_car returns false.
            File.AppendAllText(kn5, "changed");
            Assert.False(SdLauncher.install_car("roc_car"));
        }

        [Fact]
        public void Publish_and_unpublish_move_the_folder_and_restore_the_kn5_bytes()
        {
            string acPath = LauncherFixture.NewGameFolder();
            foreach (string type in new[] { "cars", "tracks" })
            {
                // Unpublished content sits under "cars-roc" or "tracks-roc". Publishing moves it
                // into "cars" or "tracks".
                string hidden = Path.Combine(acPath, "content", type + "-roc", "mine");
                string shown = Path.Combine(acPath, "content", type, "mine");
                Directory.CreateDirectory(hidden);
                Directory.CreateDirectory(Path.Combine(acPath, "content", type));
                // 300 bytes counting 0 to 255, then wrapping to 0 to 43, so any byte change in the
                // model can be detected.
                byte[] model = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(Path.Combine(hidden, "mine.kn5"), model);
                File.WriteAllText(Path.Combine(hidden, "ui.json"), "{}");

                if (type == "cars")
                    SdLauncher.publish_car("mine");
                else
                    SdLauncher.publish_track("mine");
                Assert.False(Directory.Exists(hidden));
                // Published, the model's bytes differ from the original while ui.json stays the
                // same, so only the .kn5 is changed.
                Assert.NotEqual(model, File.ReadAllBytes(Path.Combine(shown, "mine.kn5")));
                Assert.Equal("{}", File.ReadAllText(Path.Combine(shown, "ui.json")));

                if (type == "cars")
                    SdLauncher.unpublish_car("mine");
                else
                    SdLauncher.unpublish_track("mine");
                Assert.False(Directory.Exists(shown));
                // Unpublishing must give back the exact original bytes.
                Assert.Equal(model, File.ReadAllBytes(Path.Combine(hidden, "mine.kn5")));
                Assert.Equal("{}", File.ReadAllText(Path.Combine(hidden, "ui.json")));
            }
        }
    }
}
