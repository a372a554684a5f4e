/*
 * Handles text commands from the launcher page over a WebSocket. Each message is
 * "command:argument". Replies to "event" and "info" go back on the same socket with the command as
 * prefix, while other commands change SdLauncher's static state or call its methods. Work on the
 * form is queued with BeginInvoke so it runs on the form's own thread rather than the socket's.
 * Unknown commands are ignored.
 */
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GarsaTec
{
    /// <summary>
    /// The page's commands, "command:argument", carried out through what SdLauncher offers.
    /// </summary>
    public class ACSocket : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            // The limit of 2 splits only at the first colon. For example,
            // "start:roc_car|red|roc_track|gp" gives "start" and "roc_car|red|roc_track|gp", and
            // any later colons stay in the argument.
            string[] message = e.Data.Split(new[] { ':' }, 2);
            // A bare command such as "event" gets an empty argument.
            string argument = message.Length > 1 ? message[1] : "";
            SdLauncher form = SdLauncher.Instance;

            switch (message[0])
            {
                case "login":
                    // Expects "user password" separated by a space. Only the first two pieces are
                    // used, so "racer secret" gives racer and secret.
                    string[] credentials = argument.Split(' ');
                    // Runs the HTTP login synchronously on the socket thread. Passing
                    // remember=true stores the credentials in Settings when the login succeeds. A
                    // refused login gives null, and other web errors propagate out of OnMessage.
                    SdLauncher.player = Player.auth(credentials[0], credentials[1], true);
                    if (SdLauncher.player != null)
                        form.BeginInvoke(new Action(() => form.Navigate("launcher")));
                    else
                        form.BeginInvoke(new Action(() => form.SetMessage("Login failed")));
                    break;
                case "logout":
                    SdLauncher.player = null;
                    // Clears the remembered "user password" pair that the login stored.
                    Properties.Settings.Default.user = "";
                    form.BeginInvoke(new Action(() => form.Navigate("login")));
                    break;
                case "event":
                    Send("event:" + SdLauncher.getEvent());
                    break;
                case "info":
                    Send("info:" + SdLauncher.getPlayerInfo());
                    break;
                case "start":
                    // Splits on '|' into four fields in order: car, skin, track, layout. The
                    // statics are set before startGame is queued, so it sees this choice.
                    string[] choice = argument.Split('|');
                    SdLauncher.car = choice[0];
                    SdLauncher.skin = choice[1];
                    SdLauncher.track = choice[2];
                    SdLauncher.layout = choice[3];
                    form.BeginInvoke(new Action(SdLauncher.startGame));
                    break;
                case "publish_car":
                    SdLauncher.publish_car(argument);
                    break;
                case "unpublish_car":
                    SdLauncher.unpublish_car(argument);
                    break;
                case "publish_track":
                    SdLauncher.publish_track(argument);
                    break;
                case "unpublish_track":
                    SdLauncher.unpublish_track(argument);
                    break;
                case "exit":
                    form.BeginInvoke(new Action(form.Exit));
                    break;
            }
        }
    }
}
