/*
 * Drives the bridge between the web page and the app in two ways: by calling
 * ApplicationAPI.HandleRequest directly, and by scripting the page rendered in the test WebView.
 * The constructor resets server data and the database, starts the app, and keeps its home TilePage
 * and that page's renderer. Dispose signs out so that no session carries into the next test. Call
 * turns a dotted method name and a set of name/value pairs into the path queue and query
 * collection that a page request would produce.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AngleSharp.Dom;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalreBex.Tests
{
    public class BridgeTests : IDisposable
    {
        private readonly TilePage Home;
        private readonly WebViewRenderer Page;

        public BridgeTests()
        {
            TestServer.ResetData();
            TestDevice.NewDatabase();
            Home = StartTests.StartApp();
            // The renderer gives the tests the rendered DOM and lets them evaluate script in this
            // WebView.
            Page = WebViewRenderer.For(Home.WebView);
        }

        public void Dispose()
        {
            if (Authentication.Authenticated)
                Authentication.SignOut().Wait();
        }

        /// <summary>
        /// Example: Call("storage.readFile", ("fileName", "note.txt")) queues "storage" then
        /// "readFile" and passes fileName=note.txt; GetResult rethrows the handler's own exception
        /// type, so tests can assert on it.
        /// </summary>
        private JSResult Call(string method, params (string Name, string Value)[] args)
        {
            var query = new NameValueCollection();
            foreach (var (name, value) in args)
                query.Add(name, value);
            return ApplicationAPI.HandleRequest(new Queue<string>(method.Split('.')), query, Home.WebView.API).GetAwaiter().GetResult();
        }

        [Fact]
        public void TappingATileInThePageOpensIt()
        {
            // The element is picked by its text from those with an onclick handler, so the click
            // runs through the page's own script.
            var guide = Page.Document.QuerySelectorAll("[onclick]").First(e => e.TextContent.Contains("Quick Guide"));

            Page.Click(guide);

            // Waits on the displayed tile's ID, because navigation finishes after the click
            // returns.
            StartTests.WaitFor(() => NavHelper.CurrentDisplayedTile()?.ID == 2, "the guide page");
        }

        [Fact]
        public void AccountCallsSignInAndOut()
        {
            // Results come back as JSON, so the signed-in user name arrives wrapped in quotes.
            Assert.Equal("\"alice@example.com\"", Call("account.signIn", ("username", "alice@example.com"), ("password", "alice-pass")).Json);
            Assert.True(Authentication.Authenticated);

            // signOut is reached as a top-level member without the account prefix.
            Call("signOut");

            Assert.False(Authentication.Authenticated);
        }

        [Fact]
        public void ErrorsReachThePageWithTheirCodeAndMessage()
        {
            Assert.Equal("\"No event was found with this identifier.\"", Call("getErrorMessage", ("code", "E0007")).Json);

            // calculateDistance with non-numeric coordinates rejects its promise; the rejection
            // handler stores "code|message" in window.failure.
            Page.Evaluate("Mimetra.device.location.calculateDistance('far', '1', '2', '3').then(null, function (e) { window.failure = e.code + '|' + e.message; });");

            // Evaluate returns JSON, so the result reads "\"\"" until the rejection has set
            // window.failure.
            StartTests.WaitFor(() => Page.Evaluate("window.failure || ''") != "\"\"", "the page's error");
            Assert.Equal("\"E0003|E0003: The coordinates given are not valid.\"", Page.Evaluate("window.failure"));
        }

        [Fact]
        public void StoredFileStaysWholeWhenItsOverwriteFails()
        {
            Call("storage.saveFile", ("fileName", "note.txt"), ("contents", "kept"), ("overwrite", "false"));

            // The download URL does not exist on the test server, so the overwrite fails and the
            // file saved above must still hold its earlier contents.
            Assert.ThrowsAny<Exception>(() => Call("storage.downloadFile", ("fileName", "note.txt"), ("url", TestServer.Url + "/content.example/no/such/file"), ("overwrite", "true")));

            Assert.Equal("\"kept\"", Call("storage.readFile", ("fileName", "note.txt")).Json);
        }

        [Fact]
        public void UnknownMembersAndMalformedRequestsAreRefused()
        {
            Assert.Throws<MissingMemberException>(() => Call("navigation.flyTo"));
            Assert.Throws<MissingMemberException>(() => Call("teleport"));
            // A second '?' inside the url argument makes the instruction malformed.
            Assert.Throws<MalformedURIException>(() => ApplicationAPI.ParseUrlInstruction("mimetra-rch-cgp:navigation.navTo?url=http://x.example?a=1"));
        }

        [Fact]
        public void InstructionsCompleteOrFailAsThePageReports()
        {
            // RunScript's task completes once the page reports that the script ran; the 30-second
            // wait bounds the test.
            Assert.True(JavascriptService.RunScript("window.ran = 'yes';").Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("\"yes\"", Page.Evaluate("window.ran"));

            // BuildFunction wraps the body under the given name; the thrown Error surfaces as a
            // failed task whose inner exception carries the page's message.
            var failing = JavascriptService.RunScript(JavascriptService.BuildFunction("throw new Error('no such drug');", "runTileJS_99"));

            var error = Assert.Throws<AggregateException>(() => failing.Wait(TimeSpan.FromSeconds(30)));
            Assert.Contains("no such drug", error.InnerException.Message);
        }
    }
}
