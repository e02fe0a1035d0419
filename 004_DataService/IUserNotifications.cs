using System.Collections.Generic;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface IUserNotifications : ILogicService
    {
        /// <summary>
        /// Gets the panel notification items.
        /// </summary>
        /// <param name="isCountSet">if set to <c>true</c> [is count set].</param>
        IEnumerable<UserNotificationsList> GetPanelNotificationItems(bool isCountSet);
        /// <summary>
        /// Messages are addressed by string ID. Read-status changes and deletes return a bool,
        /// while the new-message count is an int.
        /// </summary>
        bool UpdateReadStatus(string messageId);
        int GetNewNotificationCount();
        bool DeleteNotifications(string messageId);
    }
}
