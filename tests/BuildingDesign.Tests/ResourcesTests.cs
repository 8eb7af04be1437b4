using BuildingDesign.Properties;
using Xunit;

namespace BuildingDesign.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void FormattedTextsShowEveryArgument()
        {
            Assert.Contains("3", string.Format(Resources.DownloadingFiles, 2, 3));
            Assert.Contains("1.2", string.Format(Resources.PurchasePluginEmailText1, "Plugin", "1.2"));
            Assert.Contains("99", string.Format(Resources.PurchasePluginEmailText1WithPrice, "Plugin", "1.2", 99));
            Assert.Contains("VAT42", string.Format(Resources.PurchasePluginEmailText2, "a", "b", "c", "d", "e", "VAT42"));
            Assert.Contains("Lighting", string.Format(Resources.PluginInstalation, "Lighting"));
        }
    }
}
