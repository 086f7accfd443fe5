using System.Collections.Generic;
using LicenseManager.GUI;
using Xunit;

namespace LicenseManager.Tests
{
    public class DialogTests
    {
        [Fact]
        public void ActivationKeyWrittenByAdminLetsTheBorrowerInForItsDays()
        {
            var keys = AdminLicensesDialog.ParseActivationKeys(new[] { new[] { " KEY ", "3", "30" }, new[] { "", " ", null } });
            Assert.Equal(new[] { "KEY03030" }, keys);
            var license = new License { ActivationKeys = keys };
            Assert.Equal("KEY", ActivationDialog.FindActivationKey(license, " KEY "));
            Assert.Equal(30, CmManager.GetMaxBorrowDaysFromLicense(license, "KEY"));
        }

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
            Assert.True(PasswordDialog.IsAdministrationPassword(license, "Secret"));
            Assert.False(PasswordDialog.IsAdministrationPassword(license, "secret"));
            Assert.False(PasswordDialog.IsAdministrationPassword(license, ""));
        }

        [Theory]
        [InlineData("  server1 ", "server1")]
        [InlineData("   ", null)]
        public void ServerEntryIsTrimmedAndMustNotBeEmpty(string entered, string expected)
        {
            Assert.Equal(expected, CodeMeterServerEditInsertForm.NormalizeServerName(entered));
        }
    }
}
