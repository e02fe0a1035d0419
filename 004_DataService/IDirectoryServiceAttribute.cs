using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Provides the interface with the methods to be implemeneted in the IDirectoroyServiceAttribute
    /// </summary>
    public interface IDirectoryServiceAttribute : ILogicService
    {
        /// <summary>
        /// Gets the ad attribute list for local grid.
        /// </summary>
        /// <returns> Enumerable list of ad attribute</returns>
        IEnumerable<DirectoryServiceAttributeList> GridDirectoryServiceAtrributes();

        /// <summary>
        /// Saves the DS attribute edit details.
        /// </summary>
        /// <param name="directoryServiceEdit">The DS attribute edit model.</param>
        /// <returns> Returns true if saved else false</returns>
        bool Save(DirectoryServiceAttributeEdit directoryServiceEdit);

        /// <summary>
        ///  Delete selected DS attribute.
        /// </summary>
        /// <param name="AttributeID">AttributeID (AttributeId.)</param>
        /// <returns> Returns true on successful delete action</returns>
        bool DeleteDirectoryServiceAttribute(int AttributeID);

        /// <summary>
        /// Fetches the name of the directory services.
        /// </summary>
        /// <returns>Select list of DS Name</returns>
        IList<SelectListItem> FetchDirectoryServiceNames();

        /// <summary>
        /// Fetches the name of the directory attribute.
        /// </summary>
        /// <param name="strDirectoryServiceID">The string directory service ID.</param>
        /// <returns>Select list of attribute name</returns>
        IList<SelectListItem> FetchDirectoryAttributeNames(string strDirectoryServiceID);

        /// <summary>
        /// Gets the attribute name count.
        /// </summary>
        /// <returns>Count of attribute name</returns>
        int GetAttributeNameCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute);

        /// <summary>
        /// Gets the attribute alias count
        /// </summary>
        /// <returns>Count of attribute alias</returns>
        int GetAttributeAliasCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute);
    }
}
