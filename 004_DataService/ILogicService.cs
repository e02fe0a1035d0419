using System;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Base interface for the logic services used in the application.
    /// </summary>
    public interface ILogicService : IDisposable
    {
        /// <summary>
        /// Gets or sets the current user.
        /// </summary>
        /// <value>
        /// The current user.
        /// </value>
        WFMUser CurrentUser { get; set; }
        /// <summary>
        /// Gets or sets the grid search text that can be utilized to set the grid search filter.
        /// </summary>
        /// <value>
        /// The grid search text.
        /// </value>
        string GridSearchText { get; set; }

        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        /// <value>
        /// The type of the service.
        /// </value>
        Type ServiceType { get; }

        /// <summary>
        /// Method checks if AS Data Services is integrated
        /// </summary>
        bool IsAirIntegrated();
    }
}
