/*
 * Table-driven checks of the licence model types. They cover how ProductName resolves the names it
 * is given, that GetBaseProductFilter hands out a copy, how ProductFilter matches licences and
 * entries by code, variant, ActId and file binding, and how IsNewerVersion compares a server
 * version with a local one. Every input is built in the test itself.
 */
using System;
using System.Collections.Generic;
using LicenseManager;
using Xunit;

namespace LicenseManager.Tests
{
    public class OwnTypesTests
    {
        /// <summary>
        /// Short, mixed-case and full external names resolve to the same intern name. "Previewer"
        /// takes the Vissim external name and counts as a viewer. "DRAVOLIA Vision" resolves but is
        /// not valid. Null gives an empty intern name and a null extern name.
        /// </summary>
        [Theory]
        [InlineData("VISUM", "VISUM", "DRAVOLIA Visum", true, false)]
        [InlineData("Vissim", "VISSIM", "DRAVOLIA Vissim", true, false)]
        [InlineData("DRAVOLIA Vistro", "VISTRO", "DRAVOLIA Vistro", true, false)]
        [InlineData("Previewer", "PREVIEWER", "DRAVOLIA Vissim", true, true)]
        [InlineData("DRAVOLIA Vision", "VISION", "DRAVOLIA Vision", false, false)]
        [InlineData(null, "", null, false, false)]
        public void ProductNameResolvesShortMixedCaseAndExternalNames(string given, string intern, string external, bool valid, bool viewer)
        {
            var name = new ProductName(given);
            Assert.Equal(intern, name.InternName);
            Assert.Equal(external, name.ExternName);
            Assert.Equal(valid, name.IsValid());
            Assert.Equal(viewer, name.IsViewerOrPreviewer);
        }

        [Fact]
        public void BaseProductFilterIsACopyAndUnknownProductsThrow()
        {
            // "Viewer" is expected to give a filter with base product code 20000, with 20010 kept
            // as the module code filter.
            var filter = Misc.GetBaseProductFilter(new ProductName("Viewer"), 20010);
            // Setting ActId on the returned filter must leave
            // StaticProductInformation.Vissim.ActId null, which the test asserts below. This shows
            // the filter is a copy and not the shared instance.
            filter.ActId = Definitions.CMActIdVissimViewer;
            Assert.Equal(20000u, filter.ProductCode);
            Assert.Equal(20010u, filter.ModuleCodeFilter);
            Assert.Null(StaticProductInformation.Vissim.ActId);
            // A product without a base filter throws KeyNotFoundException instead of returning
            // null.
            Assert.Throws<KeyNotFoundException>(() => Misc.GetBaseProductFilter(new ProductName("Vision")));
        }

        /// <summary>
        /// A null variant matches any variant, but the product code must still be equal. Equal
        /// needs the same variant and NotEqual needs a different one. A filter ActId must equal the
        /// licence ActId, while a null filter ActId accepts the licence's 2001.
        /// </summary>
        [Theory]
        [InlineData(null, CheckTypeEnum.Equal, null, 20000u, "204", "2001", true)]
        [InlineData(null, CheckTypeEnum.Equal, null, 10000u, "204", "2001", false)]
        [InlineData("204", CheckTypeEnum.Equal, null, 20000u, "204", "2001", true)]
        [InlineData("204", CheckTypeEnum.Equal, null, 20000u, "205", "2001", false)]
        [InlineData("204", CheckTypeEnum.NotEqual, null, 20000u, "205", "2001", true)]
        [InlineData("204", CheckTypeEnum.NotEqual, null, 20000u, "204", "2001", false)]
        [InlineData("204", CheckTypeEnum.Equal, "2011", 20000u, "204", "2011", true)]
        [InlineData("204", CheckTypeEnum.Equal, "2011", 20000u, "204", "2001", false)]
        public void FilterMatchesCodeVariantAndActId(string variant, CheckTypeEnum check, string actId,
            uint licenseCode, string licenseVariant, string licenseActId, bool expected)
        {
            // None of these licences has a FileBinding, so both match methods are expected to
            // agree on every row.
            var filter = new ProductFilter(20000, variant, "VISSIM", "DRAVOLIA Vissim", check) { ActId = actId };
            var license = new License { ProductCode = licenseCode, ProductVariant = licenseVariant, ActId = licenseActId };
            Assert.Equal(expected, filter.MatchesWithoutFileBinding(license));
            Assert.Equal(expected, filter.MatchesWithFileBinding(license));
        }

        [Fact]
        public void FileBoundLicencesMatchOnlyWithoutFileBinding()
        {
            var filter = new ProductFilter(20000, "204", "VISSIM", "DRAVOLIA Vissim", CheckTypeEnum.Equal);
            // A licence bound to another application passes the unbound match but fails the bound
            // one.
            var license = new License { ProductCode = 20000, ProductVariant = "204", FileBinding = "OtherApp" };
            Assert.True(filter.MatchesWithoutFileBinding(license));
            Assert.False(filter.MatchesWithFileBinding(license));

            // The entry holds several variants separated by a space, and "204" matches because it
            // is one of them.
            var entry = new DRAVOLIAEntryData { ProductVariant = "160 204" };
            Assert.True(filter.MatchesWithFileBinding(20000, 1, entry));
            entry.FileBinding = "OtherApp";
            Assert.False(filter.MatchesWithFileBinding(20000, 1, entry));
            // 20437 is expected to lie inside this filter's product code range and 30010 outside
            // it.
            Assert.True(filter.InProductCodeRange(20437));
            Assert.False(filter.InProductCodeRange(30010));
        }

        /// <summary>
        /// Each row is compared with local 2024.1.0.0. A higher revision or a higher minor counts
        /// as newer and an equal version does not. A lower major loses even with higher minor,
        /// build and revision, so major is compared first.
        /// </summary>
        [Theory]
        [InlineData(2024, 1, 0, 1, true)]
        [InlineData(2024, 2, 0, 0, true)]
        [InlineData(2024, 1, 0, 0, false)]
        [InlineData(2023, 9, 9, 9, false)]
        public void VersionCheckReportsOnlyNewerVersions(int major, int minor, int build, int revision, bool newer)
        {
            // VersionInfo stores major as ushort and the other parts as byte, so the int inline
            // values are cast.
            var server = new VersionInfo { Major = (ushort)major, Minor = (byte)minor, Build = (byte)build, Revision = (byte)revision };
            Assert.Equal(newer, Misc.IsNewerVersion(server, new Version(2024, 1, 0, 0)));
            // A null server version is never reported as newer.
            Assert.False(Misc.IsNewerVersion(null, new Version(2024, 1, 0, 0)));
        }
    }
}
