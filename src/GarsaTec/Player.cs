/*
 * Logs a player in at the laptimes server. The call posts username and password as form fields to
 * "/remote/auth" with the Auth-token header. It reads guid, firstname and lastname from the JSON
 * reply. A 403 reply means a refused login and yields null. Any other web error is rethrown to the
 * caller.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace GarsaTec
{
    public class Player
    {
        public string guid;
        public string firstname;
        public string lastname;

        /// <summary>
        /// Logs the player in at the laptimes server; null when the server refuses the login.
        /// </summary>
        public static Player auth(string username, string password, bool remember)
        {
            using (var clt = new WebClient())
            {
                clt.Headers.Add("Auth-token: " + SdLauncher.HttpAuthToken);
                var Config = new NameValueCollection();
                Config["username"] = username;
                Config["password"] = password;
                JObject answer;
                try
                {
                    // UploadValues posts the collection URL-encoded and returns the body bytes,
                    // which are decoded as UTF-8 before parsing. A body that is not a JSON object
                    // throws here.
                    answer = JObject.Parse(Encoding.UTF8.GetString(clt.UploadValues(Properties.Settings.Default.server + "/remote/auth", "POST", Config)));
                }
                catch (WebException e)
                {
                    // Response is null when no HTTP answer arrived, for example when the
                    // connection failed. That case and every status other than 403 are rethrown.
                    var response = e.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                        return null;
                    throw;
                }

                // Stored only after a successful answer, so a refused login leaves the previous
                // value in place.
                if (remember)
                    Properties.Settings.Default.user = username + " " + password;

                // A field missing from the reply becomes null, because casting a missing JToken to
                // string gives null.
                return new Player
                {
                    guid = (string)answer["guid"],
                    firstname = (string)answer["firstname"],
                    lastname = (string)answer["lastname"]
                };
            }
        }
    }
}
