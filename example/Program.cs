// The example plays the phone: it starts the app through MainActivity and shows each screen as text;
// typed commands stand for touch. Option: --tablet makes the device a tablet.
using System;
using System.Threading;
using Android.OS;

namespace ValdaRen.Example
{
    public static class Program
    {
        const string Help = "commands: tap <id|name|text>  |  type <id|name|text> = <text>  |  back  |  quit";

        public static void Main(string[] args)
        {
            var phone = new Phone();
            phone.Start(Array.IndexOf(args, "--tablet") >= 0);
            Console.WriteLine(Help);
            string shown = null;
            while (!phone.Activity.IsFinishing)
            {
                var line = ReadLine(phone, ref shown);
                if (line == null || line.Trim() == "quit")
                    break;
                line = line.Trim();
                if (line == "back")
                    phone.Back();
                else if (line.StartsWith("tap "))
                    Report(phone.Tap(line.Substring(4).Trim()));
                else if (line.StartsWith("type ") && line.Contains(" = "))
                {
                    int at = line.IndexOf(" = ");
                    Report(phone.Type(line.Substring(5, at - 5).Trim(), line.Substring(at + 3)));
                }
                else if (line.Length > 0)
                    Console.WriteLine(Help);
            }
            phone.Stop();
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
