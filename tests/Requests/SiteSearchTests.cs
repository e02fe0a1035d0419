/*
 * Searches IBLogic's SearchService for a request whose name holds a random token. SearchIn lists
 * search type numbers separated by commas, and the results come back with one search object for
 * each type, in the order given. The test runs the searches for the servicer company and for the
 * customer company, and both find the request; results link through EditParam to the request's ID.
 */
using System;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Requests
{
    /// <summary>The site search of IBLogic's SearchService over the database.</summary>
    [Collection("Database")]
    public class SiteSearchTests
    {
        public SiteSearchTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void R11_SiteSearch_FindsRequestsAndProjectsOfTheServicedCompanies()
        {
            // The random token keeps earlier requests out of the hits, so Single holds.
            string token = "Srch" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string app = NewApplication(token + " Acrobat");
            var search = Service(l => l.SearchService);

            // The lowercased text still finds the name, so matching ignores case.
            SearchResults found = search.GetSearchResults(new SearchParams { SearchText = token.ToLower(), SearchIn = "1,4,5", CompanyId = SystemCompanyID, IsServicerCompany = true });
            Assert.Equal(new[] { 1, 4, 5 }, found.SearchObjects.Select(s => (int)s.SearchType));
            var hit = (WorkFlowSearchResults)found.SearchObjects[0].SearchResults.Single();
            Assert.Equal(app, hit.EditParam);
            Assert.Equal("Contoso", hit.CompanyName);   // the project's company, though the servicer's administrator made it
            Assert.Empty(found.SearchObjects[1].SearchResults);                   // not completed
            Assert.Single(found.SearchObjects[2].SearchResults);                  // in progress
            // the metadata search lists the request once, though two of its items hold the text
            Exec("UPDATE ams_applicationitem SET DataText = '" + token + " MSI' WHERE ApplicationID = '" + app + "' AND ItemID IN ('" + NameItem + "', '00000002-0000-0000-0000-000000000012')");
            var metadata = search.GetSearchResults(new SearchParams { SearchText = token, SearchIn = "11", CompanyId = SystemCompanyID, IsServicerCompany = true }).SearchObjects.Single();
            Assert.Equal(app, ((WFMetadataAndIssueSearchResults)metadata.SearchResults.Single()).EditParam);

            // Type 2 searches projects, matched here by company name text.
            var projects = search.GetSearchResults(new SearchParams { SearchText = "contoso", SearchIn = "2", CompanyId = SystemCompanyID, IsServicerCompany = true }).SearchObjects.Single();
            Assert.Equal("Contoso Packaging", projects.SearchResults.Cast<ProjectSearchResults>().Single().LinkText);
            // the customer finds its own company's request
            Assert.Equal(app, ((WorkFlowSearchResults)search.GetSearchResults(new SearchParams { SearchText = token, SearchIn = "1", CompanyId = Customer, IsServicerCompany = false }).SearchObjects.Single().SearchResults.Single()).EditParam);
        }
    }
}
