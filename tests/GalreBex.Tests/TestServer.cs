using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace GalreBex.Tests
{
    /// <summary>
    /// The replacement server, started in this process on a free loopback port over a copy of its
    /// sample data, with the app's base URLs pointed at it and the ".example" hosts routed to it
    /// as the phone routes them. Its tokens expire after 1.8 seconds.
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
            ReplacementServer.Program.Build(new[] { "--urls", Url, "--data", Data, "--token-minutes", "0.03" }).StartAsync().Wait();
            Phone.Network.RouteTo(new Uri(Url));
            PointAppAtServer();
        }

        /// <summary>
        /// Points the app's base URLs at the server, as they were before a test let the app set
        /// its own.
        /// </summary>
        public static void PointAppAtServer()
        {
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

        /// <summary>
        /// Sets the SKUs this copy of the server's data grants the user.
        /// </summary>
        public static void SetEntitlements(string userName, params string[] skus)
        {
            string file = Path.Combine(Data, "users.json");
            var users = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            users.Single(u => (string)u["UserName"] == userName)["Entitlements"] = new JsonArray(skus.Select(sku => JsonValue.Create(sku)).ToArray());
            File.WriteAllText(file, users.ToJsonString());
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
