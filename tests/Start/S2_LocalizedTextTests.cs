using System.Globalization;
using Xunit;

namespace WFM.Tests.Start
{
    public class S2_LocalizedTextTests
    {
        [Fact]
        public void S2_ViewResourcesComeFromTheResourcesAssembly()
        {
            var text = WFMWebUI.Resources.Issues.CreateIssue.ResourceManager.GetString("Cancel_Text", CultureInfo.InvariantCulture);
            Assert.Equal("Cancel", text);
        }
    }
}
