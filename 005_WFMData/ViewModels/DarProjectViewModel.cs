/*
 * Defines the view models of the application rationalization screens: the grid of applications in
 * a project, blacklists and the applications they hold, the project form, and the user, device,
 * application and corporate unit grids. Application rows build a composite text key from
 * SoftwareTitleID and EvidenceID. They show VersionWeight through a read-only VersionNo property.
 * Several models pair an internal enum or flag with a string or localized text for display.
 * Constructors initialize most list properties, so views can enumerate them before a controller
 * fills them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;
using System.Web.Mvc;
using WFM.CommonHelper;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Data.ViewModels
{
    /// <summary>
    /// Apps To Rationalization grid ViewModel.
    /// </summary>
    public class AppListToRationalize
    {
        /// <summary>
        /// Composite key that joins the two IDs with an underscore, so SoftwareTitleID 12 and
        /// EvidenceID 345 give "12_345". It is computed on each read and has no setter.
        /// </summary>
        [Key]
        public string ApptoRationalization { get { return this.SoftwareTitleID.ToString() + "_" + this.EvidenceID.ToString(); } }
        /// <summary>
        /// Four properties carry Key: the computed string, SoftwareTitleID, EvidenceID and
        /// ProjectID. Only the first two of these feed the computed string.
        /// </summary>
        [InternalField(false)]
        [Key]
        public int SoftwareTitleID { get; set; }
        [InternalField(false)]
        [Key]
        public int EvidenceID { get; set; }
        [InternalField(false)]
        [Key]
        public string ProjectID { get; set; }
        [InternalField(false)]
        public int ASGroupID { get; set; }

        public string Publisher { get; set; }
        
        [ValueTemplate("Templates/ShowProduct")]
        public string Product { get; set; }

        [InternalField(false)]
        public double VersionWeight { get; set; }
        [OptionalField]
        [GridColumnAttributes(false, true)]
        public string Version { get; set; }

        /// <summary>
        /// Read-only mirror of VersionWeight, so the ShowVersion template gets the numeric weight
        /// and not the Version text. To change this value, set VersionWeight.
        /// </summary>
        [ValueTemplate("Templates/ShowVersion", true, false)]
        public double VersionNo
        {
            get
            {
                return this.VersionWeight;
            }
        }

        public int VersionAge { get; set; }

        public string Name { get; set; }

        [ValueTemplate("Templates/ShowActions", true, false)]
        public string Action { get; set; }

        public string ApplicationCategory { get; set; }

        public string Classification { get; set; }

        [ValueTemplate("Templates/ShowDetRpt")]
        public int MachinesUsageInSampleGroup { get; set; }

        [ValueTemplate("Templates/ShowDetRpt")]
        public int MachinesUsageInAllData { get; set; }

        [ValueTemplate("Templates/ShowDetRpt")]
        public int UsersUsageInSampleGroup { get; set; }

        [ValueTemplate("Templates/ShowDetRpt")]
        public int UsersUsageInAllData { get; set; }

        [ValueTemplate("Templates/ShowUsage", false,true)]
        public string Usage { get; set; }

        /// <summary>
        /// Each readiness check appears as an internal enum and as a status string rendered by
        /// ShowARStatus, as in ARReportsModel. The two are set independently.
        /// </summary>
        [InternalField(false)]
        public WFMEnums.AppReadinessStatus VirtReady { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        public string VirtReadyStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus AppCompat { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        public string AppCompatStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus RemoteDesktop { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        public string RemoteDesktopStatus { get; set; }

        [ValueTemplate("Templates/ShowOwner")]
        public string Owner { get; set; }

        [ValueTemplate("Templates/ShowNotes",false)]
        public string Notes { get; set; }

        [InternalField(false)]
        public WFMEnums.ProjectType ProjectType { get; set; }

        [InternalField(false)]
        public WFMEnums.DarProjectStatus ProjectStatus { get; set; }

        [InternalField(false)]
        public string ApplicationID { get; set; }

        [OptionalField]
        public string SelectedAction { get; set; }

        /// <summary>
        /// The three dates are non-nullable, so a row with no date holds DateTime.MinValue, and the
        /// ShowDates template receives that value as it is.
        /// </summary>
        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ReleaseDate { get; set; }

        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ExtendedSupportUntil { get; set; }

        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime SupportedUntil { get; set; }
    }

      /// <summary>
    /// Get Blacklist For Edit
    /// </summary>
    public class BlackListForEdit
    {
        /// <summary>
        /// The dates below are plain strings, so the model does no date parsing or validation on
        /// them.
        /// </summary>
        public string BlackListId { get; set; }

        [Required]
        public string Name { get; set; }

        public string CreatedDate { get; set; }

        public string LastUpdated { get; set; }

        public string UpdatedBy { get; set; }

        public bool Active { get; set; }

        public WFMEnums.TemplateStatus Status { get; set; }
    }

     /// <summary>
    /// Get Blacklist For Edit
    /// </summary>
    public class BlackListEdit : BlackListForEdit
     {

        /// <summary>
        /// Starts with an empty application list, so the edit view can enumerate it for a new
        /// blacklist.
        /// </summary>
        public BlackListEdit()
        {
            this.BlackListApplications = new List<BlackListApplications>();
        }
        public WFMEnums.DARFnmsFilterType DARFnmsFilterType { get; set; }

        /// <summary>
        /// SelectedKeys and FnmsAppsSelectedKeys are single strings. The model does not split them,
        /// so any list of keys arrives packed into one value.
        /// </summary>
        public string SelectedKeys { get; set; }

        public string FnmsAppsSelectedKeys { get; set; }

        public IEnumerable<BlackListApplications> BlackListApplications { get; set; }


     }

     /// <summary>
     /// Gets the Applications Assigned In BlackList Managemnet
     /// </summary>
     public class BlackListApplications
     {

        /// <summary>
        /// Grid key built the same way as ApptoRationalization, for example "12_345". It has no
        /// setter and changes whenever either ID changes.
        /// </summary>
        [GridKeyColumn()]
        public string ApplicationId { get { return this.SoftwareTitleID.ToString() + "_" + this.EvidenceID.ToString(); } }
         
        [InternalField(false)]
        public int SoftwareTitleID { get; set; }
        [InternalField(false)]
        public int EvidenceID { get; set; }

        /// <summary>
        /// GroupName, MachineName and UserName each depend on their own IncludeIf key:
        /// isCorporateUnit, isMachineName or isUsers. GroupTypeLocalized uses the same
        /// isCorporateUnit key as GroupName.
        /// </summary>
        [IncludeIf("isCorporateUnit", true)]
        public string GroupName { get; set; }

        [IncludeIf("isMachineName", true)]
        public string MachineName { get; set; }

        [IncludeIf("isUsers", true)]
        public string UserName { get; set; }

        [ValueTemplate("Templates/ShowProduct")]
        public string Product { get; set; }

        [InternalField(false)]
        public double VersionWeight { get; set; }

        [OptionalField]
        [GridColumnAttributes(false, true)]
        public string Version { get; set; }

        /// <summary>
        /// The same read-only mirror of VersionWeight as in AppListToRationalize.
        /// </summary>
        [ValueTemplate("Templates/ShowVersion", true, false)]
        public double VersionNo
        {
            get
            {
                return this.VersionWeight;
            }
        }

        public int VersionAge { get; set; }

        public string Name { get; set; }

        [OptionalField]
        public string Publisher { get; set; }

        [OptionalField]
        public string Category { get; set; }

        [OptionalField]
        public string ClassificationLocalized { get; set; }

        [OptionalField]
        public string Edition { get; set; }

        [IncludeIf("isCorporateUnit", true)]
        [OptionalField]
        public string GroupTypeLocalized { get; set; }
         
     }

     public class BlackListStatus
     {
         /// <summary>
         /// Fills the status drop-down in a fixed order: Active with value "1", InActive with "0"
         /// and All with "2". The values are strings, so a posted choice arrives as text.
         /// </summary>
         public BlackListStatus()
         {
             this.Status = new List<SelectListItem>();
             this.Status.Add(new SelectListItem { Value = "1", Text = "Active" });
             this.Status.Add(new SelectListItem { Value = "0", Text = "InActive" });
             this.Status.Add(new SelectListItem { Value = "2", Text = "All" });
         }        
         public IList<SelectListItem> Status { get; set; }    
         
     }

     /// <summary>
    /// Get BlackLists For Management
    /// </summary>
    public class BlackLists
    {
        [InternalField(false)]
        [Key]
        public string BlackListId { get; set; }

        /// <summary>
        /// Name links to EditBlackList on AppRationalize and passes the BlackListId field.
        /// </summary>
        [GridLinkColumn("EditBlackList", "AppRationalize", "BlackListId")]
        [Required]
        public string Name { get; set; }

        [InternalField(false)]
        public string CreatedDate { get; set; }

        [InternalField(false)]
        public string LastUpdated { get; set; }

        public string UpdatedBy { get; set; }

        [InternalField(false)]
        public bool Active { get; set; }

        /// <summary>
        /// Localized label for Active, worked out on each read. False becomes 0 and true becomes 1,
        /// and the number is used only if TemplateStatus defines it. The name of that enum member
        /// is then looked up in WFMEnumResource. For true, a defined member 1 gives its name and
        /// then its resource text. A number that TemplateStatus does not define leaves the empty
        /// string.
        /// </summary>
        public string StatusText
        {
            get
            {
                string strStatus = string.Empty;

                int intActive = Convert.ToInt32(this.Active);

                if (Enum.IsDefined(typeof(WFMEnums.TemplateStatus), Convert.ToInt32(intActive)))
                {
                    string strName = Enum.GetName(typeof(WFMEnums.TemplateStatus), intActive);
                    // ResourceManager.GetString returns null when the resource has no entry for
                    // the name, so the label can be null instead of empty.
                    strStatus =
                        WFM.Data.Resources.WFMEnums.WFMEnumResource.ResourceManager.GetString(strName);
                }

                return strStatus; 
            }
        }     
    }

    /// <summary>
    /// Get Rationalize ingormation
    /// </summary>
    public class DarProject
    {
        /// <summary>
        /// Starts the three select lists empty. ProjectFilters is not set here and stays null until
        /// something assigns it.
        /// </summary>
        public DarProject()
        {
            this.TargetPlatForm = new List<SelectListItem>();
            this.PackagingFormat = new List<SelectListItem>();
            this.BlackList = new List<SelectListItem>();
        }

        [Key]
        public string ProjectId { get; set; }

        /// <summary>
        /// Besides Required, Remote makes the client call DoesProjectNameExits on AppRationalize.
        /// Through AdditionalFields, it sends ProjectId along with the name.
        /// </summary>
        [Required(AllowEmptyStrings = false , ErrorMessage= "Enter a unique project name.")]
        [Remote("DoesProjectNameExits", "AppRationalize", AdditionalFields = "ProjectId")]
        public string ProjectName { get; set; }

        public WFMEnums.DARFnmsFilterType FilterType { get; set; }

        /// <summary>
        /// Each chosen value is a string kept apart from the option list it comes from.
        /// TargetPlatFormId pairs with TargetPlatForm, PackagingFormatIds with PackagingFormat, and
        /// BlackListId with BlackList.
        /// </summary>
        public string TargetPlatFormId { get; set; }

        public IEnumerable<SelectListItem> TargetPlatForm { get; set; }

        public string PackagingFormatIds { get; set; }

        public IEnumerable<SelectListItem> PackagingFormat { get; set; }

        public string BlackListId { get; set; }

        public IEnumerable<SelectListItem> BlackList { get; set; }

        public string SelectedFilterKeys { get; set; }

        public IEnumerable<DarFilters> ProjectFilters { get; set; }

        public WFMEnums.ModelAction ModelAction { get; set; }

        public WFMEnums.ProjectType RationalizationType { get; set; }

        public WFMEnums.DarProjectStatus Status { get; set; }
    }

    /// <summary>
    /// Get User Details and Groups
    /// </summary>
    public class DarUserInitRighs
    {
        /// <summary>
        /// Carries SoftwareTitleId and EvidenceID as strings, unlike the int IDs in the grid rows.
        /// It also holds Mode, AppName and the user and device lists.
        /// </summary>
        public string SoftwareTitleId { get; set; }
        public string EvidenceID { get; set; }
        public string Mode { get; set; }
        public string AppName { get; set; }
        public IEnumerable<DarUsers> UserRights { get; set; }
        public IEnumerable<DarDevices> UserDevices { get; set; }
    }

   /// <summary>
   /// Gets the Corpotate Unit Users
   /// </summary>
    public class DarUsers
    {
        /// <summary>
        /// UserID is the row key. Email, Location, EmployeeID and JobTitle are marked
        /// OptionalField; the name and domain fields are not.
        /// </summary>
        [Key]
        public int UserID { get; set; }
        public string FullName { get; set; }
        public string AccountName { get; set; }
        public string DomainName { get; set; }

        [OptionalField]
        public string Email { get; set; }

        [OptionalField]
        public string Location { get; set; }

        [OptionalField]
        public string EmployeeID { get; set; }

        [OptionalField]
        public string JobTitle { get; set; }

    }

    /// <summary>
    /// Users/Machine View Model
    /// </summary>
    public class DarApplications
    {
        /// <summary>
        /// The same underscore-joined key as AppListToRationalize. Here all three properties carry
        /// Key.
        /// </summary>
        [Key]
        public string ApptoRationalization { get { return this.SoftwareTitleID.ToString() + "_" + this.EvidenceID.ToString(); } }

        [Key]
        [InternalField(false)]
        public int SoftwareTitleID { get; set; }

        [Key]
        [InternalField(false)]
        public int EvidenceID { get; set; }

        public string Publisher { get; set; }

        [ValueTemplate("Templates/ShowProduct")]
        public string Product { get; set; }

        [InternalField(false)]
        public double VersionWeight { get; set; }

        [OptionalField]
        [GridColumnAttributes(false, true)]
        public string Version { get; set; }

        [ValueTemplate("Templates/ShowVersion", true, false)]
        public double VersionNo
        {
            get
            {
                return this.VersionWeight;
            }
        }

        public int VersionAge { get; set; }

        public string Name { get; set; }

        public string ApplicationCategory { get; set; }

        public string Edition { get; set; }

        [InternalField(false)]
        public string Source { get; set; }

        public string ClassificationLocalized { get; set; }

        [InternalField(false)]
        public string Status { get; set; }

        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// Non-nullable like the other dates, so an unset support date holds DateTime.MinValue.
        /// </summary>
        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime Supporteduntil { get; set; }

        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ExtendedSupportUntil { get; set; }

       [OptionalField]
       [ValueTemplate("Templates/ShowInfomation")]
        public string Information { get; set; }

    }

    /// <summary>
    /// Machine View Model
    /// </summary>
    public class DarDevices
    {
       
       /// <summary>
       /// DeviceID is the key. LastInventoryDate and RAM_GB are stored as text and are not parsed
       /// into a date or a number.
       /// </summary>
       [Key]
        public int DeviceID { get; set; }

        public string DeviceName { get; set; }

        [OptionalField]
        public string DeviceType { get; set; }
        
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        [OptionalField]
        public string Status { get; set; }

        public string SerialNumber { get; set; }

        public string LastInventoryDate { get; set; }

        [OptionalField]
        public string AssignedUser { get; set; }

        public string CalculatedUser { get; set; }

        public string OperatingSystem { get; set; }

        public string RAM_GB { get; set; }

        public string ServicePack { get; set; }

        [OptionalField]
        public string VMName { get; set; }

        [OptionalField]
        public string VMType { get; set; }

    }

     /// <summary>
     /// Corporate Units viewModel
     /// </summary>
    public class DarCorporateUnit
    {
        /// <summary>
        /// GroupID is a string key. GroupType is marked OptionalField, while GroupTypeLocalized and
        /// GroupName are regular columns.
        /// </summary>
        [Key]
        public string GroupID { get; set; }

        [OptionalField]
        public string GroupType { get; set; }

        public string GroupTypeLocalized { get; set; }

        public string GroupName { get; set; }

    }
}
