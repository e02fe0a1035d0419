using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Interface defining common methods for notifications data service.
    /// </summary>
    public interface INotificationsService : ILogicService
    {
        /// <summary>
        /// Populates the tenant projects.
        /// </summary>
        /// <param name="personId">The person id.</param>
        /// <returns>List holding tenants projects.</returns>
        IList<SelectListItem> PopulateProjects(string personId);

        /// <summary>
        /// Method to get the notification list.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="showAssignedOnly">if set to <c>true</c> [show assigned only].</param>
        /// <param name="projectId">The project id.</param>
        /// <param name="personId">The person id.</param>
        /// <returns>Notification list for the given parameters.</returns>
        IEnumerable<NotificationsList> GetNotifications(string mode, bool showAssignedOnly, string projectId, string personId);

        /// <summary>
        /// Updates the state.
        /// </summary>
        /// <param name="notificationsList">The notifications list.</param>
        /// <param name="personId">The person id.</param>
        /// <returns>Returns true if notifications is updated else false.</returns>
        bool UpdateState(NotificationItems notificationsList, string personId);
    }
}
