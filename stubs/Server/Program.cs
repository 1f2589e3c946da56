// Replacement for the app's three servers: the content API, the entitlement services and the auth
// service. Requests arrive with the app's host as the first path segment
// (http://127.0.0.1:PORT/content.example/v2/...), as the phone's network sends them, and the host
// picks the server and the sample app:
//   content.example, dev-cc.apphub.example       content of the sample app "sample"
//   {name}-cc.apphub.example                     content of the sample app {name} (pre-flight)
//   entitlements.example, dev.apphub.example,
//   {name}.apphub.example                        the entitlement services
//   auth.example                                 the auth service
// The sample apps and users are read from the data folder (--data, by default the copy beside the
// program); what the server learns (users, tokens, accounts, events) is kept in its "state" folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ReplacementServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            string data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var users = new Users(data);
            var content = new ContentService(data, users);

            app.MapPost("/{host}/v2/app/request/getApplicationUpdates", (string host, HttpRequest request) =>
                Run(content.AppFor(host), name => Task.FromResult(Results.Content(content.Updates(name, request.Query["since"]), "application/xml"))));
            app.MapPost("/{host}/v2/app/request/getResource/{uuid}", (string host, string uuid, HttpRequest request) =>
                Run(content.AppFor(host), async name => content.Resource(name, uuid, users.FromRequest(request, await ReadBody(request)))));
            app.MapGet("/{host}/pages/{file}", (string host, string file) =>
                Run(content.AppFor(host), name => Task.FromResult(content.Page(name, file))));
            return app;
        }

        /// <summary>
        /// 404 for a host this server does not stand in for.
        /// </summary>
        private static Task<IResult> Run(string app, Func<string, Task<IResult>> handler)
        {
            return app == null ? Task.FromResult(Results.NotFound()) : handler(app);
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
                return await reader.ReadToEndAsync();
        }
    }
}
