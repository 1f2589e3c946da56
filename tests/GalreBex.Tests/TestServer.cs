using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

namespace GalreBex.Tests
{
    /// <summary>
    /// The replacement server, started in this process on a free loopback port over a copy of its
    /// sample data, with the app's base URLs pointed at it.
    /// </summary>
    public static class TestServer
    {
        private static readonly string Pristine = Path.Combine(AppContext.BaseDirectory, "data");

        public static string Data { get; } = Path.Combine(TestDevice.Home, "server-data");

        public static string Url { get; }

        static TestServer()
        {
            CopyData();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";
            ReplacementServer.Program.Build(new[] { "--urls", Url, "--data", Data }).StartAsync().Wait();
            AppSettings.CONTENT_API_BASE_URL = Url + "/content.example/";
            AppSettings.ENTITLEMENT_BASE_URL = Url + "/entitlements.example/";
            AppSettings.AUTH_BASE_URL = Url + "/auth.example/api/auth/Users/";
        }

        public static string AppFile => Path.Combine(Data, "apps", "sample", "app.xml");

        /// <summary>
        /// Puts the sample data back as it ships, keeping what the server has learnt.
        /// </summary>
        public static void ResetData()
        {
            CopyData();
        }

        private static void CopyData()
        {
            foreach (var file in Directory.GetFiles(Pristine, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Data, Path.GetRelativePath(Pristine, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
