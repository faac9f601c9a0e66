/*
 * Checks the license manager's rules against stored entries: a trial starts when nothing is
 * stored, an expired license passes through a grace period, and bad keys are refused. Most tests
 * reset the store through the shared Instance and then build a fresh LicenseManager, which reads
 * the stored state when constructed. The ValidateAsync tests serve the validation request on a
 * local port and check the request and how each response body maps to a result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DraneVo.License;
using Xunit;
using Status = DraneVo.License.LicenseManager.LicenseStatus;
using Result = DraneVo.License.LicenseManager.ServerValidationResult;

namespace DraneVo.Tests
{
    public class LicenseManagerTests
    {
        private const string USER = "0123456789abcdef01234567";

        /// <summary>
        /// Keys are the Base64 of UTF-8 text whose parts are joined with a vertical bar.
        /// </summary>
        private static string Key(string plain)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plain));
        }

        /// <summary>
        /// Starts from an empty store and writes the entry, then returns a new manager so that the
        /// entry is loaded through the constructor.
        /// </summary>
        private static LicenseManager Stored(LicenseEntry entry)
        {
            LicenseManager.Instance.DeleteLicense();
            LicenseManager.Instance.Write(entry);
            return new LicenseManager();
        }

        [Fact]
        public void NoStoredStateStartsAStoredSevenDayTrial()
        {
            LicenseManager.Instance.DeleteLicense();
            // The first manager finds nothing and stores a new trial, and a second one reads that
            // trial back with all seven days left.
            new LicenseManager();
            Assert.NotNull(LicenseManager.ReadLicense());
            Assert.Equal("{\"status\":\"trial\",\"trialDaysRemaining\":7}", new LicenseManager().DataStringForStudio);
        }

        [Fact]
        public void TrialStartedEightDaysAgoHasExpired()
        {
            LicenseManager.Instance.CreateLicense(DateTime.Today.AddDays(-8));
            Assert.Equal("trialExpired", new LicenseManager().StatusStringForStudio);
        }

        [Fact]
        public void PastExpirationMovesIntoGraceThenInvalid()
        {
            DateTime expired = DateTime.Today.AddDays(-2);
            // A license two days past expiry records the expiry as the start of its grace period
            // and is still within grace.
            LicenseManager manager = Stored(new LicenseEntry { ExpirationDateTime = expired });
            Assert.Equal(expired, LicenseManager.ReadLicense().GracePeriodStartDateTime);
            Assert.Equal(Status.LicenseStatusGrace, manager.Status);

            // Ten days past expiry is beyond grace, which is reported as invalid.
            manager = Stored(new LicenseEntry { ExpirationDateTime = DateTime.Today.AddDays(-10) });
            Assert.Equal(Status.LicenseStatusGraceExpired, manager.Status);
            Assert.Equal("invalid", manager.StatusStringForStudio);
        }

        [Fact]
        public void StoredKeyThatDoesNotDecodeIsInvalid()
        {
            LicenseManager manager = Stored(new LicenseEntry { LicenseKey = "not a key" });
            Assert.Equal(Status.LicenseStatusBadSyntax, manager.Status);
            Assert.Equal("invalid", manager.StatusStringForStudio);
        }

        [Fact]
        public void DecodeKeyReadsFourPartsAndRefusesOthers()
        {
            LicenseManager manager = LicenseManager.Instance;
            // The parts are the validation server, the user id and two timestamps, and the fourth
            // is read as the license expiration, a UTC DateTime.
            Dictionary<string, object> values = manager.DecodeKey(Key("https://licence.test|" + USER + "|1700000000000|1800000000000"));
            Assert.Equal("https://licence.test", values[LicenseManager.KEY_VALIDATION_SERVER]);
            Assert.Equal(USER, values["userid"]);
            Assert.Equal(new DateTime(2027, 1, 15, 8, 0, 0, DateTimeKind.Utc), values[LicenseManager.KEY_LICENSE_EXPIRATION]);

            // Each of these is refused with null: only three parts, text that is not Base64, a
            // four-character user id, and an ftp server address.
            Assert.Null(manager.DecodeKey(Key("https://licence.test|" + USER + "|1700000000000")));
            Assert.Null(manager.DecodeKey("not base64!"));
            Assert.Null(manager.DecodeKey(Key("https://licence.test|0123|1700000000000|1800000000000")));
            Assert.Null(manager.DecodeKey(Key("ftp://licence.test|" + USER + "|1700000000000|1800000000000")));
        }

        [Theory]
        [InlineData("{\"result\":{\"valid\":false,\"code\":2}}", (int)Result.ServerValidationUnlicensed)]
        [InlineData("{\"result\":{\"valid\":false,\"code\":7}}", (int)Result.ServerValidationInvalid)]
        [InlineData("{\"answer\":{\"valid\":false,\"code\":2}}", (int)Result.ServerValidationServerError)]
        [InlineData("{\"result\":{\"code\":2}}", (int)Result.ServerValidationServerError)]
        [InlineData("{\"result\":{\"valid\":false}}", (int)Result.ServerValidationServerError)]
        [InlineData("not json", (int)Result.ServerValidationServerError)]
        public async Task ValidateAsyncMapsTheServerAnswer(string body, int expected)
        {
            int port = TestUtil.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            try
            {
                // The call is started before the listener accepts, so the request is already in
                // flight when GetContextAsync returns.
                Task<LicenseManager.ValidationTaskResult> validation =
                    LicenseManager.Instance.ValidateAsync("KEY", "http://localhost:" + port, USER);
                HttpListenerContext ctx = await listener.GetContextAsync();
                Assert.Equal("/api/billing/license/validate", ctx.Request.Url.AbsolutePath);
                Assert.Equal("KEY", ctx.Request.QueryString["key"]);
                Assert.Equal(USER, ctx.Request.QueryString["user"]);
                byte[] answer = Encoding.UTF8.GetBytes(body);
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                // Closing the response ends the body, which lets the client finish reading and map
                // the answer.
                ctx.Response.Close();
                Assert.Equal((Result)expected, (await validation).result);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public async Task ValidateAsyncWithNoServerIsAServerError()
        {
            // Nothing listens on the free port, so the connection fails and comes back as a server
            // error instead of an exception.
            LicenseManager.ValidationTaskResult result =
                await LicenseManager.Instance.ValidateAsync("KEY", "http://localhost:" + TestUtil.FreePort(), USER);
            Assert.Equal(Result.ServerValidationServerError, result.result);
        }
    }
}
