/*
 * Base class shared by the data services. Each instance creates its own DBProvider in the
 * constructor and exposes it to subclasses. Setting CurrentUser also pushes the user's client
 * time-zone offset into the provider, where later grid and date conversions read it. Grid helpers
 * map query results onto view-model types filtered by GridSearchText, and company preferences are
 * looked up under the current user's person id.
 */
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Data.ViewModels;
using AMSBusinessLayer;

using System.Data.SqlClient;
using System.Data.OleDb;
using WFMCompanyPreferences;
using WFM.Data;
using System.Web;


namespace WFM.DataService
{
    /// <summary>
    /// T names the service interface a subclass implements; ServiceType returns it.
    /// </summary>
    public abstract class LogicServiceBase<T> : IDisposable where T : ILogicService
    {
        #region Local Variables
        private WFMUser _currentUser;
        protected DBProvider dbProvider;
        #endregion

        #region Public Properties
        public string GridSearchText
        {
            get;
            set;
        }

        public WFMUser CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                _currentUser = value;

                 // Expects a non-null user. An empty ClientOffset gives 0; otherwise the string
                 // must parse as an integer, so "-300" gives -300.
                 dbProvider.ClientTimeZoneOffset = string.IsNullOrEmpty(_currentUser.ClientOffset) ? 0 : Convert.ToInt32(_currentUser.ClientOffset);
            }
        }
        #endregion

        #region Constructors
        public LogicServiceBase()
        {
            dbProvider = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance);
        }
        #endregion

        #region base functions
        /// <summary>
        /// returns service type of the logic class
        /// </summary>
        public Type ServiceType { get { return typeof(T); } }
        /// <summary>
        /// There is nothing to release here, and the DBProvider is not disposed.
        /// </summary>
        void IDisposable.Dispose() { }
        #endregion

        #region Protected functions
        public IList<TI> GetGridResults<TI>(string query) where TI : new()
        {
            // GridSearchText is passed to RelationFactory together with the query.
            IList<TI> items = RelationFactory.GetResults<TI>(dbProvider, typeof(TI), query, GridSearchText).ToList<TI>();
            return items;
        }


        public TI GetGridResultsObject<TI>(string query) where TI : new()
        {
            TI items = RelationFactory.GetObjectResults<TI>(dbProvider, typeof(TI), query);
            return items;
        }
        #endregion
        #region internal functions and variables
        public bool IsAirIntegrated()
        {
            bool bStatus = false;
            string strStatus = GetConfigurationValue("EnableAirintegration");
            if (strStatus!=null && !string.IsNullOrEmpty(strStatus.ToString()))
            {
                // Only the exact string "1" turns integration on; an empty or any other value
                // gives false.
                bStatus = strStatus.ToString() == "1" ? true : false;
            }
            return bStatus;
        }

        internal string GetConfigurationValue(string key)
        {
            string retVal = string.Empty;
            
           // Needs CurrentUser to be set first, because preferences are opened for its PersonID.
           using (var companyPreferences = new WFMCompanyPreferences.CompanyPreferences(this.dbProvider, CurrentUser.PersonID,"","", false))
            {
                retVal = companyPreferences.GetPreferenceValue(key);
            }

            return retVal;
        }
        #endregion


    }
}
