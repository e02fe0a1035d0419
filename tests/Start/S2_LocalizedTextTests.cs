/*
 * Reads localized text from a view's resource manager and from Language, including a named
 * culture, a term, and an unknown key.
 */
using System.Globalization;
using AdminStudio.Globalization;
using Xunit;

namespace WFM.Tests.Start
{
    public class S2_LocalizedTextTests
    {
        [Fact]
        public void S2_LocalizedText_ViewResourcesAndLanguageStrings()
        {
            // Asking for the invariant culture reads the neutral resource value.
            var text = WFMWebUI.Resources.Issues.CreateIssue.ResourceManager.GetString("Cancel_Text", CultureInfo.InvariantCulture);
            Assert.Equal("Cancel", text);
            // AdminStudio.Globalization.Language: strings and terms, by culture; an unknown key is its own text
            Assert.Equal("Work Phase", Language.GetString("WORK_PHASE"));
            // The second argument names the culture explicitly.
            Assert.Equal("Workflow Steps", Language.GetString("Workflow_Minor_Items", "en-US"));
            Assert.Equal("Application", Language.GetTerm("TERM_Application"));
            Assert.Equal("No_Such_Key", Language.GetString("No_Such_Key"));
        }
    }
}
