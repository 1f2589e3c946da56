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
// Tokens expire after --token-minutes (10 by default); a request carrying an expired, ended or
// unknown token is refused with 401.
using System;
using System.IO;
using System.Text.Json;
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
            var users = new Users(data, TimeSpan.FromMinutes(double.Parse(builder.Configuration["token-minutes"] ?? "10", System.Globalization.CultureInfo.InvariantCulture)));
            var content = new ContentService(data, users);
            var accounts = new AccountService(data, users);

            app.MapPost("/{host}/v2/app/request/getApplicationUpdates", (string host, HttpRequest request) =>
                Run(content.AppFor(host), name => Task.FromResult(Results.Content(content.Updates(name, request.Query["since"]), "application/xml"))));
            app.MapPost("/{host}/v2/app/request/getResource/{uuid}", (string host, string uuid, HttpRequest request) =>
                Run(content.AppFor(host), async name => users.FromRequest(request, await ReadBody(request), out var user) ? content.Resource(name, uuid, user) : Results.Unauthorized()));
            app.MapGet("/{host}/pages/{file}", (string host, string file) =>
                Run(content.AppFor(host), name => Task.FromResult(content.Page(name, file))));

            app.MapPost("/{host}/ws/v2/accountSync", (string host, HttpRequest request) =>
                Run(EntitlementHost(host), async _ =>
                {
                    string body = await ReadBody(request);
                    return !users.FromRequest(request, XmlCredentials(body), out var user) || user == null ? Results.Unauthorized() : Results.Content(accounts.Sync(user, body), "application/xml");
                }));
            app.MapPost("/{host}/ws/SaveAppEvents", (string host, HttpRequest request) =>
                Run(EntitlementHost(host), async _ =>
                {
                    accounts.SaveEvents(await ReadBody(request));
                    return Results.Ok();
                }));

            // The auth service, with AuthMicro's JSON.
            const string auth = "/auth.example/api/auth/Users/";
            app.MapPost(auth + "authenticate", async (HttpRequest request) =>
            {
                var login = await Json(request);
                string token = users.SignIn(Text(login, "userName"), Text(login, "password"), out var user);
                return token == null ? Results.Unauthorized() : Answer(users, token, user);
            });
            app.MapPost(auth + "register", async (HttpRequest request) =>
            {
                var details = await Json(request);
                string token = users.Register(new User
                {
                    UserName = Text(details, "userName"),
                    Password = Text(details, "password"),
                    FirstName = Text(details, "firstName"),
                    LastName = Text(details, "lastName")
                }, out var user);
                return token == null ? Results.Conflict() : Answer(users, token, user);
            });
            app.MapPost(auth + "refresh", async (HttpRequest request) =>
            {
                string token = users.Refresh(Text(await Json(request), "token"), out var user);
                return token == null ? Results.Unauthorized() : Answer(users, token, user);
            });
            app.MapGet(auth + "signout", (HttpRequest request) =>
            {
                users.SignOut(request.Headers.Authorization.ToString());
                return Results.Ok();
            });
            return app;
        }

        /// <summary>
        /// 404 for a host this server does not stand in for.
        /// </summary>
        private static Task<IResult> Run(string app, Func<string, Task<IResult>> handler)
        {
            return app == null ? Task.FromResult(Results.NotFound()) : handler(app);
        }

        private static string EntitlementHost(string host)
        {
            return host == "entitlements.example" || host.EndsWith(".apphub.example") && !host.EndsWith("-cc.apphub.example") ? host : null;
        }

        private static string XmlCredentials(string accountXml)
        {
            var credentials = System.Xml.Linq.XElement.Parse(accountXml).Element("credentials");
            return credentials == null ? "" : credentials.ToString();
        }

        private static IResult Answer(Users users, string token, User user)
        {
            return Results.Json(new
            {
                token,
                expiry = users.ExpiryOf(token),
                user = new { id = user.Id, userName = user.UserName, firstName = user.FirstName, email = user.UserName }
            });
        }

        private static async Task<JsonElement> Json(HttpRequest request)
        {
            return JsonDocument.Parse(await ReadBody(request)).RootElement;
        }

        private static string Text(JsonElement json, string name)
        {
            return json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
                return await reader.ReadToEndAsync();
        }
    }
}
