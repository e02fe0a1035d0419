/*
 * Builds drop-down lists of companies for a user. The list holds the given company plus either all
 * companies or the customers of a service company, depending on the user's permission and the
 * company type. Each ID is turned into a Company object through the provider passed at
 * construction, which supplies its display name.
 */
namespace WFM.DataService.DomainHelper
{
    #region NameSpaces

    using System.Collections;
    using System.Collections.Generic;
    using System.Web.Mvc;
    using AdminStudio.Data;
    using AMSBusinessLayer;
    using WFM.Data.ViewModels;
    using static WFM.Data.WFMEnums;
    #endregion

    /// <summary>
    /// Class CompaniesHelper.
    /// </summary>
    public class CompaniesHelper
    {
        private DBProvider dbProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompaniesHelper"/> class.
        /// </summary>
        /// <param name="Provider">The provider.</param>
        public CompaniesHelper(DBProvider Provider)
        {
            dbProvider = Provider;
        }

        /// <summary>
        /// Get list of companies associated with person
        /// </summary>
        /// <param name="LoggedInUser">Logged in user</param>
        /// <param name="companyId">company identifier</param>
        /// <returns>List of selectlist item</returns>
        public IList<SelectListItem> GetCompanies(WFMUser LoggedInUser, string companyId)
        {
            // Users with WFM_UI_CompanyViewAll see every company. Otherwise, only a service
            // company adds its customer companies, and any other company leaves the list holding
            // just itself.
            bool canViewAllCompany = LoggedInUser.HasPermission(WFM_UI_Permission.WFM_UI_CompanyViewAll);
            List<SelectListItem> companyDataList = new List<SelectListItem>();

            System.Collections.ArrayList companyIds = null;

            Company oCompany = new Company(dbProvider, companyId);
            // The requested company is always the first item, which is why the loop below skips
            // its ID so it is not listed twice.
            companyDataList.Add(new SelectListItem { Value = oCompany.CompanyID, Text = oCompany.CompanyName });

            if (canViewAllCompany)
            {
                companyIds = AMSBusinessLayer.DataManager.GetAllCompanies(dbProvider);
            }
            else if (oCompany.IsServiceCompany)
            {
                companyIds = oCompany.GetCustomerCompanies();
            }

            if (companyIds != null)
            {
                foreach (object companyIdObject in companyIds)
                {
                    // A Company is constructed for each ID to read its name.
                    oCompany = new Company(dbProvider, companyIdObject.ToString());

                    if (oCompany != null && oCompany.CompanyID != companyId)
                    {
                        companyDataList.Add(new SelectListItem { Value = oCompany.CompanyID, Text = oCompany.CompanyName });
                    }
                }
            }

            return companyDataList;
        }

        /// <summary>
        /// Get consumer compaies
        /// </summary>
        /// <param name="LoggedInUser">logged in user</param>
        /// <param name="companyId">company identifier</param>
        /// <returns>List of selectlist item</returns>
        public IList<SelectListItem> GetConsumerCompanies(WFMUser LoggedInUser, string companyId)
        {
            // Unlike GetCompanies, this list never includes the company itself and does not depend
            // on the user's permissions. It holds only the customer companies and is empty when
            // there are none.
            List<SelectListItem> companyDataList = new List<SelectListItem>();

            System.Collections.ArrayList companyIds = null;

            Company oCompany = new Company(dbProvider, companyId);
            companyIds = oCompany.GetCustomerCompanies();

            if (companyIds != null)
            {
                foreach (object companyIdObject in companyIds)
                {
                    oCompany = new Company(dbProvider, companyIdObject.ToString());

                    if (oCompany != null && oCompany.CompanyID != companyId)
                    {
                        companyDataList.Add(new SelectListItem { Value = oCompany.CompanyID, Text = oCompany.CompanyName });
                    }
                }
            }

            return companyDataList;
        }
    }
}
