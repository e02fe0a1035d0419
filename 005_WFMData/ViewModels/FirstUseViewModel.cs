/*
 * Supplies view models for package search and browsing. They cover rows of a package search grid,
 * categories of search criteria, tree nodes that link to an item by ID and parent, and a summary
 * whose IsPackage flag marks a single package rather than a group. Each SubCategory pairs a table
 * and column with a criteria type, an operator and the value the user typed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Data.ViewModels
{
    public class SearchPackagesList
    {

        [InternalField(false)]
        public string PkgRowID { get; set; }

        /// <summary>
        /// The product name cell uses a RedirectToAspx link whose path contains a {0} placeholder.
        /// PkgRowID is named as the field that goes with that placeholder.
        /// </summary>
        [GridLinkColumn("RedirectToAspx", "/ReportCenter/PackageReport.aspx?PkgRowID={0}","PkgRowID")]
        public string PackageApplicationName { get; set; }

        public string DisplayedProductName { get; set; }

        public string ProductVersion { get; set; }

        public string Manufacturer { get; set; }

        public DateTime ImportDate { get; set; }

        public string PackageTypeDescription { get; set; }

        [InternalField(false)]
        public string Flags { get; set; }
    }

    public class CategoryList
    {
        public string Name { get; set; }
        public IList<SubCategory> subCategory { get; set; }
    }

    public class SubCategory
    {
        public string Title { get; set; }
        public string Table { get; set; }
        public string Column { get; set; }
        public CriteriaType CriteriaType { get; set; }
        public string UserEnteredValue { get; set; }
        public Comparison sqlOperator { get; set; }        
    }


    public class PackageNode
    {
        [Key]
        public string ItemId { get; set; }
        /// <summary>
        /// ItemParent is marked as the tree parent field. The ItemName link to GetItem on ASReports
        /// passes both ItemId and ItemParent.
        /// </summary>
        [TreeListParentField]
        public string ItemParent { get; set; }
        [Link("GetItem", "ASReports", "ItemId", "ItemParent",true,false)]
        public string ItemName { get; set; }
    }


    public class PkgGroupSummary
    {
        public int RowID { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int NumPackages { get; set; }
        public int NumSubGroups { get; set; }
        /// <summary>
        /// Conflict counts come in two forms, NumPackagesWithConflicts as an int and NumConflicts
        /// as a string, and each is filled separately.
        /// </summary>
        public int NumPackagesWithConflicts { get; set; }
        public int MSIPackages { get; set; }
        public int OSSPackages { get; set; }
        public AdminStudio.Data.RelationalObjects.Group.GroupType Properties { get; set; }
        public string ImagePath { get; set; }
        public string Version { get; set; }
        public string Manufacturer { get; set; }
        public string ImportDate { get; set; }

        public string SRPackages { get; set; }

        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string ProjectId { get; set; }
        public bool IsReportVisible { get; set; }
        public string NumConflicts { get; set; }
        public bool IsPackage { get; set; }
    }

}
