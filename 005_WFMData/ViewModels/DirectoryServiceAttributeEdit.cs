/*
 * Backs the form that gives a directory service attribute an alias. The service name, attribute
 * name and alias are all required strings, and the first two have dropdown lists.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.Data.Resources.DirectoryService;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class DirectoryServiceAttributeEdit
    {
        /// <summary>
        /// Both lists start empty so the view can enumerate them before any choices are added.
        /// </summary>
        public DirectoryServiceAttributeEdit()
        {
            this.DirectoryServiceList = new List<SelectListItem>();
            this.AttributeNamesList = new List<SelectListItem>();
        }

        public int AttributeID { get; set; }

        [Required]
        public string DirectoryServiceName { get; set; }

        [Required]
        public string AttributeName { get; set; }

        [Required]
        public string AttributeAlias { get; set; }

        public IList<SelectListItem> DirectoryServiceList { get; set; }
        public IList<SelectListItem> AttributeNamesList { get; set; }
    }
}
