using WFM.Data;
using WFM.Data.ViewModels;
using Xunit;
using static WFM.Data.WFMEnums;

namespace WFM.Tests.WFMData
{
    /// <summary>R11: the site-search query builders of 005 (filters, paging, sort) as SearchResultsFactory runs them.</summary>
    public class SiteSearchQueryTests
    {
        private static SearchRequest Request(string text, SearchEntity type, bool servicer = false, int page = 1, int rows = 10)
        {
            return new SearchRequest(text, page, rows, type, "C1", servicer, null);
        }

        [Fact]
        public void R11_SiteSearch_ProjectQueryFiltersOwnCompanyByUpperCasedEscapedName()
        {
            var search = new ProjectSearch<ProjectSearchResults>(Request("o'neil", SearchEntity.Project));
            search.BuildQuery();

            Assert.Contains("Upper(ContractName) LIKE '%O''NEIL%'", search.SqlQuery);
            Assert.Contains("acmp.companyId ='C1'", search.SqlQuery);
            Assert.DoesNotContain("AMS_ServiceCompanyJoin", search.SqlQuery);
            Assert.Contains("ROW_NUMBER() OVER(ORDER BY ContractName)", search.SqlQuery);
            Assert.Contains("IsTestContract=0", search.SqlQuery);
            // The licence check refuses DAR, so results link to the WFM projects page.
            Assert.Equal("Projects", search.Results.EditLinkController);
            Assert.Equal("ContractId", search.Results.EditParamField);
        }

        [Fact]
        public void ServicerCompanySearchesItsServicedCompaniesToo()
        {
            var search = new ProjectSearch<ProjectSearchResults>(Request("x", SearchEntity.Project, servicer: true));
            search.BuildQuery();

            Assert.Contains("acmp.companyId ='C1' or acmp.companyId  IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='C1')", search.SqlQuery);
        }

        [Theory]
        [InlineData("42", "Upper(ApplicationLName) like '%42%' or CompanyAppSeqNo=42")]
        [InlineData("pkg", "Upper(ApplicationLName) like '%PKG%')")]
        public void WorkflowSearchMatchesSequenceNumberOnlyForNumbers(string text, string expected)
        {
            var search = new WorkFlowSearchObjets<WorkFlowSearchResults>(Request(text, SearchEntity.Workflow));
            search.BuildQuery();

            Assert.Contains("(" + expected, search.SqlQuery);
            Assert.Contains("ORDER BY app.ApplicationLName", search.SqlQuery);
            Assert.DoesNotContain("statusSummary", search.SqlQuery);
        }

        [Theory]
        [InlineData(SearchEntity.Completed_Workflows, "ISNULL(statusSummary,0) = 90")]
        [InlineData(SearchEntity.In_Progress_Workflows, "ISNULL(statusSummary,0) <> 90")]
        public void WorkflowSearchFiltersByCompletion(SearchEntity type, string expected)
        {
            var search = new WorkFlowSearchObjets<WorkFlowSearchResults>(Request("a", type));
            search.BuildQuery();

            Assert.Contains(expected, search.SqlQuery);
        }

        [Theory]
        [InlineData(SearchEntity.Issues_Open, "(AMS_Issues.closedate is null)")]
        [InlineData(SearchEntity.Issues_Completed, "(AMS_Issues.closedate is not null)")]
        public void IssueSearchFiltersByClosedState(SearchEntity type, string expected)
        {
            var search = new IssuesSearchObjects<IssuesSearchResults>(Request("disk", type));
            search.BuildQuery();

            Assert.Contains("IssueAbstract LIKE '%disk%'", search.SqlQuery);
            Assert.Contains(expected, search.SqlQuery);
            Assert.Contains("ORDER BY IssueText", search.SqlQuery);
        }

        [Fact]
        public void EmailTemplateSearchReturnsOnlyTheRequestedPage()
        {
            var search = new EmailTemplatesSearchObject<EmailTemplatesSearchResults>(Request("welcome", SearchEntity.Email_Templates, page: 3, rows: 20));
            search.BuildQuery();

            Assert.Contains("EmailTemplateName LIKE '%welcome%'", search.SqlQuery);
            Assert.Contains("ORDER BY EmailTemplateName", search.SqlQuery);
            Assert.EndsWith("WHERE NUMBER BETWEEN ((3 - 1) * 20 + 1) AND (3 * 20) ", search.SqlQuery);
        }

        [Fact]
        public void WorkflowFamilySearchMatchesContainerNames()
        {
            var search = new WFFamilySearchObjects<WFFamilySearchResults>(Request("fam", SearchEntity.Workflow_Families));
            search.BuildQuery();

            Assert.Contains("Upper(ContainerName) LIKE '%FAM%'", search.SqlQuery);
            Assert.Contains("ORDER BY ContainerName", search.SqlQuery);
        }

        [Theory]
        [InlineData(SearchEntity.Workflow_Metadata, "(AI.DataText LIKE '%blue%' )")]
        [InlineData(SearchEntity.Workflow_Issue_Text, "(I.IssueText LIKE '%blue%' )")]
        public void MetadataAndIssueTextSearchLookInTheirOwnColumn(SearchEntity type, string expected)
        {
            var search = new WFMetadataAndIssueSearchObject<WFMetadataAndIssueSearchResults>(Request("blue", type));
            search.BuildQuery();

            Assert.Contains(expected, search.SqlQuery);
            Assert.Contains("amc.companyId ='C1'", search.SqlQuery);
        }
    }
}
