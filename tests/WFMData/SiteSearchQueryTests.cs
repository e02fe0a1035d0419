/*
 * Builds each site-search query object from a SearchRequest and checks only the SQL text that
 * BuildQuery leaves in SqlQuery, without touching a database. Every request uses company C1. The
 * checks cover escaping, the sequence-number match, open and closed issues, paging, and the column
 * each search kind filters on. The project search also sets the edit link its results use.
 */
using WFM.Data.ViewModels;
using Xunit;
using static WFM.Data.WFMEnums;

namespace WFM.Tests.WFMData
{
    /// <summary>The site-search query builders of 005 (filters, paging, sort) as SearchResultsFactory runs them.</summary>
    public class SiteSearchQueryTests
    {
        /// <summary>
        /// Defaults to page 1 of 10 rows; C1 is the company ID that every query below filters on.
        /// </summary>
        private static SearchRequest Request(string text, SearchEntity type, int page = 1, int rows = 10)
        {
            return new SearchRequest(text, page, rows, type, "C1", false, null);
        }

        /// <summary>The rules of the query builders that the site search test does not reach: the text escaped, the links of an
        /// unlicensed DAR, the sequence number matched only for a number, open and closed issues, the email template page, the family
        /// and the metadata and issue text columns.</summary>
        [Fact]
        public void SiteSearchQueries_FilterEachKindOnItsOwnColumnsStateAndPage()
        {
            var project = new ProjectSearch<ProjectSearchResults>(Request("o'neil", SearchEntity.Project));
            project.BuildQuery();
            // The text is upper-cased and its quote doubled: o'neil becomes O''NEIL.
            Assert.Contains("Upper(ContractName) LIKE '%O''NEIL%'", project.SqlQuery);
            Assert.Contains("acmp.companyId ='C1'", project.SqlQuery);
            // With the request built here, the project query filters on company C1 directly and
            // has no AMS_ServiceCompanyJoin.
            Assert.DoesNotContain("AMS_ServiceCompanyJoin", project.SqlQuery);
            Assert.Contains("ROW_NUMBER() OVER(ORDER BY ContractName)", project.SqlQuery);
            Assert.Contains("IsTestContract=0", project.SqlQuery);
            // The licence check refuses DAR, so results link to the WFM projects page.
            Assert.Equal("Projects", project.Results.EditLinkController);
            Assert.Equal("ContractId", project.Results.EditParamField);

            // Numeric text also matches the sequence number: "42" adds CompanyAppSeqNo=42, while
            // "pkg" only matches the name and closes the group.
            foreach (var (text, expected) in new[] { ("42", "Upper(ApplicationLName) like '%42%' or CompanyAppSeqNo=42"), ("pkg", "Upper(ApplicationLName) like '%PKG%')") })
            {
                var workflow = new WorkFlowSearchObjets<WorkFlowSearchResults>(Request(text, SearchEntity.Workflow));
                workflow.BuildQuery();
                Assert.Contains("(" + expected, workflow.SqlQuery);
                Assert.Contains("ORDER BY app.ApplicationLName", workflow.SqlQuery);
                Assert.DoesNotContain("statusSummary", workflow.SqlQuery);
            }

            // Open and completed issues differ only in whether closedate is null.
            foreach (var (type, expected) in new[] { (SearchEntity.Issues_Open, "(AMS_Issues.closedate is null)"), (SearchEntity.Issues_Completed, "(AMS_Issues.closedate is not null)") })
            {
                var issues = new IssuesSearchObjects<IssuesSearchResults>(Request("disk", type));
                issues.BuildQuery();
                // Issue text is matched as given, not upper-cased as in the project search.
                Assert.Contains("IssueAbstract LIKE '%disk%'", issues.SqlQuery);
                Assert.Contains(expected, issues.SqlQuery);
                Assert.Contains("ORDER BY IssueText", issues.SqlQuery);
            }

            var mails = new EmailTemplatesSearchObject<EmailTemplatesSearchResults>(Request("welcome", SearchEntity.Email_Templates, page: 3, rows: 20));
            mails.BuildQuery();
            Assert.Contains("EmailTemplateName LIKE '%welcome%'", mails.SqlQuery);
            Assert.Contains("ORDER BY EmailTemplateName", mails.SqlQuery);
            // Page 3 of 20 rows selects rows 41 to 60; the bounds stay as unevaluated expressions
            // in the SQL.
            Assert.EndsWith("WHERE NUMBER BETWEEN ((3 - 1) * 20 + 1) AND (3 * 20) ", mails.SqlQuery);

            var families = new WFFamilySearchObjects<WFFamilySearchResults>(Request("fam", SearchEntity.Workflow_Families));
            families.BuildQuery();
            Assert.Contains("Upper(ContainerName) LIKE '%FAM%'", families.SqlQuery);
            Assert.Contains("ORDER BY ContainerName", families.SqlQuery);

            // The search kind picks the column: item DataText for metadata, IssueText for issue
            // text.
            foreach (var (type, expected) in new[] { (SearchEntity.Workflow_Metadata, "(AI.DataText LIKE '%blue%' )"), (SearchEntity.Workflow_Issue_Text, "(I.IssueText LIKE '%blue%' )") })
            {
                var metadata = new WFMetadataAndIssueSearchObject<WFMetadataAndIssueSearchResults>(Request("blue", type));
                metadata.BuildQuery();
                Assert.Contains(expected, metadata.SqlQuery);
                Assert.Contains("amc.companyId ='C1'", metadata.SqlQuery);
            }
        }
    }
}
