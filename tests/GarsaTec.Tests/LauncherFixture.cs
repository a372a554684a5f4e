/*
 * Runs the laptimes server on a background thread and the launcher form on an STA thread, once for
 * all tests in the launcher collection. Settings point at the local server, a script used as the
 * game executable, and a fresh temporary game folder. Tests then speak to the launcher through
 * PageClient over its WebSocket and use WaitFor to poll for effects.
 */
using GarsaTec.Properties;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

namespace GarsaTec.Tests
{
    /// <summary>
    /// The launcher started as Program starts it, with the laptimes stand-in beside it on 127.0.0.1:8070.
    /// </summary>
    public class LauncherFixture
    {
        public LauncherFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Makes relative paths resolve from the test output folder.
            Directory.SetCurrentDirectory(dir);
            var server = new Thread(() => LaptimesServer.Program.Main(new[] { "8070", Path.Combine(dir, "data") }));
            server.IsBackground = true;
            server.Start();

            // These settings are filled in before the UI thread creates the form.
            Settings.Default.server = "http://127.0.0.1:8070";
            // Five parent steps lead from the output folder to the folder that holds stubs.
            Settings.Default.acExe = Path.GetFullPath(Path.Combine(dir, "../../../../../stubs/Game/acs_pro.sh"));
            Settings.Default.user = "";
            NewGameFolder();

            var loaded = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                var form = new SdLauncher();
                form.Load += (s, e) => loaded.Set();
                Application.Run(form);
            });
            // Windows Forms needs a single-threaded apartment for the thread that runs its message
            // loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Waits up to 60 seconds for the form's Load event, and fails the fixture if it never
            // fires.
            Assert.True(loaded.WaitOne(60000), "the form did not load");
        }

        /// <summary>
        /// Points the settings at an empty game folder, with the documents' cfg folder that race.ini goes into.
        /// </summary>
        public static string NewGameFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call makes its own
            // folder.
            string path = Path.Combine(Path.GetTempPath(), "acpro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(path, "docs", "cfg"));
            Settings.Default.acPath = path;
            Settings.Default.acDocs = Path.Combine(path, "docs");
            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds in all, then checks once more so
            // that a late success still passes.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }

    /// <summary>
    /// xUnit creates one LauncherFixture for every class in this collection, so the server and form
    /// start only once.
    /// </summary>
    [CollectionDefinition("launcher")]
    public class LauncherCollection : ICollectionFixture<LauncherFixture>
    {
    }

    /// <summary>
    /// The page's side of the WebSocket on port 9045.
    /// </summary>
    public class PageClient : IDisposable
    {
        private readonly WebSocket socket = new WebSocket("ws://127.0.0.1:9045/");
        private readonly BlockingCollection<string> messages = new BlockingCollection<string>();

        public PageClient()
        {
            // The handler is attached before Connect so that no early message is missed.
            socket.OnMessage += (s, e) => messages.Add(e.Data);
            socket.Connect();
            Assert.Equal(WebSocketState.Open, socket.ReadyState);
        }

        public void Send(string message)
        {
            socket.Send(message);
        }

        /// <summary>
        /// The next message that starts with prefix; the game's state, sent every 3 seconds, is passed over.
        /// </summary>
        public string Next(string prefix)
        {
            string message;
            var deadline = DateTime.Now.AddSeconds(15);
            // Each take waits up to 15 seconds, and the loop also ends once 15 seconds have passed
            // in total, so a steady stream of other messages cannot hold it forever.
            while (messages.TryTake(out message, 15000) && DateTime.Now < deadline)
            {
                if (message.StartsWith(prefix))
                    return message;
            }
            throw new TimeoutException("no message " + prefix);
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
