/*
 * Runs the web server on a free local port and checks its answers over HTTP, once with the route
 * handler and once with a handler that always throws.
 */
using System;
using System.Net;
using DraneVo.HttpServer;
using Xunit;

namespace DraneVo.Tests
{
    public class WebServerTests
    {
        [Fact]
        public void RoutesAnswerThroughTheWebServer()
        {
            // The machine is reset so that the license route reports a new seven-day trial.
            TestUtil.FreshMachine();
            string url = "http://localhost:" + TestUtil.FreePort() + "/";
            WebServer server = new WebServer(new RouteHandler().HandleRequest, url);
            server.Run();
            try
            {
                WebClient client = new WebClient();
                Assert.Equal("{\"value\":\"" + Environment.MachineName + "\"}", client.DownloadString(url + "machinename"));
                Assert.Equal("{\"status\":\"trial\",\"trialDaysRemaining\":7}", client.DownloadString(url + "getlicense"));
                // An unknown route is answered with an empty body.
                Assert.Equal("", client.DownloadString(url + "no/such/route"));
            }
            finally
            {
                // Stopping in finally releases the listener even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void AThrowingHandlerStillGetsAnAnswerAndTheServerGoesOn()
        {
            string url = "http://localhost:" + TestUtil.FreePort() + "/";
            WebServer server = new WebServer(req => { throw new NotImplementedException(); }, url);
            server.Run();
            try
            {
                WebClient client = new WebClient();
                // Both requests get an empty body, so a throwing handler neither leaves the client
                // waiting nor ends the accept loop.
                Assert.Equal("", client.DownloadString(url + "showlicense"));
                Assert.Equal("", client.DownloadString(url + "aboutstudio"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
