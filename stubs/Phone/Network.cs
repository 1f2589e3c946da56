// The phone's network: every request the app makes to a host ending in ".example" goes to the
// replacement server instead, with the host as the first path segment, the way a network below the
// app would route it. The app's own addresses stay as they are.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;

namespace Phone
{
    public class Network : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private readonly Uri Server;

        private Network(Uri server)
        {
            Server = server;
        }

        public static void RouteTo(Uri server)
        {
            DiagnosticListener.AllListeners.Subscribe(new Network(server));
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key != "System.Net.Http.HttpRequestOut.Start")
                return;
            var request = (HttpRequestMessage)value.Value.GetType().GetProperty("Request").GetValue(value.Value);
            var uri = request.RequestUri;
            if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
                request.RequestUri = new Uri(Server, "/" + uri.Host + uri.PathAndQuery);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
