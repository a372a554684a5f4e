/*
 * Runs a full-screen launcher whose interface is a local web page in an embedded browser, served
 * by a local HTTP server, while a WebSocket server pushes status strings to that page. Keys and
 * the first game controller's hat switch become calls of script functions in the page. Starting a
 * race installs and hash-checks the car and track from a remote server, fills a race config
 * template, launches the game and follows its shared memory to post lap results. Form1_Load must
 * run first, since it sets the instance, servers and salt that the static methods use.
 */
using AssettoCorsaSharedMemory;
using Newtonsoft.Json.Linq;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebSocketSharp.Server;

namespace GarsaTec
{
    public partial class SdLauncher : Form
    {
        static string salt1 = "YOUR_SALT_1";
        public const string HttpAuthToken = "YOUR_AUTH_TOKEN";

        public static string version = "1.0.0";
        public static string car;
        public static string skin;
        public static string track;
        public static string layout;
        /// <summary>
        /// Form1_Load sets this from saved credentials; startGame, PostLap and getPlayerInfo all
        /// read its guid, so they need a logged-in player.
        /// </summary>
        public static Player player;
        public static DateTime? timer;
        /// <summary>
        /// Created anew for each form and written into race.ini in place of the {guid} placeholder.
        /// </summary>
        public static Guid guid;
        /// <summary>
        /// Ticks of the last Return press, used by ProcessCmdKey to debounce starts.
        /// </summary>
        long lastKeyEvent;
        /// <summary>
        /// Assigned only in Form1_Load, so a PostLap before the form has loaded would build its
        /// checksum with this part empty.
        /// </summary>
        private string salt2;
        public static AssettoCorsaSharedMemory.AssettoCorsa AcSharedMemory;

        DirectInput di;
        IList<DeviceInstance> gameController;
        Joystick j;
        public static string screen;
        /// <summary>
        /// Raised by joyTimer_Tick after a controller error; timer1_Tick sees it within 3 s and
        /// calls connectJoystick.
        /// </summary>
        private bool reconnectJoystick;

        WebSocketServer wssv;
        SimpleHTTPServer webServer;
        public static Process acProcess;
        /// <summary>
        /// Assigned in Form1_Load, not in the constructor; static methods reach the form through
        /// Instance and fail if they run before load.
        /// </summary>
        private static SdLauncher _instance;

        /// <summary>
        /// Highest CompletedLaps value seen from the game in the current session; a lower value
        /// from the game is taken as a restart.
        /// </summary>
        public static int completedLaps = 0;
        public static int drivenLaps = 0;
        /// <summary>
        /// Lap times in milliseconds in order of completion; cleared on restart and whenever the
        /// game leaves live status.
        /// </summary>
        public static List<int> laptimes = new List<int>();

        // is set to true as soon as AC goes live
        public static bool goneLive = false;
        public static int lapContingent = 47;

        public static bool lap_valid = true;

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// Reads up to 256 characters of the foreground window's title and returns null when the
        /// title is empty or the call fails.
        /// </summary>
        string GetActiveWindowTitle()
        {
            StringBuilder Buff = new StringBuilder(256);
            IntPtr handle = GetForegroundWindow();
            if (GetWindowText(handle, Buff, 256) > 0)
            {
                return Buff.ToString();
            }
            return null;
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops both servers before saving user settings, so settings changed at runtime are
        /// written before the application exits.
        /// </summary>
        public void Exit()
        {
            wssv.Stop();
            webServer.Stop();
            Properties.Settings.Default.Save();
            Application.Exit();
        }

        /// <summary>
        /// Posts one lap as form fields and relays the server's reply to every WebSocket client; it
        /// returns true whenever it returns at all, because a WebClient failure throws instead.
        /// </summary>
        public bool PostLap(int laptime, bool valid)
        {
            using (var clt = new WebClient())
            {
                clt.Headers.Add("Auth-token: " + HttpAuthToken);
                var Config = new System.Collections.Specialized.NameValueCollection();
                Config["username"] = player.guid;
                Config["laptime"] = laptime.ToString();
                // Local time with its UTC offset, so 14:05:09 at UTC+1 ends in T14:05:09+01:00;
                // this exact string also goes into the checksum.
                Config["time"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                Config["valid"] = valid ? "1" : "0";
                // The checksum joins time, laptime and username in this fixed order with both
                // salts and a literal between them, so reordering or reformatting any field
                // changes the value sent.
                Config["verify"] = getHashSha256(Config["time"] + salt1 + Config["laptime"] + "X5Z" + Config["username"] + salt2);
                var response = clt.UploadValues(Properties.Settings.Default.server + "/remote/lap", "POST", Config);
                var responseString = Encoding.UTF8.GetString(response);
                wssv.WebSocketServices.Broadcast("info:" + responseString);
            }
            return true;
        }

        public static string getPlayerInfo()
        {
            using (var clt = new WebClient())
            {
                clt.Headers.Add("Auth-token: " + HttpAuthToken);
                return clt.DownloadString(Properties.Settings.Default.server + "/remote/info/" + player.guid);
            }
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the text rather than UTF-8, and returns the
        /// 32-byte digest as 44 Base64 characters.
        /// </summary>
        public static string getHashSha256(string text)
        {
            SHA256Managed sha256 = new SHA256Managed();
            return Convert.ToBase64String(sha256.ComputeHash(new UnicodeEncoding().GetBytes(text)));
        }

        public static string getEvent()
        {
            using (var clt = new WebClient())
            {
                clt.Headers.Add("Auth-token: " + HttpAuthToken);
                return clt.DownloadString(Properties.Settings.Default.server + "/remote/event");
            }
        }

        /// <summary>
        /// XORs each input byte with the key repeated cyclically: with a 3-byte key, input index 4
        /// uses key index 1 (4 % 3). Applying it twice with the same key restores the input, which
        /// is how publish and unpublish undo each other.
        /// </summary>
        private static void Vernam(byte[] inBytes, byte[] keyBytes, ref byte[] outBytes)
        {
            int keyLength = keyBytes.Length;
            if (inBytes.Length != outBytes.Length)
                throw new ArgumentException("Ungleiche Länge");

            for (int i = 0; i < inBytes.Length; i++)
                outBytes[i] = (byte)(inBytes[i] ^ keyBytes[i % keyLength]);
        }

        /// <summary>
        /// Transforms in place only files directly in dir whose path ends in kn5, compared
        /// case-sensitively; subfolders and other files stay as they are.
        /// </summary>
        private static void VernamDirectory(string dir)
        {
            foreach (string file in Directory.GetFiles(dir))
            {
                if (file.Substring(file.Length - 3) != "kn5")
                    continue;
                byte[] inBytes = File.ReadAllBytes(file);
                byte[] outBytes = new byte[inBytes.Length];
                Vernam(inBytes, Properties.Resources.roc_key, ref outBytes);
                File.WriteAllBytes(file, outBytes);
            }
        }

        /// <summary>
        /// Builds one 16-byte value by XORing the MD5 of every file in dir and all subfolders into
        /// a single array. XOR makes the result independent of file order, and two identical files
        /// cancel each other out.
        /// </summary>
        private static string hashDirectory(string dir, byte[] hash = null)
        {
            string[] files = Directory.GetFiles(dir);
            byte[] hashPart;

            if (hash == null)
            {
                // The top-level call starts from zeros; recursive calls receive this same array
                // and add into it, so their own return values are not needed.
                hash = new byte[16];
                for (int i = 0; i < 16; i++)
                    hash[i] = 0;
            }

            using (var md5 = MD5.Create())
            {
                foreach (var file in files)
                {
                    using (var stream = File.OpenRead(file))
                    {
                        hashPart = md5.ComputeHash(stream);
                        for (int i = 0; i < 16; i++)
                            hash[i] ^= hashPart[i];
                    }
                }
            }

            foreach (var sdir in Directory.GetDirectories(dir))
                hashDirectory(sdir, hash);

            // Yields 32 lowercase hex digits without dashes, the form that install_file compares
            // with the server's md5 text.
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
        }

        public static void publish_track(string track)
        {
            if (Directory.Exists(Properties.Settings.Default.acPath + @"\content\tracks-roc\" + track))
            {
                Directory.Move(Properties.Settings.Default.acPath + @"\content\tracks-roc\" + track, Properties.Settings.Default.acPath + @"\content\tracks\" + track);
                VernamDirectory(Properties.Settings.Default.acPath + @"\content\tracks\" + track);
            }
        }

        public static void unpublish_track(string track)
        {
            if (Directory.Exists(Properties.Settings.Default.acPath + @"\content\tracks\" + track))
            {
                Directory.Move(Properties.Settings.Default.acPath + @"\content\tracks\" + track, Properties.Settings.Default.acPath + @"\content\tracks-roc\" + track);
                VernamDirectory(Properties.Settings.Default.acPath + @"\content\tracks-roc\" + track);
            }
        }

        public static void publish_car(string car)
        {
            if (Directory.Exists(Properties.Settings.Default.acPath + @"\content\cars-roc\" + car))
            {
                Directory.Move(Properties.Settings.Default.acPath + @"\content\cars-roc\" + car, Properties.Settings.Default.acPath + @"\content\cars\" + car);
                VernamDirectory(Properties.Settings.Default.acPath + @"\content\cars\" + car);
            }
        }

        public static void unpublish_car(string car)
        {
            if (Directory.Exists(Properties.Settings.Default.acPath + @"\content\cars\" + car))
            {
                Directory.Move(Properties.Settings.Default.acPath + @"\content\cars\" + car, Properties.Settings.Default.acPath + @"\content\cars-roc\" + car);
                VernamDirectory(Properties.Settings.Default.acPath + @"\content\cars-roc\" + car);
            }
        }

        /// <summary>
        /// Accepts a single path segment only: null, any invalid file-name character such as a
        /// backslash, or a name of only dots and spaces like ".." (which trims to empty) is
        /// rejected.
        /// </summary>
        private static bool IsFolderName(string name)
        {
            return name != null
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.Trim('.', ' ').Length > 0;
        }

        /// <summary>
        /// type is singular and gets an s appended, so ("car", "x") maps to content\cars\x locally
        /// and to /content/cars/x.zip and x.md5 on the server. The zip is fetched only when the
        /// folder is missing, but the md5 is fetched and checked on every call.
        /// </summary>
        public static bool install_file(string type, string file)
        {
            if (!IsFolderName(file))
                return false;

            string hash;
            using (var clt = new WebClient())
            {
                try
                {
                    if (!Directory.Exists(Properties.Settings.Default.acPath + @"\content\" + type + @"s\" + file))
                    {
                        string tmp_path = Path.GetTempFileName();
                        try
                        {
                            clt.DownloadFile(Properties.Settings.Default.server + "/content/" + type + "s/" + file + ".zip", tmp_path);
                            // Extracts into the content type folder itself, so the archive must
                            // hold the item's own top folder for the hash check below to find it.
                            System.IO.Compression.ZipFile.ExtractToDirectory(tmp_path, Properties.Settings.Default.acPath + @"\content\" + type + @"s\");
                        }
                        finally
                        {
                            // Removes the temporary file whether the download or extraction
                            // succeeded or threw.
                            File.Delete(tmp_path);
                        }
                    }
                    hash = clt.DownloadString(Properties.Settings.Default.server + "/content/" + type + "s/" + file + ".md5");
                }
                catch (WebException)
                {
                    // the server does not have it
                    return false;
                }
            }

            // True only when the local hash string equals the server's text exactly, so
            // surrounding whitespace or uppercase digits in the reply make it false.
            return (hashDirectory(Properties.Settings.Default.acPath + @"\content\" + type + @"s\" + file) == hash);
        }

        public static bool install_track(string track)
        {
            return install_file("track", track);
        }

        public static bool install_car(string car)
        {
            return install_file("car", car);
        }

        public static SdLauncher Instance
        {
            get { return _instance; }
        }

        private delegate void StringArgReturningVoidDelegate(string text);

        /// <summary>
        /// Callable from any thread: off the UI thread it re-invokes itself synchronously through
        /// Invoke. Each call schedules its own hide 3 s later on a pool task, independent of any
        /// later message.
        /// </summary>
        public void SetMessage(string msg)
        {
            if (lblMessage.InvokeRequired)
            {
                var d = new StringArgReturningVoidDelegate(SetMessage);
                this.Invoke(d, new object[] { msg });
            }
            else
            {
                lblMessage.Text = msg;
                lblMessage.Visible = true;
                lblMessage.Show();
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(3000);
                    this.Invoke(new Action(() =>
                    {
                        this.HideMessage();
                    }));
                });
            }
        }

        public void HideMessage()
        {
            lblMessage.Hide();
        }

        private void lblMessage_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs for each graphics update from shared memory, every 500 ms as set in startGame; a
        /// lap counts when the game's completed-lap count rises.
        /// </summary>
        public static void ac_GraphicsUpdated(object sender, GraphicsEventArgs g)
        {
            //runde fertig wenn laptimes wächst in graphics die steht hier in millisekunden
            if (g.Graphics.Status == AC_STATUS.AC_LIVE)
            {
                goneLive = true;
                if (completedLaps < g.Graphics.CompletedLaps)
                {
                    completedLaps = g.Graphics.CompletedLaps;
                    drivenLaps++;

                    laptimes.Add(g.Graphics.iLastTime);

                    if (g.Graphics.Flag == AC_FLAG_TYPE.AC_CHECKERED_FLAG)
                    {
                        // With the checkered flag shown at that update and exactly two times
                        // recorded, their sum is posted, e.g. 61000 + 59500 ms posts 120500.
                        if (laptimes.Count == 2)
                        {
                            int laptime = laptimes[0] + laptimes[1];
                            Instance.PostLap(laptime,lap_valid);
                        }
                    }
                }
                else if (g.Graphics.CompletedLaps < completedLaps) //neustart
                {
                    // A drop in CompletedLaps means the session restarted, so counters and
                    // validity reset and the next laps are timed afresh.
                    completedLaps = 0;
                    lap_valid = true;
                    laptimes.Clear();
                }
            }
            else
            {
                // Only the first non-live update after a live phase fetches and pushes player
                // info; goneLive is cleared right after, so later non-live updates skip it.
                if (goneLive)
                {
                    string info = getPlayerInfo();
                    Instance.Send("info:" + info);
                }
                completedLaps = 0;
                laptimes.Clear();
                goneLive = false;
            }
        }

        /// <summary>
        /// A failed install shows a label message and tells the page to cancel; any exception from
        /// installing, writing the file or launching ends in a message box.
        /// </summary>
        public static void startGame()
        {
            try
            {
                // An empty skin or layout is allowed and skips the name check; the car is
                // installed before the track, so a failing track still leaves the car installed.
                if ((!string.IsNullOrEmpty(skin) && !IsFolderName(skin)) || !install_car(car))
                {
                    Instance.SetMessage("Coul'd not load car " + car);
                    Instance.Send("cancel");
                    return;
                }

                if ((!string.IsNullOrEmpty(layout) && !IsFolderName(layout)) || !install_track(track))
                {
                    Instance.SetMessage("Coul'd not load track " + track);
                    Instance.Send("cancel");
                    return;
                }

                string ini_file = Properties.Resources.race_ini;
                ini_file = ini_file.Replace("{car}", car);
                ini_file = ini_file.Replace("{track}", track);
                ini_file = ini_file.Replace("{trackconfig}", layout);
                ini_file = ini_file.Replace("{player}", player.guid);
                ini_file = ini_file.Replace("{playername}", player.firstname + " " + player.lastname);
                ini_file = ini_file.Replace("{guid}", SdLauncher.guid.ToString());
                // string.Replace with a null replacement removes the placeholder, so a null skin
                // leaves that field empty in the file.
                ini_file = ini_file.Replace("{skin}", skin);
                //write temprace.ini file
                File.WriteAllText(Properties.Settings.Default.acDocs + "\\cfg\\race.ini", ini_file);

                acProcess = new Process();
                acProcess.StartInfo.UseShellExecute = false;
                acProcess.StartInfo.FileName = Properties.Settings.Default.acExe;
                acProcess.StartInfo.WorkingDirectory = Properties.Settings.Default.acPath;

                acProcess.Start();

                // Shared memory is created and subscribed once per run, so repeated starts do not
                // attach the handler twice, while Start is called on every launch.
                if (AcSharedMemory == null)
                {
                    AcSharedMemory = new AssettoCorsa();

                    AcSharedMemory.GraphicsInterval = 500;
                    AcSharedMemory.GraphicsUpdated += ac_GraphicsUpdated;
                }
                AcSharedMemory.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " (350)");
            }
        }

        public SdLauncher()
        {
            InitializeComponent();
            webBrowser1.Focus();

            guid = Guid.NewGuid();
        }

        public void button1_Click(object sender, EventArgs e)
        {
            startGame();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Covers the whole primary screen; together with the borderless style set in the
            // designer this makes the window full-screen.
            Bounds = Screen.PrimaryScreen.Bounds;
            // Set first, before anything that may call a static method reaching the form through
            // Instance.
            _instance = this;
            car = "undefined";
            track = "undefined";
            layout = "";
            timer = null;
            connectJoystick();

            // The page connects to port 9045 for status strings and is loaded from port 8065,
            // served from the htdocs folder under the current working directory.
            wssv = new WebSocketServer(IPAddress.Any, 9045);
            wssv.AddWebSocketService<ACSocket>("/");
            wssv.Start();
            webServer = new SimpleHTTPServer(Directory.GetCurrentDirectory() + @"\htdocs", 8065);
            if (Properties.Settings.Default.user != string.Empty)
            {
                try
                {
                    // The saved user holds two space-separated parts; with fewer parts the index
                    // throws, and the catch falls through to the login page.
                    string[] credentials = Properties.Settings.Default.user.Split(' ');
                    player = Player.auth(credentials[0], credentials[1], true);
                    if (player != null)
                    {
                        webBrowser1.Navigate("http://127.0.0.1:8065/launcher?ver=" + version);
                        webBrowser1.Refresh(WebBrowserRefreshOption.Completely);
                    }
                }
                catch
                {
                    player = null;
                }
            }
            if (player == null)
            {
                webBrowser1.Navigate("http://127.0.0.1:8065/login?ver=" + version);
                webBrowser1.Refresh(WebBrowserRefreshOption.Completely);
            }
            webBrowser1.Focus();
            lastKeyEvent = 0;

            salt2 = "YOUR_SALT_2";
            // Starts the 3 s status loop only after the servers exist, since timer1_Tick
            // broadcasts on wssv.
            timer1.Enabled = true;
        }

        // Navigate to different page
        public void Navigate(string file)
        {
            webBrowser1.Navigate("http://127.0.0.1:8065/" + file + "?ver=" + version);
        }

        public void Send(string msg)
        {
            wssv.WebSocketServices.Broadcast(msg);
        }

        /// <summary>
        /// Runs every 3 s: reports acactive or acstopped to every WebSocket client and retries a
        /// lost controller.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (acProcess != null)
            {
                // An exited process and a vanished one both reach the ArgumentException branch,
                // which clears acProcess and wakes the page; other errors are swallowed and the
                // check repeats next tick.
                try
                {
                    // Mono still finds an exited child by its id while acProcess holds it
                    if (Process.GetProcessById(acProcess.Id).HasExited)
                        throw new ArgumentException("The game has exited.");
                    wssv.WebSocketServices.Broadcast("acactive");
                }
                catch (ArgumentException)
                {
                    acProcess = null;
                    wssv.WebSocketServices.Broadcast("acstopped");
                    webBrowser1.Document?.InvokeScript("awake"); // null under Mono, whose WebBrowser has no engine
                }
                catch
                {

                }
            }
            else
            {
                wssv.WebSocketServices.Broadcast("acstopped");
            }
            if (reconnectJoystick)
            {
                connectJoystick();
            }
        }

        /// <summary>
        /// Polls every 5 ms and drains the controller's buffer; hat values are hundredths of a
        /// degree and only the four straight directions act, so diagonals such as 4500 and the
        /// centered value are ignored.
        /// </summary>
        private void joyTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                j.Poll();
                var datas = j.GetBufferedData();
                foreach (var state in datas)
                {
                    //up 0, down 18000,left 27000, right 9000
                    if (state.Offset == JoystickOffset.PointOfViewControllers0)
                    {
                        if (state.Value == 9000)
                        {
                            webBrowser1.Document.InvokeScript("right");
                        }
                        else if (state.Value == 18000)
                        {
                            webBrowser1.Document.InvokeScript("down");
                        }
                        else if (state.Value == 27000)
                        {
                            webBrowser1.Document.InvokeScript("left");
                        }
                        else if (state.Value == 0)
                        {
                            webBrowser1.Document.InvokeScript("up");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure stops polling and flags a reconnect, which timer1_Tick attempts on
                // its next tick.
                SetMessage("Communication with steering wheel not possible.");
                joyTimer.Stop();
                reconnectJoystick = true;
            }
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void SdLauncher_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handles arrow keys, F2 and Return before the focused browser sees them, turning each
        /// into a call of a script function in the page.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys KeyCode)
        {
            if (KeyCode == Keys.Up)
            {
                webBrowser1.Document.InvokeScript("up");
            }
            else if (KeyCode == Keys.Down)
            {
                webBrowser1.Document.InvokeScript("down");
            }
            else if (KeyCode == Keys.Left)
            {
                webBrowser1.Document.InvokeScript("left");
            }
            else if (KeyCode == Keys.Right)
            {
                webBrowser1.Document.InvokeScript("right");
            }
            else if (KeyCode == Keys.F2)
            {
                webBrowser1.Document.InvokeScript("editplayer");
            }
            else if (KeyCode == Keys.Return)
            {
                var now = DateTime.Now;
                // Debounces Return: a start is sent only if more than 1000 ms passed since the
                // previous Return, and the timestamp updates on every press. Presses at 0 and 800
                // ms send one start; a press at 1900 ms sends another, since 1100 ms passed.
                if (new TimeSpan(now.Ticks - lastKeyEvent).TotalMilliseconds > 1000)
                    webBrowser1.Document.InvokeScript("start", new object[] { "keyboard" });
                lastKeyEvent = now.Ticks;
            }

            return base.ProcessCmdKey(ref msg, Keys.None);
        }

        /// <summary>
        /// Uses only the first attached game controller and sets a 128-entry buffer before Acquire,
        /// which GetBufferedData reads from. With none attached it returns without starting
        /// joyTimer, and since the flag is already cleared, no retry happens until another failure
        /// sets it.
        /// </summary>
        private void connectJoystick()
        {
            reconnectJoystick = false;
            di = new DirectInput();
            gameController = di.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
            if (gameController.Count == 0)
                return;
            j = new Joystick(di, gameController[0].InstanceGuid);
            j.Properties.BufferSize = 128;
            j.Acquire();
            joyTimer.Start();
        }

        public void HideButtons()
        {
        }
}
}
