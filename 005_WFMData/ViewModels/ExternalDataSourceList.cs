/*
 * One row of the external data source list. The name links by id, the password and numeric type
 * are tagged internal, and DBTypeValue turns the type number into localized text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Web.Mvc;
using WFM.Data.Resources.ExternalDataSource;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    public class ExternalDataSourceList
    {
        [InternalField(false)]
        public string id { get; set; }

        [GridLinkColumn("Edit", "ExternalDataSources", "id")]
        public string SourceName { get; set; }
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string DBName { get; set; }

        [InternalField(false)]
        public string Password { get; set; }

        [DataRowKey("DBType")]
        [InternalField(false)]
        public int DBType { get; set; }

        /// <summary>
        /// Read-only and recomputed from DBType on each read, so changing DBType changes the shown
        /// text.
        /// </summary>
        public string DBTypeValue
        {
            get { return GetResorceString(DBType); }
        }

        /// <summary>
        /// Returns empty for a number that is not a defined ExternalDBType member. Otherwise the
        /// member's name is the resource key, and GetString returns null when that key has no
        /// entry.
        /// </summary>
        private string GetResorceString(int dbType)
        {
            string returnValue = string.Empty;
            if (Enum.IsDefined(typeof(WFMEnums.ExternalDBType), dbType))
            {
                string enumName = Enum.GetName(typeof(WFMEnums.ExternalDBType), dbType);
                returnValue = WFM.Data.Resources.ExternalDataSource.ExternalDataSourceList.ResourceManager.GetString(enumName);
            }
            return returnValue;
        }
    }
}
