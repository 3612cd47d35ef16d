using System.Diagnostics;
using System.Net.Sockets;
using ValdaRen.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdaRen.Tests
{
    /// <summary>
    /// One phone per test run, as the example plays it: stubs/Server on this machine, a fresh HOME, and the
    /// app started through MainActivity. The app keeps its state between tests, as a phone does.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>stubs/Server on a free port of this machine; app.config's BaseURL is pointed at it.</summary>
        public readonly string ServerUrl;

        readonly int port;

        Process server;

        string serverDll;

        /// <summary>The folder of ValdaRen.sln.</summary>
        readonly string root;

        public Phone Phone { get; } = new Phone();

        public string Home { get; }

        public AppFixture() : this(false) { }

        /// <summary>The same on a tablet (the device's tablet setting) when asked.</summary>
        protected AppFixture(bool tablet)
        {
            Home = Directory.CreateTempSubdirectory("valdaren-home-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ValdaRen.sln")))
                root = Path.GetDirectoryName(root);
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServerUrl = "http://127.0.0.1:" + port;
            using (var appConfig = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("ValdaRen.app.config")))
                PCLAppConfig.ConfigurationManager.Initialise(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                    appConfig.ReadToEnd().Replace("http://127.0.0.1:5080", ServerUrl))));
            serverDll = Path.Combine(root, "stubs", "Server", "bin", config, "net10.0", "ValdaRen.Server.dll");
            StartServer("--user", "asha");
            Phone.Start(tablet);
        }

        /// <summary>Starts stubs/Server anew (its state is lost) with the given options, e.g. --user demo.</summary>
        public void StartServer(params string[] options)
        {
            StopServer();
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { serverDll, "--urls", ServerUrl }.Concat(options))
                info.ArgumentList.Add(a);
            server = Process.Start(info);
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (DateTime.UtcNow < until) { }
            }
        }

        /// <summary>Starts stubs/Server anew (user asha) on a copy of its data changed as given.</summary>
        public void StartServerWith(Action<System.Text.Json.Nodes.JsonNode> change)
        {
            var data = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(root, "stubs", "Server", "data.json")));
            change(data);
            var dataFile = Path.Combine(Home, "data.json");
            File.WriteAllText(dataFile, data.ToJsonString());
            StartServer("--user", "asha", "--data", dataFile);
        }

        public static System.Text.Json.Nodes.JsonNode Asha(System.Text.Json.Nodes.JsonNode data) =>
            data["Users"].AsArray().First(u => (string)u["Login"] == "asha");

        /// <summary>Stops stubs/Server: the phone's calls to it are refused until it starts again.</summary>
        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill(true);
                server.WaitForExit();
            }
        }

        /// <summary>What the courses tab shows once loaded: the phone's course list (a tablet's grid has no name).</summary>
        protected virtual string CoursesTab => "#CourseListView";

        /// <summary>Brings the app to the courses tab, signing in from the language screen when it shows.</summary>
        public string AtCourses()
        {
            // while the app starts or signs in, it shows the main page's loader or the sign-in page
            void WhileLoading()
            {
                for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; Phone.Settle(100, 500))
                {
                    var screen = Phone.Read();
                    if (!screen.Contains(LocResources.AppResource.PleaseWait) && !screen.Contains("(WelcomeView)"))
                        break;
                }
            }
            for (int attempt = 0; attempt < 2; attempt++)
            {
                // a page or popup left open goes back; a screen that doesn't, the user closes and reopens the app
                if (attempt > 0)
                    Phone.Relaunch();
                WhileLoading();
                if (Phone.Read().Contains("#languageslistview"))
                {
                    Phone.Tap("ContinueBtn");
                    WhileLoading();
                }
                for (int i = 0; i < 5 && !Phone.Read().Contains(CoursesTab); i++)
                    Phone.Back();
                if (Phone.Read().Contains(CoursesTab))
                    break;
            }
            return WaitFor(CoursesTab, 60);
        }

        /// <summary>Runs the phone until the screen shows the text (or fails after the time).</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!(screen = Phone.Read()).Contains(text))
            {
                if (DateTime.UtcNow > until)
                    throw new Xunit.Sdk.XunitException($"'{text}' did not show; the screen:\n{screen}");
                Phone.Settle(100, 500);
            }
            return screen;
        }

        public void Dispose()
        {
            Phone.Stop();
            StopServer();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
