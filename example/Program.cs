// The example plays the phone: it starts the app through MainActivity and shows each screen as text;
// typed commands stand for touch and for what the device is given (a photo, the network). Options: --tablet
// makes the device a tablet; --jobs turns ViewJobs on, with LinkedIn's job calls going to the local server;
// --store-version <version> is the version the store lists for the app.
using System;
using System.IO;
using System.Threading;
using Android.OS;
using ValdaRen.Helpers;

namespace ValdaRen.Example
{
    public static class Program
    {
        const string Help = "commands: tap <id|name|text> [@n]  |  tap row <text>  |  tap notification <text>  |  type <id|name|text> [@n] = <text>"
            + "  |  pull <list>  |  video end  |  back  |  photo <file>  |  network on|off  |  quit";

        public static void Main(string[] args)
        {
            var phone = new Phone();
            int store = Array.IndexOf(args, "--store-version");
            if (store >= 0 && store + 1 < args.Length)
                Android.Content.Store.Version = args[store + 1];
            phone.Start(Array.IndexOf(args, "--tablet") >= 0, Array.IndexOf(args, "--jobs") >= 0 ? ViewJobs : (Action)null);
            Console.WriteLine(Help);
            string shown = null;
            while (true) // until quit, or the app finishes (ReadLine shows its last screen)
            {
                var line = ReadLine(phone, ref shown);
                if (line == null || line.Trim() == "quit")
                    break;
                line = line.Trim();
                if (line == "back")
                    phone.Back();
                else if (line == "network on" || line == "network off")
                    phone.Network(line == "network on");
                else if (line.StartsWith("photo "))
                    Report(Photo(line.Substring(6).Trim()));
                else if (line.StartsWith("tap row "))
                    Report(phone.TapRow(line.Substring(8).Trim()));
                else if (line.StartsWith("tap notification "))
                    Report(phone.TapNotification(line.Substring(17).Trim()));
                else if (line.StartsWith("tap "))
                {
                    var (what, nth) = Nth(line.Substring(4));
                    Report(phone.Tap(what, nth));
                }
                else if (line.StartsWith("type ") && (line + " ").Contains(" = "))
                {
                    // "type <entry> =" types an empty text (clears the entry)
                    int at = (line + " ").IndexOf(" = ");
                    var (what, nth) = Nth(line.Substring(5, at - 5));
                    Report(phone.Type(what, line.Substring(Math.Min(at + 3, line.Length)), nth));
                }
                else if (line.StartsWith("pull "))
                    Report(phone.Pull(line.Substring(5).Trim()));
                else if (line == "video end")
                    Report(phone.VideoEnd());
                else if (line.Length > 0)
                    Console.WriteLine(Help);
            }
            phone.Stop();
        }

        /// <summary>ViewJobs on, once MainActivity has loaded the app (and its settings) and before the tabs are built; LinkedIn's two job calls go to the server at BaseURL, which answers them.</summary>
        static void ViewJobs()
        {
            PCLAppConfig.ConfigurationManager.AppSettings["ViewJobs"] = "true";
            StringConstants.ViewJobs = true;
            StringConstants.RecommendedJobUrl = DeploymentConstants.BaseUrl + "/v2/recommendedJobs?q=byMember&start={0}&count={1}";
            StringConstants.LinkedInApiUrl = DeploymentConstants.BaseUrl + "/";
        }

        /// <summary>The image file the device's camera and gallery hand back on the next take or pick.</summary>
        static bool Photo(string file)
        {
            if (!File.Exists(file))
                return false;
            Plugin.Media.CrossMedia.Current.PhotoPath = Path.GetFullPath(file);
            return true;
        }

        /// <summary>"name @2" is the second control of that name on screen; a name alone, the first.</summary>
        static (string, int) Nth(string what)
        {
            what = what.Trim();
            int at = what.LastIndexOf(" @");
            return at > 0 && int.TryParse(what.Substring(at + 2), out var nth) && nth > 0 ? (what.Substring(0, at).Trim(), nth) : (what, 1);
        }

        static void Report(bool done)
        {
            if (!done)
                Console.WriteLine("(nothing there to do that with)");
        }

        /// <summary>Waits for a typed line while the main thread keeps running; shows the screen each time it changes.</summary>
        static string ReadLine(Phone phone, ref string shown)
        {
            string line = null;
            bool read = false;
            var reader = new Thread(() => { line = Console.ReadLine(); read = true; }) { IsBackground = true };
            reader.Start();
            var quiet = DateTime.UtcNow;
            while (!read || (DateTime.UtcNow - quiet).TotalMilliseconds < 300)
            {
                if (Looper.MainLooper.RunNext(TimeSpan.FromMilliseconds(50)))
                    quiet = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quiet).TotalMilliseconds >= 300)
                {
                    var screen = phone.Read();
                    if (screen != shown)
                    {
                        Console.WriteLine();
                        Console.Write(screen);
                        Console.Write("> ");
                        shown = screen;
                    }
                    if (phone.Activity.IsFinishing)
                        return null;
                }
            }
            return line;
        }
    }
}
