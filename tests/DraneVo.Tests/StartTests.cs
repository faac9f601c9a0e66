/*
 * Runs the built helper under mono as a separate process and checks its start-up, one route, its
 * shutdown and its argument check through its output streams.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace DraneVo.Tests
{
    public class StartTests
    {
        private static Process StartHelper(string args)
        {
            // The helper runs from the test output directory with both output streams redirected
            // so the tests can read them.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "DraneVo.exe " + args)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(psi);
        }

        [Fact]
        public void StartsAsStudioStartsItAnswersAndQuits()
        {
            int port = TestUtil.FreePort();
            using (Process p = StartHelper("--port " + port + " --serverPort " + TestUtil.FreePort()))
            {
                string line;
                // Output is skipped until the ready line. If the process ends first, the loop
                // stops on null and the assertion fails.
                while ((line = p.StandardOutput.ReadLine()) != null && line != "***Ready***") { }
                Assert.Equal("***Ready***", line);

                WebClient client = new WebClient();
                string url = "http://localhost:" + port + "/";
                Assert.Equal("{\"value\":\"" + Environment.MachineName + "\"}", client.DownloadString(url + "machinename"));
                // The quit route is expected to end the process within twenty seconds.
                client.DownloadString(url + "quit");
                Assert.True(p.WaitForExit(20000));
                Assert.Contains("Helper application exiting", p.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void FewerThanFourArgumentsExits()
        {
            // The two words of this argument string count as two arguments, short of the four the
            // helper requires.
            using (Process p = StartHelper("--port 1"))
            {
                Assert.True(p.WaitForExit(20000));
                Assert.Contains("Expecting 4 arguments, received 2. Exiting...", p.StandardError.ReadToEnd());
            }
        }
    }
}
