/*
 * Lets the user enter a license key, validate it through the shared LicenseManager instance, and
 * see the current license status. The constructor builds the controls, then LoadControls fills
 * them from the manager. The validate button's caption doubles as its mode: the Close or Later
 * captions close the form, and any other caption runs a validation. After each validation the
 * result message and colour are shown, and SetButtonState and SetLicenseStatusText re-read
 * manager.Status, so they reflect a key just saved by SaveValidatedKey.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DraneVo.Util;
using System.Diagnostics;

namespace DraneVo.License {
    public partial class LicenseForm : Form {
        private static readonly String MSG_NEED_KEY = "To continue using Gallatia Studio, you must enter a valid license key.";
        private static readonly String MSG_FIND_YOUR_KEY = "Use the 'Buy' button below to purchase a perpetual license for Gallatia Studio.";
        private static readonly String BUY_URL = "https://shop.example/instant/studio";
        private static readonly String MSG_INVALID = "That key is invalid. Please try again.";
        private static readonly String MSG_VALID = "Activation successful. Thank you!";
        private static readonly String MSG_COMM_ERROR = "There was a problem communicating with the Gallatia server. Please try again later.";
        private static readonly String BUTTON_TEXT_LATER = "&Later";
        private static readonly String BUTTON_TEXT_VALIDATE = "&Validate";
        private static readonly String BUTTON_TEXT_CLOSE = "&Close";

        /// <summary>
        /// Opaque ARGB values for Color.FromArgb, green for success and red otherwise. unchecked is
        /// needed because the alpha byte sets the sign bit of int.
        /// </summary>
        private const int COLOR_VALID = unchecked((int)0xFF008000);
        private const int COLOR_INVALID = unchecked((int)0xFFFF0000);
        private LicenseManager manager = LicenseManager.Instance;

        public LicenseForm() {
            InitializeComponent();
            LoadControls();
        }

        /// <summary>
        /// Ctrl+A selects the whole key and marks the key as handled, so no further default
        /// processing applies to it.
        /// </summary>
        private void keyField_KeyDown(object sender, KeyEventArgs e) {
            if (sender == keyField && e.Control && e.KeyCode == Keys.A) {
               keyField.SelectAll();
                e.Handled = true;
            }
        }

        private void keyField_TextChanged(object sender, EventArgs e) {
            // Any edit makes the button run a validation, because this caption matches neither the
            // Close nor the Later caption.
            validateButton.Text = "Validate";
        }

        private async void validateButton_Click(Object sender, EventArgs e) {
            String caption = validateButton.Text;
            // Compares against the ampersand forms that SetButtonState assigns; the plain caption
            // set on a text change falls through to validation.
            if (BUTTON_TEXT_CLOSE.Equals(caption) || BUTTON_TEXT_LATER.Equals(caption)) {
                Close();
            } else {
                onValidationStart();
                // async void: the await resumes on the UI thread, and onValidationStart has
                // disabled the button, so a second click cannot start an overlapping validation.
                LicenseManager.ValidationTaskResult result = await 
                    manager.ValidateAsync(keyField.Text);
                if (result.result == LicenseManager.ServerValidationResult.ServerValidationSuccess) {
                    // Saving before onValidationComplete matters because that method rereads
                    // manager.Status and LicenseKey to pick the caption and the status text.
                    manager.SaveValidatedKey(result.key, result.expiration);
                } 
                onValidationComplete(result);
            }
        }
        private void buyButton_Click(Object sender, EventArgs e) {
            System.Diagnostics.Process.Start(BUY_URL);
        }

        private string ErrorTextForValidationResult(LicenseManager.ValidationTaskResult result) {
            // A non-blank server message wins over the local text for any result, including
            // success.
            if (!String.IsNullOrWhiteSpace(result.message)) {
                return result.message; // Message from the server
            }
            switch (result.result) {
                case LicenseManager.ServerValidationResult.ServerValidationWrongUser:
                case LicenseManager.ServerValidationResult.ServerValidationExpired:
                case LicenseManager.ServerValidationResult.ServerValidationUnlicensed:
                case LicenseManager.ServerValidationResult.ServerValidationInvalid:
                    return MSG_INVALID;
                case LicenseManager.ServerValidationResult.ServerValidationNotReachable:
                case LicenseManager.ServerValidationResult.ServerValidationServerError:
                    return MSG_COMM_ERROR;
                // Success and any result not listed above get the success text.
                default:
                    return MSG_VALID;
            }
        }

        private void onValidationComplete(LicenseManager.ValidationTaskResult result) {
            validateButton.Enabled = true;
            bool isValid = result.result == LicenseManager.ServerValidationResult.ServerValidationSuccess;
            errorLabel.ForeColor = Color.FromArgb(isValid ? COLOR_VALID : COLOR_INVALID);
            errorLabel.Text = ErrorTextForValidationResult(result);
            errorLabel.Visible = true;
            SetButtonState();
            SetLicenseStatusText();

        }

        private void onValidationStart() {
            validateButton.Enabled = false;
            errorLabel.Visible = false;
            licenseStatusLabel.Text = "Validating key";
            // Repaints now so the disabled button and the "Validating key" text show before the
            // await begins.
            Refresh();
        }

        private void SetLicenseStatusText() {
            String text = null;
            switch (manager.Status) {
                case LicenseManager.LicenseStatus.LicenseStatusTrial:
                    int remaining = manager.TrialDaysRemaining;
                    // Uses the singular wording for exactly one day; every other count, including
                    // 0, uses the plural format.
                    if (remaining == 1) {
                        text = "You have 1 day remaining in your trial period.";
                    } else {
                        text = String.Format("You have {0} days remaining in your trial period.", remaining);
                    }
                    break;
                case LicenseManager.LicenseStatus.LicenseStatusTrialExpired:
                    text = String.Format("Your trial period has expired. {0} {1}", MSG_NEED_KEY, MSG_FIND_YOUR_KEY);
                    break;
                case LicenseManager.LicenseStatus.LicenseStatusValid:
                    text = "Thank you for using Gallatia! Your license key is valid and current. No further action is required.";
                    break;
                case LicenseManager.LicenseStatus.LicenseStatusGrace:
                    text = String.Format("Your license has expired and you must enter a new one soon to continue using Gallatia Studio. {0}", MSG_FIND_YOUR_KEY);
                    break;
                case LicenseManager.LicenseStatus.LicenseStatusServerValidationTooOld:
                    text = String.Format("We have been unable to validate your current license with our servers in more than {0} days. Please be sure you have a functioning internet connection and then click Validate to again attempt validation.", LicenseManager.MAX_DAYS_WITHOUT_VALIDATION);
                    break;
                // Any other status asks for a key and points to the Buy button.
                default:
                    text = String.Format("{0} {1}", MSG_NEED_KEY, MSG_FIND_YOUR_KEY);
                    break;
            }
            licenseStatusLabel.Text = text;
        }

        private void LoadControls() {
            keyField.Text = manager.LicenseKey;
            keyField.TextChanged += keyField_TextChanged; // We do this here to avoid the TextChanged event
            SetLicenseStatusText();
            SetButtonState();
            errorLabel.Visible = false;
        }

        /// <summary>
        /// Chooses the caption from the field contents and the status. With Valid status, a field
        /// equal to the saved key gives Close and an edited key gives Validate. An empty or
        /// whitespace-only field gives Close when the status is Valid and Later otherwise.
        /// </summary>
        private void SetButtonState() {
            String fieldContents = keyField.Text;
            LicenseManager.LicenseStatus status = manager.Status;
            if (!String.IsNullOrWhiteSpace(fieldContents)) {
                if (status == LicenseManager.LicenseStatus.LicenseStatusValid &&
                    fieldContents.Equals(manager.LicenseKey)) {
                    validateButton.Text = BUTTON_TEXT_CLOSE;
                } else {
                    validateButton.Text = BUTTON_TEXT_VALIDATE;
                }
            } else {
                if (status == LicenseManager.LicenseStatus.LicenseStatusValid) {
                    validateButton.Text = BUTTON_TEXT_CLOSE;
                } else {
                    validateButton.Text = BUTTON_TEXT_LATER;
                }
            }
            // Buy is hidden only when the license is valid or is just awaiting a fresh server
            // validation.
            if (status == LicenseManager.LicenseStatus.LicenseStatusValid ||
                status == LicenseManager.LicenseStatus.LicenseStatusServerValidationTooOld) {
                buyButton.Visible = false;
            } else {
                buyButton.Visible = true;
            }
        }

    }
}
