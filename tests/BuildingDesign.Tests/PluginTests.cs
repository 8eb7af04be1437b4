/*
 * Checks that a PluginVersion keeps all six of its constructor values after the XML round trip of
 * ProjectTests.Reopen. It also checks that DeploymentManager's two predicates sort an update by
 * which part of the four-part version changed.
 */
using System;
using System.Globalization;
using System.Linq;
using AstraSW.Common;
using BuildingDesign.Plugin;
using Xunit;

namespace BuildingDesign.Tests
{
    public class PluginTests
    {
        [Fact]
        public void SerializedPluginVersionIsReadBackWhole()
        {
            var date = new DateTime(2021, 3, 14);
            var change = new MultiCulture<string>("Faster grids");
            var version = new PluginVersion("Lighting", new Version(2, 1, 0, 3), new IMultiCulture<string>[] { change }, date, true, 29);

            var read = ProjectTests.Reopen(version);

            Assert.Equal("Lighting", read.PluginId);
            Assert.Equal(new Version(2, 1, 0, 3), read.Version);
            // The one-argument MultiCulture is expected to give back its text under the invariant
            // culture.
            Assert.Equal("Faster grids", read.Changes.Single()[CultureInfo.InvariantCulture]);
            Assert.Equal(date, read.DateTime);
            Assert.True(read.IsDifferential);
            Assert.Equal(29, read.BuildingDesignVersion);
        }

        [Theory]
        [InlineData("2.1.0.3", "2.1.0.4", true, true)]
        [InlineData("2.1.0.3", "2.1.1.0", false, true)]
        [InlineData("2.1.0.3", "2.2.0.3", false, false)]
        [InlineData("2.1.0.3", "3.1.0.3", false, false)]
        [InlineData("2.1.0.3", "2.1.0.3", false, false)]
        public void UpdateKindFollowsTheChangedVersionPart(string installed, string available, bool invisible, bool free)
        {
            var installedVersion = Version.Parse(installed);
            var availableVersion = Version.Parse(available);

            Assert.Equal(invisible, DeploymentManager.IsInvisibleUpdate(installedVersion, availableVersion));
            Assert.Equal(free, DeploymentManager.IsFreeUpdate(installedVersion, availableVersion));
        }
    }
}
