/*
 * Holds the template view models. TemplateEdit gathers one template with its phase and data
 * navigation trees, CopyTemplate backs the copy form, and StatusList offers the status filter.
 * TemplateList is one grid row whose Library and Status texts are computed from counts and a
 * numeric status. Unlike the account status list, the template status list codes Active as 1 and
 * InActive as 0.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
   public class TemplateEdit
    {
        public TemplateEdit()
        {
            // Only TemplateMajorItem is created here; Template, the phase, the navigation lists
            // and TemplateDataGroupItem stay null until set.
            TemplateMajorItem = new TemplateDataMajorItem();
        }
        public TemplateMain Template { get; set; }

        public string TemplateId { get; set; }

        [TreeListSettings(false, "TemplateID", false)]
        public IEnumerable<TemplateNode> PhaseNavigation { get; set; }


        public IEnumerable<TemplateNode> DataNavigation { get; set; }

        public TemplateDataMajorItem TemplateMajorItem { get; set; }

        public TemplatePhase TemplatePhase { get; set; }

        public TemplateDataMajorItem TemplateDataGroupItem { get; set; }

        //To check whether template has any Application In progress
        public Boolean IsInporogressAppExists { get; set; }
    }

    public class CopyTemplate {

        public CopyTemplate() {

            // Starts empty so the copy form can render before templates are loaded.
            TemplatesFromList = new List<System.Web.Mvc.SelectListItem>();
        }

        public string TemplateFromId { get; set; }


        public IList<System.Web.Mvc.SelectListItem> TemplatesFromList { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string TemplateCopyName { get; set; }

        public int Target { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string TargetFileText { get; set; }

        public Boolean IsCopyPermissions { get; set; }

        public Boolean IsCopyNotification { get; set; }
    }

    public class StatusList
    {
        public StatusList()
        {
            TemplateStatus = new List<System.Web.Mvc.SelectListItem>();
            TemplateStatus.Add(new System.Web.Mvc.SelectListItem { Value = "1", Text = "Active" });
            TemplateStatus.Add(new System.Web.Mvc.SelectListItem { Value = "0", Text = "InActive" });
            TemplateStatus.Add(new System.Web.Mvc.SelectListItem { Value = "2", Text = "All" });            


        }

        public IList<System.Web.Mvc.SelectListItem> TemplateStatus { get; set; }
    }

    public class TemplateList
    {

        public TemplateList()
        {
              
        }

        [CommonHelper.DataAnotation.GridKeyColumn]
        public Guid TemplateID { set; get; }

        [CommonHelper.DataAnotation.InternalField(false)]
        public Guid SCompanyID { set; get; }

        [CommonHelper.DataAnotation.Link("Edit", "Template", "TemplateID")]
        [CommonHelper.DataAnotation.SortBy(true, 2)]
        public string TemplateName { set; get; }

        [CommonHelper.DataAnotation.ValueTemplate("TemplateType")]
        [CommonHelper.DataAnotation.IncludeIf("IsAirIntegrated", true)]
        public Int32 TemplateType { set; get; }

        public string DataMajorCnt {set;get;}

        public string WFMajorCnt { set; get; }

        [CommonHelper.DataAnotation.SortBy(true, 1)]
        public DateTime CreateDate { set; get; }

        public DateTime LastUpdate { set; get; }

        public string UserName   { set; get; }

        private Int32 ProjectCount { set; get; }

        [CommonHelper.DataAnotation.InternalField(false)]
        public Int32 IsGlobal { set; get; }

        /// <summary>
        /// Assigning Library has no effect, since the setter only changes its own parameter. The
        /// text is always computed from ProjectCount, ApplicationCount and IsGlobal.
        /// </summary>
        public string Library
        {
            get
            {
                return GetLibraryText(this.ProjectCount, this.ApplicationCount, this.IsGlobal);
                

            }

            set
            {
                value = string.Empty;
            }
        }

        /// <summary>
        /// Applications in use win over projects, and projects win over Private, but an IsGlobal of
        /// 1 overrides all. For example, ApplicationCount 2 with IsGlobal 0 gives In use,
        /// ProjectCount 3 alone gives In use Via Project, and any counts with IsGlobal 1 give
        /// Global.
        /// </summary>
        private string GetLibraryText(Int32 nProjectCount, Int32 nApplicationCount, Int32 IsGlobal)
        {
            string strLibrary = string.Empty;
            if (nApplicationCount > 0)
            {
                strLibrary = "In use";
            }
            else if (nProjectCount > 0)
            {
                strLibrary = string.Format("In use Via {0}", "Project");
            }
            else
            {
                strLibrary = "Private";
            }
            if (IsGlobal == 1)
            {
                strLibrary = "Global";
            }


            return strLibrary;
        }

        public Int32 ApplicationCount { set; get; }


        private Int32 _status { set; get; }

        public string Status {
            get { 
                return GetStatus(_status); 
            }

            // The text is stored as an integer: 1 is kept as 1 and reads back as Active, null
            // becomes 0, and text that is not a number throws FormatException.
            set
            {
                _status = Convert.ToInt32(value);
            }
        }

        private string GetStatus(Int32 nStatus)
        {
            // Zero and negative codes read as Inactive; any positive code reads as Active.
            if (nStatus <= 0)
            {
                return "Inactive";
            }

            return "Active";
        }

        private string IsInUse { set; get; }

        [CommonHelper.DataAnotation.InternalField(false)]
        private string OriginalTemplateID { get; set; }

    }
}
