/*
 * Builds the about box and the license dialog in-process and checks what their controls show,
 * including the dialog's reaction to a key it cannot parse.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DraneVo.License;
using Xunit;

namespace DraneVo.Tests
{
    public class FormTests
    {
        [Fact]
        public void AboutBoxShowsVersionAndSha()
        {
            using (AboutStudio about = new AboutStudio("2.4.1", "9f8e7d6"))
            {
                // Only the form's direct child controls are searched, so each expected string must
                // sit in one of their texts.
                string[] texts = about.Controls.Cast<Control>().Select(c => c.Text).ToArray();
                Assert.Contains(texts, t => t.Contains("2.4.1"));
                Assert.Contains(texts, t => t.Contains("9f8e7d6"));
            }
        }

        [Fact]
        public void LicenseDialogOnATrialThenAMalformedKey()
        {
            TestUtil.FreshMachine();
            using (LicenseForm form = new LicenseForm())
            {
                // The form is shown so its controls are visible, because PerformClick does nothing
                // on a control that cannot be selected.
                form.Show();
                Control validate = form.Controls["validateButton"];
                Assert.Equal("You have 7 days remaining in your trial period.", form.Controls["licenseStatusLabel"].Text);
                Assert.Equal("&Later", validate.Text);
                Assert.True(form.Controls["buyButton"].Visible);

                // Typing into the key field is expected to change the button from Later to
                // Validate.
                form.Controls["keyField"].Text = "not a key";
                Assert.Equal("Validate", validate.Text);
                ((Button)validate).PerformClick();

                Control error = form.Controls["errorLabel"];
                Assert.Equal("That key is invalid. Please try again.", error.Text);
                Assert.Equal(Color.Red.ToArgb(), error.ForeColor.ToArgb());
                Assert.Null(LicenseManager.Instance.LicenseKey);
                form.Close();
            }
        }
    }
}
