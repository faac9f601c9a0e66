/*
 * Keeps a per-user license record in the registry and derives from it the status reported to the
 * editor and shown by the license form. Load reads the serialized LicenseEntry, creates a fresh
 * trial record when none exists, and opens a grace period when a saved expiration has passed.
 * Property setters change only the in-memory entry until Write persists it and then reloads it.
 * Keys are decoded locally into a server URL, a user id and an expiration, then checked by an HTTP
 * request whose JSON answer maps onto ServerValidationResult. An hourly timer repeats that check,
 * pauses while the license form is open, and after each save asks the editor on EditorPort to
 * reload its license.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using DraneVo.Util;

namespace DraneVo.License
{
    /// <summary>
    /// Process-wide holder of the license state, reached through Instance; its constructor reads
    /// the registry and starts the validation timer as soon as the static field is initialized.
    /// </summary>
    internal sealed class LicenseManager
    {
        /// <summary>
        /// Local verdict computed by the Status property from the stored entry; only
        /// LicenseStatusValid, Trial and TrialExpired map to their own strings for the editor.
        /// </summary>
        internal enum LicenseStatus
        {
            LicenseStatusValid,                     // License is valid, validated, and NOT in trial
            LicenseStatusBadSyntax,                 // License is not interpretable or is not valid
            LicenseStatusTrial,                     // License was validated in the past, but is now just a trial
            LicenseStatusTrialExpired,              // A trial license has expired
            LicenseStatusGrace,                     // Grace period after a monthly license has expired
            LicenseStatusGraceExpired,              // License expired and grace period has ended
            LicenseStatusServerValidationTooOld,    // Expired grace period and exceeded 30 days without validation by server
            LicenseStatusInvalid                    // A server has evaluated the license key as invalid
        }

        /// <summary>
        /// Outcome of one server check; the values below 50 come from the server's "code" field,
        /// and the named values are used for the local failure paths.
        /// </summary>
        internal enum ServerValidationResult
        {
            ServerValidationWrongUser = 0,      // The user is not associated with the license
            ServerValidationExpired,            // The license has expired
            ServerValidationUnlicensed,         // Valid user, no license available (never had one, or no renewal)
            ServerValidationNotReachable = 50,  // The server can't be reached
            ServerValidationServerError,        // Server can't handle this user/key
            ServerValidationInvalid = 99,       // Key Invalid, will not get better
            ServerValidationSuccess = 100       // Validation succeeded
        }

        /// <summary>
        /// Carries a validation outcome back to callers together with the key that was checked, so
        /// the caller can save that exact key.
        /// </summary>
        internal struct ValidationTaskResult
        {
            internal ServerValidationResult result;
            internal string message;
            internal DateTime expiration;
            internal string key;

            internal ValidationTaskResult(string key, ServerValidationResult result, string message, DateTime expiration)
            {
                this.key = key;
                this.result = result;
                this.message = message;
                this.expiration = expiration;
            }

            /// <summary>
            /// Without an expiration the result carries NODATE, which SaveValidatedKey reads as
            /// "expires forever".
            /// </summary>
            internal ValidationTaskResult(string key, ServerValidationResult result, string message) : this(key, result, message, LicenseManager.NODATE) { }

            internal ValidationTaskResult(string key, ServerValidationResult result) : this(key, result, null) { }
        }

        internal const string KEY_LICENSE_KEY               = "key";
        internal const string KEY_TRIAL_START               = "trialStart";
        internal const string KEY_GRACE_START               = "gracePeriodStart";
        internal const string KEY_LAST_VALIDATION_BY_SERVER = "lastValidationByServer";
        internal const string KEY_LICENSE_EXPIRATION        = "licenseExpiration";
        internal const string KEY_VALIDATION_SERVER         = "validationServer";

        private const string KEY_STATUS                     = "status";
        private const string KEY_TRIAL_REMAINING            = "trialDaysRemaining";
        private const string KEY_USERID                     = "userid";
        /// <summary>
        /// Server part of a decoded key: http or https followed by at least nine more characters.
        /// </summary>
        private const string URL_PATTERN                    = "^http[s]?://.{9,}$";
        /// <summary>
        /// User id part of a decoded key: exactly 24 hexadecimal characters.
        /// </summary>
        private const string USERID_PATTERN                 = "^[0-9A-Fa-f]{24}$";
        /// <summary>
        /// Time parts of a decoded key: exactly 13 digits, read as milliseconds since the epoch.
        /// </summary>
        private const string TIME_VALUE_PATTERN             = "^\\d{13}$";
        private const string VALIDATION_API_PATH            = "/api/billing/license/validate";
        /// <summary>
        /// Produces server + API path + "?key=" + key + "&amp;user=" + user id; the server part
        /// therefore must not end with a slash to avoid a doubled separator.
        /// </summary>
        private const string VALIDATION_URL_FORMAT          = "{0}{1}?key={2}&user={3}";

        /// <summary>
        /// Registry subkey opened under the current-user hive that holds the license value.
        /// </summary>
        internal const string REG_PATH                      = @"Software\SysDef";
        /// <summary>
        /// Name of the binary registry value containing the serialized LicenseEntry; absence of
        /// this value means no license record exists yet.
        /// </summary>
        internal const string REG_VAL_NAME                  = ".AQS_Lock";

        private const int    SECONDS_PER_HOUR               = 3600;
        private const int    SECONDS_PER_DAY                = 86400;
        private const int    MS_PER_HOUR                    = SECONDS_PER_HOUR * 1000;
        internal const int   TRIAL_DAYS                     = 7;
        internal const int   GRACE_DAYS                     = 7;
        internal const int   MAX_DAYS_WITHOUT_VALIDATION    = 30;
        /// <summary>
        /// One hour between timer ticks; each tick still skips the server call if a validation was
        /// saved recently.
        /// </summary>
        private const int    VALIDATION_TIMER_INTERVAL_MS   = SECONDS_PER_HOUR * 1000;

        private const int TRIAL_PERIOD                      = (SECONDS_PER_DAY * TRIAL_DAYS);
        private const int GRACE_PERIOD                      = (SECONDS_PER_DAY * GRACE_DAYS);

        /// <summary>
        /// Sentinel for "not set" on every date field; for the expiration date it also means the
        /// license never expires.
        /// </summary>
        private static readonly DateTime NODATE             = DateUtils.NULL_DATE;
        private static readonly RegistryKey registryHive    = Registry.CurrentUser;
        /// <summary>
        /// Built during static initialization, so the registry read and timer start happen on first
        /// access to LicenseManager.
        /// </summary>
        private static readonly LicenseManager instance     = new LicenseManager();

        private LicenseEntry licenseValues  = null;
        /// <summary>
        /// Local port of the editor's HTTP listener; it must be set before RefreshStudioAsync can
        /// reach the editor.
        /// </summary>
        private int editorPort				= 0;
        /// <summary>
        /// Guards ShowUI so only one license form exists at a time; it is reset in the FormClosed
        /// handler.
        /// </summary>
        private bool isLicenseFormLoaded    = false;
        private LicenseForm licenseForm     = null;
        private System.Timers.Timer validationTimer = null;
        /// <summary>
        /// Dispatcher of the UI thread; ShowUI and the Shown handler post work to it, so it must be
        /// assigned before ShowUI is called.
        /// </summary>
        private System.Windows.Threading.Dispatcher uiDispatcher = null;

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(int hWnd);

        internal LicenseManager()
        {
            // Initialize, load license and start timer
            Load();
            // Load runs first so that licenseValues is never null when the timer's first tick
            // reads LicenseKey.
            StartValidationTimer();
        }

        internal static LicenseManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Opens or creates the subkey, reads the binary value and deserializes it; returns null
        /// when the value is absent, which tells Load to start a new trial.
        /// </summary>
        internal static LicenseEntry ReadLicense()
        {
            object licenseData = null;
            using (RegistryKey key = registryHive.CreateSubKey(REG_PATH))
            {
                licenseData = key.GetValue(REG_VAL_NAME);
            }

            if (licenseData != null)
            {
                // The value is expected to be REG_BINARY as written by Write(LicenseEntry).
                return LicenseEntry.ReadObject((byte[])licenseData);
            }
            return null;
        }

        /// <summary>
        /// These properties pass straight through to the in-memory entry; changes reach the
        /// registry only after Write.
        /// </summary>
        internal string LicenseKey
        {
            get { return licenseValues.LicenseKey; }
            set { licenseValues.LicenseKey = value; }
        }

        internal DateTime TrialStart
        {
            get { return licenseValues.TrialStartDateTime; }
            set { licenseValues.TrialStartDateTime = value; }
        }

        internal DateTime GraceStart
        {
            get { return licenseValues.GracePeriodStartDateTime; }
            set { licenseValues.GracePeriodStartDateTime = value; }
        }

        internal DateTime ExpirationDate
        {
            get { return licenseValues.ExpirationDateTime; }
            set { licenseValues.ExpirationDateTime = value; }
        }

        internal DateTime LastValidation
        {
            get { return licenseValues.LastValidationDateTime; }
            set { licenseValues.LastValidationDateTime = value; }
        }

        /// <summary>
        /// Days left before the point seven days after the trial start, as computed by
        /// DateUtils.DaysRemaining.
        /// </summary>
        internal int TrialDaysRemaining
        {
            get
            {
                if (TrialStart == NODATE)
                {
                    // No trial start, then there are no days remaining
                    return 0;
                }
                // For example, a trial started today has its end at today plus seven days, and the
                // count is taken against that date.
                return DateUtils.DaysRemaining(TrialStart.AddDays(TRIAL_DAYS));
            }
        }

        internal int GracePeriodDaysRemaining
        {
            get
            {
                if (GraceStart == NODATE)
                {
                    // No grace period start, then there are no days remaining
                    return 0;
                }
                // Grace counts from GraceStart, which Load sets to the expiration date itself, so
                // a license found three days after expiring has only the rest of its seven grace
                // days left.
                return DateUtils.DaysRemaining(GraceStart.AddDays(GRACE_DAYS));
            }
        }

        /// <summary>
        /// Each check below can overwrite the previous one, so their order decides the result; a
        /// key is decoded on every read of this property.
        /// </summary>
        internal LicenseStatus Status
        {
            get
            {
                // Stays at LicenseStatusInvalid only when there is no key, no grace start and no
                // trial start.
                LicenseStatus status = LicenseStatus.LicenseStatusInvalid;

                // A license key increments the status
                if (!string.IsNullOrEmpty(LicenseKey))
                {
                    // Only the key's syntax is checked here; no server is contacted.
                    Dictionary<string, object> keyValues = DecodeKey(LicenseKey);
                    if (keyValues == null)
                    {
                        status = LicenseStatus.LicenseStatusBadSyntax;
                    }
                    else
                    {
                        status = LicenseStatus.LicenseStatusValid;
                    }
                }

                // Grace period start means there was a monthly license that was not renewed. Is there still any trial left?
                if (GraceStart != NODATE)
                {
                    // A grace start overrides the key status, so a syntactically valid key with an
                    // expired grace yields GraceExpired.
                    if (GracePeriodDaysRemaining > 0)
                        status = LicenseStatus.LicenseStatusGrace;
                    else
                        status = LicenseStatus.LicenseStatusGraceExpired;
                }

                // Trial start can restart trial mode unless a license key has been successfully validated by the server or
                // is in a grace period.
                if (status != LicenseStatus.LicenseStatusValid && status != LicenseStatus.LicenseStatusGrace && status != LicenseStatus.LicenseStatusGraceExpired && TrialStart != NODATE)
                {
                    // Reached only from Invalid or BadSyntax, so a trial record can never hide a
                    // syntactically valid key; with no key and a trial started three days ago the
                    // result is Trial.
                    if (TrialDaysRemaining > 0)
                        status = LicenseStatus.LicenseStatusTrial;
                    else
                        status = LicenseStatus.LicenseStatusTrialExpired;
                }

                // You only get 30 days without requiring server validation
                if (status == LicenseStatus.LicenseStatusValid)
                {
                    // A syntactically valid key that was never validated, or whose last validation
                    // plus 30 days is no longer in the future, becomes ServerValidationTooOld.
                    if (LastValidation == NODATE || DateUtils.DaysRemaining(LastValidation.AddDays(MAX_DAYS_WITHOUT_VALIDATION)) <= 0)
                        status = LicenseStatus.LicenseStatusServerValidationTooOld;
                }

                return status;
            }
        }

        internal string StatusStringForStudio
        {
            get
            {
                // The editor receives only "valid", "trial", "trialExpired" or "invalid";
                // LicenseStatusGrace falls into the default case and is reported as valid.
                switch (Status)
                {
                    case LicenseStatus.LicenseStatusValid:
                        return "valid";

                    case LicenseStatus.LicenseStatusTrial:
                        return "trial";

                    case LicenseStatus.LicenseStatusTrialExpired:
                        return "trialExpired";

                    case LicenseStatus.LicenseStatusBadSyntax:
                    case LicenseStatus.LicenseStatusGraceExpired:
                    case LicenseStatus.LicenseStatusServerValidationTooOld:
                    case LicenseStatus.LicenseStatusInvalid:
                        return "invalid";

                    default:
                        return "valid";
                }
            }
        }

        internal int EditorPort
        {
            get { return editorPort; }
            set { editorPort = value; }
        }

        /// <summary>
        /// Builds the editor payload: the key only when it is not blank, the status string every
        /// time, and the trial day count only while in trial.
        /// </summary>
        internal Dictionary<string, object> DataForStudio
        {
            get
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                if (!string.IsNullOrWhiteSpace(LicenseKey))
                {
                    values.Add(KEY_LICENSE_KEY, LicenseKey);
                }
                values.Add(KEY_STATUS, StatusStringForStudio);
                // Status is recomputed here, decoding the key again after StatusStringForStudio
                // already did so.
                if (Status == LicenseStatus.LicenseStatusTrial && TrialStart != NODATE)
                {
                    values.Add(KEY_TRIAL_REMAINING, TrialDaysRemaining);
                }
                return values;
            }
        }

        internal string DataStringForStudio
        {
            get
            {
                Dictionary<string, object> values = DataForStudio;
                if (values == null)
                {
                    return string.Empty;
                }
                JavaScriptSerializer ser = new JavaScriptSerializer();
                // Serializes into a JSON object whose members are among "key", "status" and
                // "trialDaysRemaining".
                return ser.Serialize(DataForStudio);
            }
        }

        internal System.Windows.Threading.Dispatcher UiDispatcher
        {
            set { uiDispatcher = value; }
        }

        /// <summary>
        /// Returns before the form is visible, because ShowDialog is queued on the UI dispatcher
        /// instead of being run on the calling thread.
        /// </summary>
        internal void ShowUI()
        {
            if (!isLicenseFormLoaded)
            {
                // Stop timer while UI is open to avoid refreshing the form out from under the user or recursive UI popups
                StopValidationTimer();
                // The flag is set before the form is queued so that a second call made in the
                // meantime does not open another form.
                isLicenseFormLoaded = true;
                licenseForm = new LicenseForm();
                licenseForm.Shown += licenseForm_Shown;
                licenseForm.FormClosed += licenseForm_FormClosed;
                // ShowDialog blocks the dispatcher callback until the user closes the form, and
                // FormClosed then restores the timer.
                uiDispatcher.BeginInvoke((Action)(() => licenseForm.ShowDialog()));
            }
        }

        private void licenseForm_Shown(object sender, EventArgs e)
        {
            Console.WriteLine("Bringing License Form forward");
            LicenseForm form = (LicenseForm)sender;
            // The native handle is narrowed to an int to match the SetForegroundWindow import
            // above.
            int formHandle = form.Handle.ToInt32();

            Console.WriteLine("License Form window handle: {0}", formHandle);
            int result = SetForegroundWindow(formHandle);
            Console.WriteLine("License Form SetForegroundWindow result (0=failed): {0}", result);
            if (result == 0)
            {
                // One retry is queued on the dispatcher after the current work finishes; its
                // result is not checked.
                uiDispatcher.BeginInvoke((Action) (() => SetForegroundWindow(formHandle)));
            }
        }

        private async void licenseForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("License Form closed");
            // Clears the guard so ShowUI can open a new form, then resumes hourly checks and tells
            // the editor to reload, since the form may have changed the key.
            isLicenseFormLoaded = false;
            StartValidationTimer();
            await RefreshStudioAsync();
        }

        /// <summary>
        /// Replaces licenseValues with what is stored, so any unsaved in-memory changes are
        /// discarded.
        /// </summary>
        internal void Load()
        {
            licenseValues = ReadLicense();
            if (licenseValues == null)
            {
                // With no stored record a new trial starts today and is written at once;
                // CreateLicense's Write calls Load again, which then finds the record.
                CreateLicense(DateTime.Today);
            }
            else
            {
                // Grace opens only once, when an expiration exists and has passed and no grace
                // start is recorded yet.
                if(ExpirationDate != NODATE && GraceStart == NODATE && ExpirationDate < DateTime.Now)
                {
                    // Grace is dated from the expiration itself, not from today, so days spent
                    // without running the program still count against the grace period.
                    GraceStart = ExpirationDate;
                    Write();
                }
            }
        }

        internal void Clear()
        {
            Clear(false);
        }

        /// <summary>
        /// Creates a new entry when none is loaded; otherwise the entry's own Clear runs with the
        /// given flag, which DeleteLicense relies on to leave nothing dirty.
        /// </summary>
        internal void Clear(bool clearDirtyFlag)
        {
            if (licenseValues == null)
            {
                licenseValues = new LicenseEntry();
            }
            else
            {
                licenseValues.Clear(clearDirtyFlag);
            }
        }

        /// <summary>
        /// Persists only when the entry reports changes, then reloads from the registry so the
        /// in-memory state matches what was stored.
        /// </summary>
        internal void Write()
        {
            // If nothing is Dirty, then skip everything
            if (!licenseValues.Dirty)
            {
                return;
            }

            // If the license is clear, then we can remove the license key from the registry
            if (licenseValues.IsEmptyLicense)
            {
                // An emptied license removes the registry value instead of storing an empty
                // record.
                DeleteLicense();
            }
            else
            {
                Write(licenseValues);
            }
            
            // Refresh
            Load();
        }

        /// <summary>
        /// Serializes the entry into memory, copies the bytes out, and stores them as a REG_BINARY
        /// value, replacing any existing record.
        /// </summary>
        internal void Write(LicenseEntry entry)
        {
            MemoryStream stream = new MemoryStream();
            LicenseEntry.WriteObject(stream, entry);

            // Return to the begining of the stream to all reading from the start
            stream.Seek(0, SeekOrigin.Begin);

            // Dump the contents of the memory stream into a byte array to avoid implementign the ISerializable interface
            byte[] licenseBytes = new byte[stream.Length];
            // A MemoryStream returns its whole length in this single Read call.
            stream.Read(licenseBytes, 0, (int)stream.Length);
            stream.Close();

            // Get the byte array into the registry
            using (RegistryKey key = registryHive.CreateSubKey(REG_PATH))
            {
                key.SetValue(REG_VAL_NAME, licenseBytes, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Returns null for any key that fails decoding or validation; otherwise a dictionary with
        /// the whitespace-free key, the server URL, the user id and the expiration from the fourth
        /// part.
        /// </summary>
        internal Dictionary<string, object> DecodeKey(string key)
        {
            // Whitespace is removed first so that keys pasted with line breaks or spaces still
            // decode, and the returned key is this stripped form.
            key = StringUtils.RemoveAllWhitespace(key);
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Decode the key from base64
            byte[] decodedKey = null;
            try
            {
                decodedKey = Convert.FromBase64String(key);
            }
            catch (FormatException fe)
            {
                Console.WriteLine("Error decoding from base64: {0}", fe.Message);
                return null;
            }

            string utf8String;
            try
            {
                utf8String = ASCIIEncoding.UTF8.GetString(decodedKey);
            }
            catch (ArgumentException ae)
            {
                Console.WriteLine("Error decoding license key data from UTF8: {0}", ae.Message);
                return null;
            }

            // After base64 decoding the text must hold exactly four '|'-separated parts, for
            // example three parts or five parts both return null.
            string[] parts = utf8String.Split('|');
            if (parts == null || parts.Length != 4)
            {
                Console.WriteLine("Expected 4 parts to the license key string, but only {0}", parts.Length);
                return null;
            }

            // Validate parts against regular expressions
            for (int i = 0; i < parts.Length; ++i)
            {
                string part = parts[i];
                string pattern;
                // Part 0 is the server URL, part 1 the user id, and parts 2 and 3 are both
                // 13-digit millisecond timestamps.
                switch (i)
                {
                    case 0:
                        pattern = URL_PATTERN;
                        break;

                    case 1:
                        pattern = USERID_PATTERN;
                        break;

                    case 2:
                    default:    // TIME_VALUE_PATTERN
                        pattern = TIME_VALUE_PATTERN;
                        break;
                }

                MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(part, pattern);
                // Because every pattern is anchored with ^ and $, a part either matches once or
                // not at all.
                if (matches.Count != 1)
                {
                    Console.WriteLine("Expected license key component '{0}' to match pattern '{1}' exactly once. Actual match count: {2}.", part, pattern, matches.Count);
                    return null;
                }
            }

            // The third part is validated above but left out of the result; only the fourth part
            // becomes the expiration.
            return new Dictionary<string, object>()
            {
                { KEY_LICENSE_KEY, key },
                { KEY_VALIDATION_SERVER, parts[0] },
                { KEY_USERID, parts[1] },
                { KEY_LICENSE_EXPIRATION, DateUtils.MillisecondsSinceEpochStringToDate(parts[3]) }
            };
        }

        /// <summary>
        /// Clearing with the dirty flag cleared discards any old values before the trial date is
        /// set, and that assignment is what leaves the entry dirty enough for Write to store it.
        /// </summary>
        internal void CreateLicense(DateTime trialStart)
        {
            Clear(true);
            TrialStart = trialStart;
            Write();
        }

        internal void DeleteLicense()
        {
            // With no dirty fields left, a later Write returns early instead of writing an empty
            // record back.
            Clear(true);    // Delete clears all the Dirty flags so Write() will not try to create a new one

            // Delete the license from the registry
            using (RegistryKey key = registryHive.CreateSubKey(REG_PATH))
            {
                // The false argument makes a missing value a no-op instead of an exception.
                key.DeleteValue(REG_VAL_NAME, false);
            }
        }

        internal async Task<ValidationTaskResult> ValidateAsync()
        {
            return await ValidateAsync(this.LicenseKey);
        }

        /// <summary>
        /// Blank or undecodable keys are rejected as ServerValidationInvalid without a network
        /// call; otherwise the decoded server and user id are passed to the request overload.
        /// </summary>
        internal async Task<ValidationTaskResult> ValidateAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                // Invalidate the empty key by instantiating this object instead of calling Write
                return new ValidationTaskResult(key, ServerValidationResult.ServerValidationInvalid);
            }
            key = key.Trim();

            Dictionary<string, object> values = DecodeKey(key);
            if (values == null)
            {
                return new ValidationTaskResult(key, ServerValidationResult.ServerValidationInvalid);
            }
            // The key sent to the server is DecodeKey's whitespace-free form, and that form is the
            // one later saved.
            return await ValidateAsync((string)values[KEY_LICENSE_KEY], (string)values[KEY_VALIDATION_SERVER], (string)values[KEY_USERID]);
        }

        /// <summary>
        /// Never throws to the caller: a network failure, an unparsable answer or a missing field
        /// all end as ServerValidationServerError.
        /// </summary>
        internal async Task<ValidationTaskResult> ValidateAsync(string key, string server, string userId)
        {
            string requestUrl = string.Format(VALIDATION_URL_FORMAT, server, VALIDATION_API_PATH, key, userId);
            try
            {
                byte[] responseBytes = await NetUtils.GetURLContentsAsync(requestUrl);

                // Expect a JSON dictionary with different fields depending on whether or not the key could be validated
                string responseString = ASCIIEncoding.UTF8.GetString(responseBytes);
                JavaScriptSerializer ser = new JavaScriptSerializer();
                Dictionary<Object, object> validationResponseObject = ser.Deserialize<Dictionary<object, object>>(responseString);
                if (validationResponseObject == null)
                {
                    Console.WriteLine("Validation error: could not deserialize JSON from: {0}", responseString);
                    return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
                }

                // A missing "result" member throws KeyNotFoundException here, which the outer
                // catch turns into ServerValidationServerError.
                Dictionary<string, object> validationResult = (Dictionary<string, object>) validationResponseObject["result"];
                if (validationResult == null)
                {
                    Console.WriteLine("Validation server response is missing 'result' key value. Response string: {0}", responseString);
                    return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
                }

                DateTime expiration = NODATE;
                bool success;
                try
                {
                    // Convert.ToBoolean accepts a JSON boolean or the strings "true" and "false";
                    // anything else falls into the server error path.
                    success = Convert.ToBoolean(validationResult["valid"]);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Validation server response is either missing 'valid' key or it couldn't be converted to a bool. Response string: {0}. Exception: {1}: {2}", responseString, e.GetType().Name, e.Message);
                    return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
                }

                if (success)
                {
                    // Parse expiration
                    try
                    {
                        // The value is read as a 64-bit integer, turned back into a string and
                        // parsed as milliseconds since the epoch, so a numeric JSON value is
                        // required.
                        expiration = DateUtils.MillisecondsSinceEpochStringToDate(Convert.ToString(Convert.ToInt64(validationResult["expiration"])));
                    }
                    catch (KeyNotFoundException)
                    {
                        // If there's no expiration date in the response, that just means it lasts forever
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                        Console.WriteLine("Validation server response's 'expiration' value couldn't be converted to an integer. Response string: {0}. Exception: {1}: {2}", responseString, e.GetType().Name, e.Message);
                        return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
                    }
                }

                // Parse error code
                int errorCode = (int) ServerValidationResult.ServerValidationInvalid;
                // A failed check must carry a numeric "code"; its absence counts as a server
                // error, not as an invalid key.
                if (!success)
                {
                    try
                    {
                        errorCode = Convert.ToInt32(validationResult["code"]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Validation server response's 'code' value for an invalid license is either missing or couldn't be converted to an integer. Response string: {0}. Exception: {1}: {2}", responseString, e.GetType().Name, e.Message);
                        return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
                    }
                }

                if (success)
                {
                    Console.WriteLine("License validation succeeded. Expiration date: {0}", expiration.ToString("R"));
                    return new ValidationTaskResult(key, ServerValidationResult.ServerValidationSuccess, null, expiration);
                }
                else
                {
                    Console.WriteLine("License validation failed. Full response: {0}", responseString);
                    // There are some things you get out of the code just by doing an enum cast, but others you need to check
                    if(Enum.IsDefined(typeof(ServerValidationResult), errorCode))
                    {
                        return new ValidationTaskResult(key, (ServerValidationResult)errorCode);
                    }

                    return new ValidationTaskResult(key, ServerValidationResult.ServerValidationInvalid);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during key validation: {0}: {1}", e.GetType().Name, e.Message);
                return new ValidationTaskResult(key, ServerValidationResult.ServerValidationServerError);
            }
        }

        // This should only be used after a server validation
        internal void SaveValidatedKey(string key)
        {
            // A different key replacing a stored one loses the stored expiration, so the new key
            // starts with NODATE unless the server supplies a date.
            if(!string.IsNullOrEmpty(LicenseKey) && !LicenseKey.Equals(key))
            {
                // Binary modifications to the license would not be preserved in the event of a round-trip
                // license validation
                ExpirationDate = NODATE;
            }
            // For the same key the current expiration is passed through, which the overload below
            // leaves unchanged.
            SaveValidatedKey(key, ExpirationDate);
        }
        /// <summary>
        /// Stores a server-approved key, clears any grace period and marks today as the last
        /// validation, then writes and reloads.
        /// </summary>
        internal void SaveValidatedKey(string key, DateTime expiresAt)
        {
            // If a key and license expiration are already saved, then an official server validation just came back
            bool expiresForever = expiresAt == NODATE;
            // For the key already stored the earlier expiration wins: a saved expiry ten days away
            // is kept when the server says forty, but replaced when it says five.
            if (!string.IsNullOrEmpty(LicenseKey) && LicenseKey.Equals(key))
            {
                // If this is another server validation (timer), then currently saved license wins for expiration
                if (ExpirationDate == NODATE || (!expiresForever && expiresAt < ExpirationDate))
                {
                    // A saved NODATE is overwritten by any value, while a NODATE from the server
                    // never replaces a saved date.
                    ExpirationDate = expiresAt;
                }
            }
            else
            {
                ExpirationDate = expiresAt;
            }

            LicenseKey = key;
            // Clearing grace here is undone by the reload in Write if the kept expiration has
            // already passed, since Load then starts grace from that date again.
            GraceStart = NODATE;
            // Today's date at midnight is stored, which the timer's one-day check measures
            // against.
            LastValidation = DateTime.Today;
            Write();
        }

        /// <summary>
        /// Sends a GET to the editor's local listener on EditorPort; any failure is only logged, so
        /// a missing or closed editor does not affect the license state.
        /// </summary>
        internal async Task RefreshStudioAsync()
        {
            // If a server validation just happened, then tell Studio that it's time to wake up and get the license from the DLL instead
            // of what it wrote, which thinks everything is valid forever.
            try
            {
                await NetUtils.GetURLContentsAsync(string.Format("http://localhost:{0}/refreshlicense", EditorPort));
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception when trying to tell Studio to recheck the license: {0}: {1}", e.GetType().Name, e.Message);
            }
        }

        /// <summary>
        /// Creates the timer on first use and starts it only if it is not already running, so
        /// repeated calls do not stack timers.
        /// </summary>
        private void StartValidationTimer()
        {
            if (validationTimer == null)
            {
                validationTimer = new System.Timers.Timer(VALIDATION_TIMER_INTERVAL_MS);
                validationTimer.Elapsed += validationTimer_Elapsed;
                // AutoReset keeps the timer firing every hour until StopValidationTimer disables
                // it.
                validationTimer.AutoReset = true;
            }

            if (!validationTimer.Enabled)
            {
                Console.WriteLine("Starting license validation timer");
                validationTimer.Start();
            }
        }

        private void StopValidationTimer()
        {
            if (validationTimer != null)
            {
                Console.WriteLine("Stopping license validation timer");
                // The timer object is kept, so StartValidationTimer can re-enable the same
                // instance.
                validationTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread because this timer is given no synchronizing object, and
        /// being async void its exceptions must be caught inside.
        /// </summary>
        private async void validationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs eventArgs)
        {
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                // No license, don't validate
                return;
            }

            // LastValidation holds a midnight date, so the whole-day difference stays at 1 until
            // two full days after it; a key validated today is next checked on the second day
            // after.
            if ((DateTime.Now - LastValidation).Days <= 1)
            {
                // No more than one successful server validation each calendar day. Not perfect for a timezone unaware order of events descriminator, but it's good enough.
                Console.WriteLine("License key validation skipped because was successful within last day.");
                return;
            }

            // Timer has expired or a user just opened the HUD, try to validate
            ValidationTaskResult result;
            try
            {
                result = await ValidateAsync();
                Console.WriteLine("Server validation (timer) result: {0}", result.result.ToString());

                // Only Success and Expired are saved; an Expired result carries NODATE, so the
                // stored expiration is kept and Load may then reopen grace from it.
                if (result.result == ServerValidationResult.ServerValidationSuccess || result.result == ServerValidationResult.ServerValidationExpired)
                {
                    SaveValidatedKey(result.key, result.expiration);
                    // The editor is asked to reload only after a save, because other results leave
                    // the stored license unchanged.
                    await RefreshStudioAsync();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Exception while attempting to validate current license. {0}: {1}", e.GetType().Name, e.Message);
                return;
            }
        }
    }
}
