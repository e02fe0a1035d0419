/*
 * Describes one directory service row. The service type is stored as a private int and shown as
 * localized text looked up in resources by enum member name.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using WFM.Data.Resources.DirectoryService;

namespace WFM.Data.ViewModels
{
    public class DirectoryServiceList
    {
        [InternalField(false)]
        public string DirectoryServiceID { get; set; }
        [Link("Edit", "DirectoryService", "DirectoryServiceID", false)]
        [DisplayName("Name")]
        public string DirectoryServiceName { get; set; }
        [DisplayName("Description")]    
        public string Description { get; set; }
        
        /// <summary>
        /// Holds the type number; its DataRowKey names the DirectoryServiceType column, while the
        /// public string below is what is displayed.
        /// </summary>
        [DataRowKey("DirectoryServiceType")]
        private int _directoryServiceType { get; set; }

        [DisplayName("Type")]
        public string DirectoryServiceType
        {
            get { return GetResorceString(this._directoryServiceType); }
            // Setting "2" stores 2 through Convert.ToInt32; a null string stores 0, and
            // non-numeric text throws FormatException. Reading back gives the resource text, not
            // the number.
            set { this._directoryServiceType = Convert.ToInt32(value); }
        }

        [DisplayName("Host Name")]
        public string HostName { get; set; }

        /// <summary>
        /// Returns empty when the int is not a defined EDirectoryServiceType member. Otherwise the
        /// member's name is the resource key, and GetString returns null if that key has no entry.
        /// </summary>
        private string GetResorceString(int directoryServiceType)
        {
            string returnValue = string.Empty;
            if (Enum.IsDefined(typeof(WFMEnums.EDirectoryServiceType), directoryServiceType))
            {
                string enumName = Enum.GetName(typeof(WFMEnums.EDirectoryServiceType), directoryServiceType);
                returnValue = WFM.Data.Resources.DirectoryService.DirectoryServiceList.ResourceManager.GetString(enumName);
            }
            return returnValue;
        }
    }
}
