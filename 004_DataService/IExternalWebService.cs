using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Provides the interface with the methods to be implemeneted in the IExternalWebService.
    /// </summary>
    public interface IExternalWebService : ILogicService
    {
        /// <summary>
        /// Gets the web service list.
        /// </summary>
        /// <returns> Enumerable list of exernal web service</returns>
        IEnumerable<ExternalWebServiceList> GetWebServiceList();

        /// <summary>
        /// Gets the web service for edit.
        /// </summary>
        /// <param name="externalWebServiceId">The external web service id.</param>
        /// <returns> Returns single external web service</returns>
        ExternalWebServiceEdit GetWebServiceForEdit(string externalWebServiceId);

        /// <summary>
        ///  Saves the specified external web service.
        /// </summary>
        /// <param name="externalWebService">The external web service.</param>
        /// <param name="strResultData"> Resut data for the specified external web service</param>
        /// <returns>Returns true on successfull save action</returns>
        bool Save(ExternalWebServiceEdit externalWebService, out string strResultData);

        /// <summary>
        /// Tests the web service.
        /// </summary>
        /// <param name="externalWebService">The external web service.</param>
        /// <param name="strResultsData">Results data for the specified external web service</param>
        /// <returns>Returns externalWebService of successful test</returns>
        bool TestWebService(ExternalWebServiceEdit externalWebService, out string strResultsData);

        /// <summary>
        /// Deletes the specified ID.
        /// </summary>
        /// <param name="id">ID.</param>
        /// <returns> Returns true on successful delete action</returns>
        bool Delete(string id);
    }
}
