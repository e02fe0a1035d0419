/*
 * Serves package search and report data to a web front end. SearhPackages and SearhPackagesApi
 * read search.config into category and criteria lists, and the client sends criteria back as
 * SearchUnit objects. GetPackages turns those units into search criteria that SearchEngine runs
 * with OR logic, and the matching packages are mapped to grid rows or tree nodes. When no usable
 * criteria arrive, the listing methods run fixed SQL held in private string fields through the
 * base class's GetGridResults. Summary methods build a PkgGroupSummary either from one package
 * record or from COUNT queries over the group/package link tables.
 */
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Search;
using AdminStudio.Search.Criteria;
using AMSBusinessLayer;
using AMSWebApplication;
using WFM.Data.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WFM.DataService
{
    public class ASReportsService : LogicServiceBase<IASReportsService>, IASReportsService
    {
        /// <summary>
        /// Runs sqlASReportsList through GetGridResults, returning each package linked to a group
        /// whose Properties equals 16, with its type description from ASCMSupportedPackageTypes.
        /// </summary>
        public IEnumerable<SearchPackagesList> List()
        {
            IList<SearchPackagesList> PackagesList = new List<SearchPackagesList>();
            return GetGridResults<SearchPackagesList>(sqlASReportsList);
        }

        /// <summary>
        /// Projects each configured category and its search types into view-model objects, in
        /// configuration order. It needs a live request, because the path is resolved through
        /// HttpContext.Current.
        /// </summary>
        public IEnumerable<CategoryList> SearhPackages()
        {
            string sSearchConfigurationFilePath = HttpContext.Current.Server.MapPath("~/App_Data/search.config");
            
            ArrayList categories = SearchEngine.LoadSearchConfiguration(sSearchConfigurationFilePath);
            IList<CategoryList> lstCategoyList = new List<CategoryList>();
            for (int i = 0; i < categories.Count; i++)
            {
                // The ArrayList is untyped, so an element that is not a Category throws
                // InvalidCastException here.
                Category category = (Category)categories[i];
                CategoryList categoryObject = new CategoryList();
                categoryObject.Name = category.Name;
                IList<SubCategory> lstSubCategory = new List<SubCategory>();
                foreach (ISearchCriteria sc in category.SearchTypes)
                {
                    SubCategory subCategoryObject = new SubCategory();
                    subCategoryObject.Title = sc.Title;
                    subCategoryObject.Column = sc.Column;
                    subCategoryObject.Table = sc.Table;
                    // Type and Operator are converted to the view-model enums by numeric value, so
                    // each enum pair must keep the same underlying numbers.
                    subCategoryObject.CriteriaType = (WFM.Data.ViewModels.CriteriaType)sc.Type;
                    subCategoryObject.sqlOperator =  (WFM.Data.ViewModels.Comparison)sc.Operator;
                    lstSubCategory.Add(subCategoryObject);
                    
                }
               
                categoryObject.subCategory = lstSubCategory;
                lstCategoyList.Add(categoryObject);
            }
            return lstCategoyList;
        }

        /// <summary>
        /// Wraps each configured SearchCriteria in a SearchUnit so the client can fill in values
        /// and post them back to GetPackagesList or GetApplicationPackages.
        /// </summary>
        public ArrayList SearhPackagesApi()
        {
            string sSearchConfigurationFilePath = HttpContext.Current.Server.MapPath("~/App_Data/search.config");

            ArrayList categories = SearchEngine.LoadSearchConfiguration(sSearchConfigurationFilePath);
            
            for (int i = 0; i < categories.Count; i++)
            {
                Category category = (Category)categories[i];
                
                // The foreach casts each SearchTypes element to SearchCriteria; an element of
                // another type throws InvalidCastException.
                foreach (SearchCriteria sc in category.SearchTypes)
                {
                    SearchUnit searchOb = new SearchUnit();
                    searchOb.iSC = sc;
                   
                    // searchUnits is an instance field, so the returned list holds every unit
                    // added on this service object so far, not only the units from this call.
                    searchUnits.Add(searchOb);

                }
                                
            }
            return searchUnits;
        }

        /// <summary>
        /// Only the first non-null input is applied: tb, then dropDown, then chkBoxList. A unit
        /// whose Value ends up empty or equal to "Select Date" is left out of the result.
        /// </summary>
        private ArrayList GetPackages(List<SearchUnit> SearchUnits)
        {

            ArrayList sc = new ArrayList();

            string cbdata = "";
            foreach (SearchUnit searchUnit in SearchUnits)
            {
                if (searchUnit.tb != null)
                {
                    searchUnit.iSC.Value = searchUnit.tb;

                    // ddl only picks the comparison for tb: null gives Equal, "<" gives LessThan,
                    // and any other string gives GreaterThan.
                    if (searchUnit.ddl == null)
                    {
                        searchUnit.iSC.Operator = AdminStudio.Search.Criteria.Comparison.Equal;
                    }
                    else
                    {
                        searchUnit.iSC.Operator = searchUnit.ddl == "<" ? AdminStudio.Search.Criteria.Comparison.LessThan : AdminStudio.Search.Criteria.Comparison.GreaterThan;
                    }

                }
                else if (searchUnit.dropDown != null)
                {
                    searchUnit.iSC.Value = searchUnit.dropDown;
                    searchUnit.iSC.Operator = AdminStudio.Search.Criteria.Comparison.Contains;
                }
                else if (searchUnit.chkBoxList != null)
                {
                    // Value is reset first, so an empty chkBoxList leaves "" and the unit is
                    // dropped by the check below.
                    searchUnit.iSC.Value = "";
                    cbdata = searchUnit.chkBoxList;
                    if (cbdata != "")
                    {
                        // Removes the first character, e.g. ",3,7" becomes "3,7", which then
                        // serves as the list for the In comparison.
                        cbdata = cbdata.Remove(0, 1);
                        searchUnit.iSC.Value = cbdata;
                    }
                    searchUnit.iSC.Operator = AdminStudio.Search.Criteria.Comparison.In;
                }
                // A unit with all inputs null is still added if its criterion already holds a
                // non-empty Value that is not "Select Date".
                if (searchUnit.iSC.Value != "" && searchUnit.iSC.Value != "Select Date")
                {
                    sc.Add(searchUnit.iSC);
                }
            }
            return sc;
        }

        /// <summary>
        /// Null input, or input that yields no criteria, falls back to the fixed list query.
        /// Otherwise the search runs with SearchType.Or, so a package that matches any single
        /// criterion is returned. An empty list comes back when the search returns null or no rows.
        /// </summary>
        public IEnumerable<SearchPackagesList> GetPackagesList(List<SearchUnit> SearchUnits)
        {

            ArrayList sc = new ArrayList();
            ArrayList Pkgs = null;
            if (SearchUnits != null)
            {
                sc = GetPackages(SearchUnits);
            }
            
            IList<SearchPackagesList> PackagesList = new List<SearchPackagesList>();
            if (sc == null || sc.Count < 1)
            {
               PackagesList = GetGridResults<SearchPackagesList>(sqlASReportsList);
                return PackagesList;
            }
            else
            {
                // dbProvider comes from the base class; each call creates a new SearchEngine on
                // it.
                Pkgs = new SearchEngine(dbProvider).Execute(sc, SearchType.Or);
                if (Pkgs != null)
                {
                    if (Pkgs.Count < 1)
                    {
                        return PackagesList;
                    }
                    // Each result is cast to Package; a result of another type throws
                    // InvalidCastException.
                    foreach (AdminStudio.Data.RelationalObjects.Package pkg in Pkgs)
                    {
                        SearchPackagesList apkg = new SearchPackagesList();
                        // RowID and Flags are stored as strings because the view model holds text.
                        apkg.PkgRowID = pkg.RowID.ToString();
                        apkg.PackageApplicationName = pkg.PackageApplicationName;
                        apkg.DisplayedProductName = pkg.ProductName;
                        apkg.PackageTypeDescription = pkg.PackageTypeDescription;
                        apkg.ProductVersion = pkg.ProductVersion;
                        apkg.Manufacturer = pkg.Manufacturer;
                        apkg.ImportDate = pkg.ImportDate;
                        apkg.Flags = pkg.Flags.ToString();
                        PackagesList.Add(apkg);
                    }
                }

            }
                                    
            return PackagesList;

        }

        /// <summary>
        /// Gives the same fallback and OR search as GetPackagesList, but returns tree nodes. The
        /// fallback query yields the full group/package tree, while a search yields one node per
        /// matched package.
        /// </summary>
        public IEnumerable<PackageNode> GetApplicationPackages(List<SearchUnit> SearchUnits)
        {
            ArrayList sc = new ArrayList();
            ArrayList Pkgs = new ArrayList();
                        

            IList<PackageNode> PackageGridList = new List<PackageNode>();
            if (SearchUnits == null)
            {
                PackageGridList = GetGridResults<PackageNode>(sqlGetAppPackaages);
            }
            else
            {
                sc = GetPackages(SearchUnits);
                if (sc == null || sc.Count < 1)
                {
                    PackageGridList = GetGridResults<PackageNode>(sqlGetAppPackaages);
                    return PackageGridList;
                }
            
            Pkgs = new SearchEngine(dbProvider).Execute(sc, SearchType.Or);
            if (Pkgs != null)
            {
                if (Pkgs.Count < 1)
                {
                    return PackageGridList;
                }
                foreach (AdminStudio.Data.RelationalObjects.Package pkg in Pkgs)
                {
                    PackageNode PackageNode = new PackageNode();
                    PackageNode.ItemId = pkg.RowID.ToString();
                    PackageNode.ItemName = pkg.ProductName;
                    // With RowID 42, ItemId is "42" and ItemParent is "42p"; the "p" suffix
                    // follows the format sqlGetAppPackaages uses for group ids.
                    PackageNode.ItemParent =pkg.RowID.ToString() + 'p';
                    PackageGridList.Add(PackageNode);

                }
            }
           }
            return PackageGridList;
        }

        /// <summary>
        /// Loads the application by AppId and sets its Package, or clears it when pkgId is empty or
        /// "0". It always returns true; conversion or load errors propagate as exceptions.
        /// </summary>
        public bool UpdateSelectedPackage(string pkgId,string AppId)
        {

            AMSBusinessLayer.Application appAS = new AMSBusinessLayer.Application(dbProvider,AppId);
            if (!string.IsNullOrEmpty(pkgId) && pkgId != "0")
            {
                // Convert.ToInt64 throws FormatException when pkgId is not numeric.
                AdminStudio.Data.RelationalObjects.Package pkg = AdminStudio.Data.RelationalObjects.Package.get_Instance(dbProvider, Convert.ToInt64(pkgId));
                appAS.Package = pkg;
            }
            else
            {
                appAS.Package = null;
            }
            return true;

        }

        /// <summary>
        /// If isPackage is set, pkgId is a package RowID. Otherwise it is a group RowID whose
        /// counts are filled in. When the group is not found, an empty summary is returned.
        /// </summary>
        public PkgGroupSummary GetPkgGroupSummary(string pkgId, string parentId, bool isPackage)
        {
            PkgGroupSummary PkgGroupSummaryreturn = new PkgGroupSummary();
            if (isPackage)
            {
                PkgGroupSummaryreturn = GetPackagesByRowId(pkgId);

            }
            else
            {
                 // Convert.ToInt32 throws on a non-numeric id before any lookup happens.
                 Group grp = Group.get_Instance(dbProvider, Convert.ToInt32(pkgId));   

                if (grp != null)
                {
                    // Only zero versus non-zero matters to the count helpers: zero counts across
                    // all groups, and non-zero restricts the count to groups under pkgId.
                    int parentPkgID = (string.IsNullOrEmpty(parentId) || parentId == "0") ? 0 : Convert.ToInt32(pkgId);

                    string grpName = grp.GroupName;
                   
                    // The four counts each run their own scalar query, so this branch makes four
                    // database round trips.
                    PkgGroupSummaryreturn.NumPackages = GetTotalNumberOfPackages(Convert.ToInt32(pkgId), parentPkgID);
                    PkgGroupSummaryreturn.MSIPackages = NumPackagesOfType((int)grp.RowID, parentPkgID, Package.PackageType.MSI);
                    PkgGroupSummaryreturn.OSSPackages = NumPackagesOfType((int)grp.RowID, parentPkgID, Package.PackageType.OSPackage);
                    PkgGroupSummaryreturn.NumPackagesWithConflicts = GetGroupConflictCount(Convert.ToInt32(pkgId), parentPkgID);
                    if(PkgGroupSummaryreturn.Properties == Group.GroupType.GT_APPLICATION)
                    {
                        PkgGroupSummaryreturn.ImagePath = "~/Content/Images/ASReports/application16.gif";
                    }
                
                }
            }
            return PkgGroupSummaryreturn;
 
        }

        /// <summary>
        /// With parent 0, counts all packages whose PkgType is not 1, 2 or 5. Otherwise, counts
        /// link rows whose ParentGroupCode equals pkgId.
        /// </summary>
        public int GetTotalNumberOfPackages(int pkgId, int parentPKgId)
        {
            string query = string.Empty;
            if (parentPKgId == 0)
            {
                query = "select COUNT(*) from cstblPackage where PkgType not in(1,2,5)";
            }
            else
            {
                query = "select COUNT(*) from cstblGroupPackages where ParentGroupCode = {0}";
                query = string.Format(query, pkgId);
            }
            // This is an unboxing cast, so the scalar must be a boxed Int32, which is what
            // COUNT(*) returns in SQL Server.
            int NumPackages = (int)dbProvider.ExecuteScalar(System.Data.CommandType.Text, query);
            return NumPackages;
        }

        /// <summary>
        /// {0} takes an optional extra group filter and {1} takes the numeric PackageType, which is
        /// compared against p.Flags. The subquery skips groups 2, 4 and 5.
        /// </summary>
        public int NumPackagesOfType(int pkgId, int parentPKgId, AdminStudio.Data.RelationalObjects.Package.PackageType type)
        {
            string SPO_NumPackagesOfType = "SELECT COUNT(p.RowID) FROM cstblGroupPackages gp, cstblPackage p WHERE (gp.PkgRowID_ = p.RowID) AND (gp.ParentGroupCode in(SELECT g.RowID FROM CSTBLGROUPS G, CSTBLGROUPPACKAGES GP WHERE GP.MEMBERGROUPCODE = G.RowID and GP.MEMBERGROUPCODE = G.RowID and g.RowID not in(2, 4, 5) {0}))   AND (gp.PkgRowID_ <> 0) AND(p.Flags = {1})";
            string query = string.Empty;
            if (parentPKgId != 0)
            {
                 // For example, pkgId 12 gives "and gp.ParentGroupCode =12", which is inserted
                 // into the subquery's WHERE clause.
                 query = "and gp.ParentGroupCode =" + pkgId;
                SPO_NumPackagesOfType = string.Format(SPO_NumPackagesOfType, query, (int)type);
 
            }
            else
            {
                 // With no parent, {0} is emptied, so packages of the type are counted under every
                 // group the subquery returns.
                 SPO_NumPackagesOfType = string.Format(SPO_NumPackagesOfType, string.Empty, (int)type);
            }
            int count = (int)dbProvider.ExecuteScalar(System.Data.CommandType.Text, SPO_NumPackagesOfType);


            return count;
        }

        /// <summary>
        /// Counts distinct packages that have at least one conflict result with State other than 0.
        /// It uses the same optional group filter as NumPackagesOfType.
        /// </summary>
        public int GetGroupConflictCount(int pkgId, int parentPKgId)
        {
            string SPO_GroupConflict = "SELECT COUNT(DISTINCT gp.PkgRowID_) FROM cstblGroupPackages gp, cstblConflictResults cr WHERE gp.ParentGroupCode In (SELECT g.RowID FROM CSTBLGROUPS G, CSTBLGROUPPACKAGES GP WHERE GP.MEMBERGROUPCODE = G.RowID and GP.MEMBERGROUPCODE = G.RowID and g.RowID not in(2, 4, 5) {0}) AND(gp.PkgRowID_ = cr.PkgRowID_) AND(cr.State <> 0)";
            string query = string.Empty;
            if (parentPKgId != 0)
            {
                query = "and gp.ParentGroupCode =" + pkgId;
                SPO_GroupConflict = string.Format(SPO_GroupConflict, query);

            }
            else
            {
                SPO_GroupConflict = string.Format(SPO_GroupConflict, string.Empty);
            }
            int count = (int)dbProvider.ExecuteScalar(System.Data.CommandType.Text, SPO_GroupConflict);


            return count;
        }

        /// <summary>
        /// Returns a default summary, with IsPackage false, when no package has that RowID.
        /// Convert.ToInt32 throws on non-numeric input.
        /// </summary>
        private PkgGroupSummary GetPackagesByRowId(string rowID)
        {
            AdminStudio.Data.RelationalObjects.Package pkg = Package.get_Instance(dbProvider, Convert.ToInt32(rowID));

            PkgGroupSummary returnClass = new PkgGroupSummary();
            if (pkg != null)
            {
                returnClass.IsPackage = true;
                returnClass.RowID = Convert.ToInt32(pkg.RowID);
                returnClass.GroupName = pkg.ProductName;
                returnClass.Version = pkg.ProductVersion;
                returnClass.Manufacturer = pkg.Manufacturer;
                returnClass.ImportDate = pkg.ImportDate.ToString();
                returnClass.SRPackages = pkg.SoftwareRepositoryFlag == Package.SoftwareRepositoryState.SoftwareRepository ? "Yes" : "No";
                // A stored count of -1 is shown as "Unknown".
                returnClass.NumConflicts = pkg.NumConflicts == -1 ? "Unknown" : pkg.NumConflicts.ToString();

                // Without an ApplicationID, the application name, id and project fields keep their
                // defaults.
                if (pkg.ApplicationID != null)
                {
                    AMSBusinessLayer.Application app = new AMSBusinessLayer.Application(dbProvider, pkg.ApplicationID);
                    returnClass.ApplicationName = app.ApplicationName;
                    returnClass.ApplicationId = pkg.ApplicationID;
                    returnClass.ProjectId = app.ProjectID;
                }

                // Picks the icon from the package type. OSPackage and any unlisted type hide the
                // report; the other listed types show it.
                switch (pkg.Flags)
                {
                    case Package.PackageType.OSPackage:
       
		                    returnClass.ImagePath = "~/Content/Images/ASReports/Oss.ico";
                            returnClass.IsReportVisible = false;
	                    break;
                    
                    case Package.PackageType.VirtualApp:

		                    returnClass.ImagePath = "~/Content/Images/ASReports/VirtPrd.ico";
                            returnClass.IsReportVisible = true;
	                    break;

                    case Package.PackageType.MSI:

		                    returnClass.ImagePath = "~/Content/Images/ASReports/msi16.gif";
                            returnClass.IsReportVisible = true;
	                    break;
                    
		            case Package.PackageType.AppV:

		                    returnClass.ImagePath = "~/Content/Images/ASReports/appv16.gif";
                            returnClass.IsReportVisible = true;
	                    break;          

		            case Package.PackageType.XenApp:

		                    returnClass.ImagePath = "~/Content/Images/ASReports/citrix16.gif";
                            returnClass.IsReportVisible = true;
	                    break;	        

		            case Package.PackageType.ThinApp:

		                    returnClass.ImagePath = "~/Content/Images/ASReports/thinapp16.gif";
                            returnClass.IsReportVisible = true;
	                    break;

		            default:
                            // Unlisted types reuse the MSI icon.
                            returnClass.ImagePath = "~/Content/Images/ASReports/msi16.gif"; ;
                            returnClass.IsReportVisible = false;
						    break;
                }
                return returnClass;
            }
            return returnClass;
        }

        #region SearchPackageSQLV2

        /// <summary>
        /// Fixed queries below are run as plain text through GetGridResults or dbProvider.
        /// </summary>
        private string sqlASReportsList = "select cp.RowID as PkgRowID, cp.DisplayedProductName, cp.ProductVersion, cp.Manufacturer, cp.ImportDate, cp.Flags, cg.GroupName as PackageApplicationName, spt.PackageTypeDescription from cstblpackage cp join cstblgrouppackages cgp on cp.RowID=cgp.PkgRowID_ join cstblGroups cg on cgp.ParentGroupCOde=cg.RowID join ASCMSupportedPackageTypes spt on spt.OID = cp.PkgType where cg.Properties=16";
        /// <summary>
        /// Group rows get ids of the form "&lt;RowID&gt;p" and parents of the form
        /// "&lt;ParentGroupCode&gt;p", while package rows keep their plain RowID. Groups 2, 4 and 5
        /// are excluded, and rows are sorted by ItemId.
        /// </summary>
        private string sqlGetAppPackaages = "SELECT (Ltrim(g.RowID)+'p') as ItemId,(Ltrim(gp.ParentGroupCode)+'p') as ItemParent, g.GroupName as ItemName FROM CSTBLGROUPS G, CSTBLGROUPPACKAGES GP WHERE GP.MEMBERGROUPCODE = G.RowID and GP.MEMBERGROUPCODE = G.RowID and g.RowID not in(2,4,5) Union select cast( RowID as nvarchar) as ItemId,(ltrim(pksgs.ParentGroupCode)+'p') as ItemParent,DisplayedProductName  as ItemName from cstblPackage cstbl inner join (select PkgRowID_ ,ParentGroupCode from cstblGroupPackages where ParentGroupCode in (SELECT gp.ParentGroupCode FROM CSTBLGROUPS G, CSTBLGROUPPACKAGES GP) ) as pksgs on pksgs.PkgRowID_ = cstbl.RowID and pksgs.ParentGroupCode not in(2,4,5) order by 1";
        /// <summary>
        /// {0} is a group RowID used in four places. NumSubGroups counts link rows with PkgRowID_
        /// 0, and NumPackages counts the rest.
        /// </summary>
        private string sqlPkgGroupSummary = "SELECT *,(SELECT COUNT(*) FROM cstblGroupPackages gp WHERE (ParentGroupCode = '{0}') AND (PkgRowID_ <> 0)) NumPackages, (select count(*) from cstblgrouppackages where ParentGroupCode = '{0}' and Pkgrowid_ = 0) NumSubGroups, (SELECT COUNT(DISTINCT gp.PkgRowID_) FROM cstblGroupPackages gp, cstblConflictResults cr WHERE (gp.ParentGroupCode = '{0}') AND(gp.PkgRowID_ = cr.PkgRowID_) AND (cr.State <> 0)) NumPackagesWithConflicts FROM [cstblGroups] g where g.rowid='{0}'";

        #endregion
        /// <summary>
        /// Filled by SearhPackagesApi and returned directly, so callers receive this same list
        /// instance.
        /// </summary>
        private ArrayList searchUnits = new ArrayList();
    
        /// <summary>
        /// Concrete SearchCriteria so SearchUnit can create one. The properties read and write
        /// fields inherited from SearchCriteria.
        /// </summary>
        public class SearchCriterionImpl : SearchCriteria
        {
            // declare the three search properties
            public string Title
            {
                get { return _title; }
                set { _title = value; }
            }

            public string Table
            {
                get { return _table; }
                set { _table = value; }
            }

            public string Column
            {
                get { return _column; }
                set { _column = value; }
            }
        }

        /// <summary>
        /// Holds one criterion and the raw inputs posted for it. GetPackages reads tb first, then
        /// dropDown, then chkBoxList, and ddl only alongside tb.
        /// </summary>
        public class SearchUnit
        {
            public SearchCriteria iSC;
            public string tb;
            public string ddl;
            public string dropDown;
            public string cb;
            public string chkBoxList;

            public SearchUnit()
            {
                // Each unit starts with its own criterion, so GetPackages can set Value and
                // Operator without a null check.
                iSC = new SearchCriterionImpl();
            }
        }
    }

}
