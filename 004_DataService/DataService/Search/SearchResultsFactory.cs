/*
 * Runs a search request by picking a search object and result row type from the request's
 * SearchType, building its SQL and loading the rows through RelationFactory. ExecuteQueryResults
 * makes the choice and GetResults runs the query, both on the dbProvider created in the
 * constructor.
 */
using AdminStudio.Data;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using AdminStudio.Data.RelationalObjects;
using System.Linq;
using AdminStudio.Trace;

namespace DataService.Search
{
    /// <summary>
    /// Factory class to get different types of results
    /// </summary>
    public class SearchResultsFactory
    {
        #region fields
        /// <summary>
        /// Created per factory instance, and SearchClient builds a new factory for each request.
        /// </summary>
        protected DBProvider dbProvider;
        #endregion

        #region ctor
        /// <summary>
        /// Default constructor for the search results factory
        /// </summary>
        public SearchResultsFactory()
        {
            dbProvider = DbProviderFactory.Create(WebTrace.Instance);
        }
        #endregion
        /// <summary>
        /// Called to execute the search query an return the results to the controller
        /// </summary>
        /// <param name="request">the search request object containing the clients parameters</param>
        /// <returns>the search results information</returns>
        public SearchBase ExecuteQueryResults(SearchRequest request)
        {
            SearchObjects searchResults = null;
            SearchEntity entitySearch = request.SearchType;
            switch (entitySearch)
            {
                case SearchEntity.Project:
                    // DAR result types are used only when DAR is activated and WFM is not; any
                    // other activation state takes the standard types. The workflow template,
                    // general and user library searches below follow the same rule.
                    if (AdminStudio.Global.Activation.Instance.IsDARActivated && !AdminStudio.Global.Activation.Instance.IsWFMActivated)
                    {
                        searchResults = new ProjectSearch<DARProjectSearchResults>(request);
                        searchResults = GetResults<DARProjectSearchResults>(searchResults);
                    }
                    else
                    {
                        searchResults = new ProjectSearch<ProjectSearchResults>(request);
                        searchResults = GetResults<ProjectSearchResults>(searchResults);
                    }
                    break;

                case SearchEntity.WorkflowTemplate:
                case SearchEntity.General:
                case SearchEntity.UserLibrary:
                    if (AdminStudio.Global.Activation.Instance.IsDARActivated && !AdminStudio.Global.Activation.Instance.IsWFMActivated)
                    {
                        searchResults = new WorkFlowSearchObjets<DARWorkFlowSearchResults>(request);
                        searchResults = GetResults<DARWorkFlowSearchResults>(searchResults);
                    }
                    else
                    {
                        searchResults = new WorkFlowSearchObjets<WorkFlowSearchResults>(request);
                        searchResults = GetResults<WorkFlowSearchResults>(searchResults);
                    }
                    break;

                // Tasks, step template and store package searches all share the issues search
                // object and result type.
                case SearchEntity.Tasks:
                case SearchEntity.StepTemplate:
                case SearchEntity.WFStorePackage:
                    searchResults = new IssuesSearchObjects<IssuesSearchResults>(request);
                    searchResults = GetResults<IssuesSearchResults>(searchResults);
                    break;

                case SearchEntity.EmailTemplate:
                    searchResults = new EmailTemplatesSearchObject<EmailTemplatesSearchResults>(request);
                    searchResults = GetResults<EmailTemplatesSearchResults>(searchResults);
                    break;
                case SearchEntity.Families:
                    searchResults = new WFFamilySearchObjects<WFFamilySearchResults>(request);
                    searchResults = GetResults<WFFamilySearchResults>(searchResults);
                    break;
                case SearchEntity.ScriptLibrary:
                case SearchEntity.Metadata:
                    searchResults = new WFMetadataAndIssueSearchObject<WFMetadataAndIssueSearchResults>(request);
                    searchResults = GetResults<WFMetadataAndIssueSearchResults>(searchResults);
                    break;
            }

            // A SearchType not listed above leaves searchResults null, so this line throws
            // NullReferenceException. The result set is named after the enum value, for example
            // "Tasks".
            searchResults.Results.Name = request.SearchType.ToString();
            return searchResults.Results;
        }

        #region private helpers   
        /// <summary>
        /// BuildQuery must run first because it produces the SqlQuery read next. ToList makes the
        /// database query run here, once. The rows are then exposed on Results as a sequence of
        /// object, so callers need not know Ti.
        /// </summary>
        private SearchObjects GetResults<Ti>(SearchObjects searchObjectFor)
            where Ti : new()
        {
            searchObjectFor.BuildQuery();
            searchObjectFor.SearchResutls = RelationFactory.GetResults<Ti>(dbProvider,
                                                         typeof(Ti),
                                                         searchObjectFor.SqlQuery).ToList();
            searchObjectFor.Results.SearchResults = searchObjectFor.SearchResutls.Cast<object>();

            return searchObjectFor;
        }
        #endregion
    }
}
