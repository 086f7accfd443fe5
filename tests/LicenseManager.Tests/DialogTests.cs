/*
 * These tests exercise the static validation helpers of the admin, activation, password and server
 * dialogs with table cases. One ChangePasswordDialog is also driven through two OK clicks by
 * timers that tick on the UI thread while it is shown modally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LicenseManager.GUI;
using Xunit;

namespace LicenseManager.Tests
{
    public class DialogTests
    {
        [Fact]
        public void ActivationKeyWrittenByAdminLetsTheBorrowerInForItsDays()
        {
            // " KEY ", "3", "30" becomes "KEY03030": the key is trimmed, the count is padded to
            // two digits ("03") and the days to three ("030"). The all-blank second row is skipped
            // rather than refused.
            var keys = AdminLicensesDialog.ParseActivationKeys(new[] { new[] { " KEY ", "3", "30" }, new[] { "", " ", null } });
            Assert.Equal(new[] { "KEY03030" }, keys);
            var license = new License { ActivationKeys = keys };
            // The entered key is trimmed and matched against the stored key part, so " KEY " finds
            // "KEY".
            Assert.Equal("KEY", ActivationDialog.FindActivationKey(license, " KEY "));
            // The 30 comes from the days digits of the stored "KEY03030".
            Assert.Equal(30, CmManager.GetMaxBorrowDaysFromLicense(license, "KEY"));
        }

        /// <summary>
        /// An empty key, a key with a space, a count of 0 or 100, or days of 1000 or "x" each make
        /// the whole parse return null.
        /// </summary>
        [Theory]
        [InlineData("", "3", "30")]
        [InlineData("K Y", "3", "30")]
        [InlineData("KEY", "0", "30")]
        [InlineData("KEY", "100", "30")]
        [InlineData("KEY", "3", "1000")]
        [InlineData("KEY", "3", "x")]
        public void AdminRefusesInvalidActivationKeyRows(string key, string count, string days)
        {
            Assert.Null(AdminLicensesDialog.ParseActivationKeys(new[] { new[] { key, count, days } }));
        }

        /// <summary>
        /// Matching is case-sensitive, needs the whole key part, and does not accept the stored
        /// encoded form itself.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("KE")]
        [InlineData("key")]
        [InlineData("KEY03030")]
        public void BorrowerNeedsAKnownActivationKey(string entered)
        {
            var license = new License { ActivationKeys = new List<string> { "KEY03030" } };
            Assert.Null(ActivationDialog.FindActivationKey(license, entered));
        }

        [Fact]
        public void AdministrationPasswordMustMatchExactly()
        {
            var license = new License { AdministrationPassword = "Secret" };
            // Case matters, and an empty entry does not match a non-empty password.
            Assert.True(PasswordDialog.IsAdministrationPassword(license, "Secret"));
            Assert.False(PasswordDialog.IsAdministrationPassword(license, "secret"));
            Assert.False(PasswordDialog.IsAdministrationPassword(license, ""));
        }

        [Fact]
        public void ChangePasswordDialogStaysOpenUntilTheCurrentPasswordIsRight()
        {
            var license = new License { AdministrationPassword = "Secret" };
            var dialog = new ChangePasswordDialog(license, "ENG", new ProductName("VISUM"));
            Control Find(string name) => dialog.Controls.Find(name, true)[0];
            Find("textBoxPwdNew").Text = Find("textBoxPwdRepeat").Text = "New";
            var seen = new List<string>();
            // Counts the OK clicks made by the steps timer.
            int tick = 0;
            // Both timers are Windows Forms timers, so their ticks run on this thread inside the
            // modal loop of ShowDialog.
            var closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // The message of a failed check; the dialog behind it is still open.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != dialog).ToList())
                {
                    seen.Add(license.AdministrationPassword + (dialog.Visible ? " open" : " closed"));
                    box.Close();
                }
            };
            var steps = new Timer { Interval = 500 };
            steps.Tick += (s, e) =>
            {
                // The first click enters the wrong-case "secret", which must raise an error box
                // while the dialog stays open. The second click enters "Secret" and closes the
                // dialog with OK.
                Find("textBoxPwdCurrent").Text = ++tick == 1 ? "secret" : "Secret";
                ((Button)Find("btnOk")).PerformClick();
            };
            closer.Start();
            steps.Start();
            DialogResult result;
            try { result = dialog.ShowDialog(); }
            finally { closer.Dispose(); steps.Dispose(); }

            Assert.Equal(DialogResult.OK, result);
            // Exactly one box was seen, while the password was still Secret and the dialog was
            // open, so the wrong entry changed nothing.
            Assert.Equal(new[] { "Secret open" }, seen);
            // ShowDialog returns after the second click and the finally disposes the timers, so no
            // third click happens.
            Assert.Equal(2, tick);
            Assert.Equal("New", license.AdministrationPassword);
        }

        [Theory]
        [InlineData("  server1 ", "server1")]
        [InlineData("   ", null)]
        public void ServerEntryIsTrimmedAndMustNotBeEmpty(string entered, string expected)
        {
            // Surrounding blanks are trimmed, and whitespace alone gives null.
            Assert.Equal(expected, CodeMeterServerEditInsertForm.NormalizeServerName(entered));
        }
    }
}
