/*
 * Models for an AIR project screen. AIRProjectDetails carries the action and project the user
 * picked, plus the drop-down options and the result rows, and its constructor fills the action
 * drop-down. The other classes are row shapes. AirProjetDetailsByAction and ProjectMetrics turn a
 * stored progress string or an action number into display text each time it is read.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper.DataAnotation;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace WFM.Data.ViewModels
{
    public class AIRProjectDetails 
    {
        /// <summary>
        /// Puts "All" first, then one item per WFMEnums.RecommendedAction value in the order
        /// Enum.GetValues returns them. Each item uses the enum name as both text and value.
        /// </summary>
        public AIRProjectDetails()
        {
            SelectedAction = new List<SelectListItem>();
            Array SelectList = Enum.GetValues(typeof(WFMEnums.RecommendedAction));
            SelectListItem drpListItem = new SelectListItem();
            drpListItem.Text = "All";
            drpListItem.Value = "All";
            SelectedAction.Add(drpListItem);
            foreach (var v in SelectList)
            {
                // A fresh item is needed on each pass; reusing the earlier object would add the
                // same instance several times.
                drpListItem = new SelectListItem();
                drpListItem.Text = v.ToString();
                drpListItem.Value = v.ToString();
                SelectedAction.Add(drpListItem);
            }
        }
        public string SelectedActionId { get; set; }
        public string SelectedProjectId { get; set; }
        public List<SelectListItem> SelectedAction { get; set; }
        public IEnumerable<SelectListItem> ProjectList { get; set; }
        public IEnumerable<object> ProjectDetails { get; set; }
    }


    public class AirProjectOverView
    {
        [InternalField(false)]
        [DataRowKey("ContractID")]
        public string ProjectId {get;set;}
        [ValueTemplate("SummaryToMetrics")]
        public string ContractName {get;set;}
        public int NoOfApps {get;set;}
        public int NoReadyToDeploy {get;set;}
        public int PerReadyToDeploy { get; set; }
    }
    public class AirProjetDetailsByAction
    {
        public string Publisher { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string SelectedAction { get; set; }
        [Internal(false)]
        public string Progress { get; set; }
        public string ProgressStatus
        {
            get
            {
                
                string strReturn = string.Empty;
                if (!string.IsNullOrEmpty(Progress))
                {
                    // Parses as decimal and truncates toward zero, so "45.7" gives "45% Completed"
                    // and "-1" gives "Not Started". A non-numeric value makes decimal.Parse throw.
                    int NoAudit = (int)decimal.Parse(Progress);
                    strReturn = NoAudit == -1 ? "Not Started" : NoAudit + "% Completed" ;
                }
                else
                {
                    strReturn = "Not Started";
                }
                return strReturn;
            }
        }
    }
    public class ProjectMetrics
    {
        public string ProjectAction
        {
            get
            {
                // A number the enum does not define prints as its digits, so 99 yields "99".
                return ((WFMEnums.RecommendedAction)SelectedActionId).ToString().ToString();
            }
        }
        [Internal(false)]
        public int SelectedActionId { get; set; }
        public int NoOfApps { get; set; }
    }
}
