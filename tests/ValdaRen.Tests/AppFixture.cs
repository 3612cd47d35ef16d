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
    public sealed class AppFixture : IDisposable
    {
        public const string ServerUrl = "http://127.0.0.1:5080";

        readonly Process server;

        public Phone Phone { get; } = new Phone();

        public string Home { get; }

        public AppFixture()
        {
            Home = Directory.CreateTempSubdirectory("valdaren-home-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ValdaRen.sln")))
                root = Path.GetDirectoryName(root);
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(root, "stubs", "Server", "bin", config, "net10.0", "ValdaRen.Server.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {ServerUrl}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
            {
                try { using (new TcpClient("127.0.0.1", 5080)) break; }
                catch (SocketException) when (DateTime.UtcNow < until) { }
            }
            Phone.Start();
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
            server.Kill(true);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
