// Stand-in for the event's laptimes server, which can't be reached from here. It answers the
// launcher's calls from the files in its data folder and keeps the laps it is sent in memory.
// Usage: LaptimesServer.exe <port> <data folder>
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace LaptimesServer
{
    public class Program
    {
        const string salt1 = "YOUR_SALT_1";
        const string salt2 = "YOUR_SALT_2";
        const string authToken = "YOUR_AUTH_TOKEN";

        static string data;
        static JArray players;
        public static readonly List<JObject> laps = new List<JObject>();

        public static void Main(string[] args)
        {
            data = args[1];
            players = JArray.Parse(File.ReadAllText(Path.Combine(data, "players.json")));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/remote/") && request.Headers["Auth-token"] != authToken)
            {
                context.Response.StatusCode = 403;
            }
            else if (path == "/remote/auth" && request.HttpMethod == "POST")
            {
                var form = ReadForm(request);
                var player = players.FirstOrDefault(p => (string)p["username"] == form["username"] && (string)p["password"] == form["password"]);
                if (player == null)
                    context.Response.StatusCode = 403;
                else
                    Write(context, new JObject { ["guid"] = player["guid"], ["firstname"] = player["firstname"], ["lastname"] = player["lastname"] }.ToString());
            }
            else if (path == "/remote/event")
            {
                Write(context, File.ReadAllText(Path.Combine(data, "event.json")));
            }
            else if (path == "/remote/lap" && request.HttpMethod == "POST")
            {
                var form = ReadForm(request);
                var player = Find(form["username"]);
                if (player == null || form["verify"] != Hash(form["time"] + salt1 + form["laptime"] + "X5Z" + form["username"] + salt2))
                {
                    context.Response.StatusCode = 403;
                    return;
                }
                laps.Add(new JObject { ["guid"] = form["username"], ["laptime"] = int.Parse(form["laptime"]), ["valid"] = form["valid"] == "1", ["time"] = form["time"] });
                Write(context, Info(player));
            }
            else if (path.StartsWith("/remote/info/"))
            {
                var player = Find(path.Substring("/remote/info/".Length));
                if (player == null)
                    context.Response.StatusCode = 404;
                else
                    Write(context, Info(player));
            }
            else if (path.StartsWith("/content/cars/") || path.StartsWith("/content/tracks/"))
            {
                string folder = Path.Combine(data, path.Split('/')[2], Path.GetFileNameWithoutExtension(path));
                if (!Directory.Exists(folder))
                    context.Response.StatusCode = 404;
                else if (path.EndsWith(".md5"))
                    Write(context, HashDirectory(folder));
                else if (path.EndsWith(".zip"))
                    WriteZip(context, folder);
                else
                    context.Response.StatusCode = 404;
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        static JToken Find(string guid)
        {
            return players.FirstOrDefault(p => (string)p["guid"] == guid);
        }

        static string Info(JToken player)
        {
            var driven = laps.Where(l => (string)l["guid"] == (string)player["guid"]).ToList();
            var valid = driven.Where(l => (bool)l["valid"]).Select(l => (int)l["laptime"]).ToList();
            return new JObject
            {
                ["firstname"] = player["firstname"],
                ["lastname"] = player["lastname"],
                ["laps"] = driven.Count,
                ["best"] = valid.Count > 0 ? (JToken)valid.Min() : JValue.CreateNull()
            }.ToString();
        }

        static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        static string Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(text)));
            }
        }

        // The XOR of the MD5 of every file below the folder, in lowercase hex.
        static string HashDirectory(string folder)
        {
            byte[] hash = new byte[16];
            using (var md5 = MD5.Create())
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    byte[] part = md5.ComputeHash(File.ReadAllBytes(file));
                    for (int i = 0; i < 16; i++)
                        hash[i] ^= part[i];
                }
            }
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        // The folder zipped with itself at the top, as the launcher extracts it.
        static void WriteZip(HttpListenerContext context, string folder)
        {
            string zip = Path.GetTempFileName();
            File.Delete(zip);
            ZipFile.CreateFromDirectory(folder, zip, CompressionLevel.Optimal, true);
            byte[] content = File.ReadAllBytes(zip);
            File.Delete(zip);
            context.Response.ContentType = "application/zip";
            context.Response.OutputStream.Write(content, 0, content.Length);
        }

        static void Write(HttpListenerContext context, string text)
        {
            byte[] content = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
