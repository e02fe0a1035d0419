using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Provides the interface with the methods to be implemeneted in the IExternalDataSource
    /// </summary>
    public interface IExternalDataSource : ILogicService
    {
        /// <summary>
        /// Displays External data list.
        /// </summary>
        /// <returns> Enumerable list of external data sources</returns>
        IEnumerable<ExternalDataSourceList> GridExternalDataSources();

        /// <summary>
        /// Edit the specified ID (Id.)
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns> Returns single external data source details</returns>
        ExternalDataSourceEdit EditExternalDataSource(string id);

        /// <summary>
        /// Saves the external data source details.
        /// </summary>
        /// <param name="externalDataSourceEdit">The external data source edit model.</param>
        /// <returns> Returns true on successful save</returns>
        bool Save(ExternalDataSourceEdit externalDataSourceEdit);

        /// <summary>
        /// Datasources the name exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns> Returns true if the name already exits</returns>
        bool DataSourceNameExists(string name);

        /// <summary>
        /// Gets the data source count.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns> Returns count of data source</returns>
        int GetDataSourceCount(string name);

        /// <summary>
        /// Deletes the data source.
        /// </summary>
        /// <param name="id">ID (Id.)</param>
        /// <returns>Returns true on successful delete action</returns>
        bool DeleteDataSource(string id);
    }
}
