/*
 * Reads and updates a person's notifications through a MyNotifications object kept in
 * _Notifications. GetNotifications and UpdateState build a fresh one for the given person on each
 * call, while PopulateProjects reuses whichever one already exists. Rows from the first table of
 * the returned data set become view models, using GridSearchText and the provider's client offset.
 */
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Mvc;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Global;
using AdminStudio.Trace;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public class NotificationsService : LogicServiceBase<INotificationsService>, INotificationsService
    {
        /// <summary>
        /// Shared between calls on the same service instance.
        /// </summary>
        MyNotifications _Notifications;

        public IEnumerable<NotificationsList> GetNotifications(string mode, bool showAssignedOnly, string projectID, string personId)
        {
            DataSet generalNotificationsds = null;
            _Notifications = new MyNotifications(dbProvider, personId);
            // Mode "0" asks for all notifications with no project filter. Any other mode filters
            // by projectID, and a null projectID means all requests.
            if (mode == "0")
            {
                generalNotificationsds = _Notifications.GetMyNotifications(mode, true, string.Empty);
            }
            else
            {
                bool bAllRequests = false;
                if (projectID == null)
                {
                    projectID = string.Empty;
                    bAllRequests = true;
                }

                generalNotificationsds = _Notifications.GetMyNotifications(mode, bAllRequests, projectID);
            }
            var data = generalNotificationsds.Tables[0];
            return data.ToGenericList<NotificationsList>(GridSearchText, dbProvider.ClientTimeZoneOffset);
        }


        public IList<SelectListItem> PopulateProjects(string personId)
        {

            // Built only when none exists yet, so an instance that already loaded notifications
            // lists projects from that object, whatever person it was built for.
            if (_Notifications == null)
            {
                _Notifications = new MyNotifications(dbProvider, personId);
            }

            // Projects are keyed by id with their names as values; the list starts with a fixed
            // entry whose value is "0", for work assigned to the user.
            SortedList sortProjects = _Notifications.GetUniqueProjects();

            IList<SelectListItem> projects = new List<SelectListItem>();
            projects.Add(new SelectListItem() { Text = "All Workflow Requests with work assigned to me", Value = "0" });
            foreach (string key in sortProjects.Keys)
            {
                projects.Add(new SelectListItem() { Text = sortProjects[key].ToString(), Value = key });
            }
            return projects;
        }



        public bool UpdateState(NotificationItems notificationsList, string personId)
        {
            NotificationObject objectType = Notification.GetNotificationObjectTpye(notificationsList.ObjectType);
            _Notifications = new MyNotifications(dbProvider, personId);
            // AppAssigned notifications cannot change state, so the method returns false for them.
            if (objectType == NotificationObject.AppAssigned)
                return false;

            // The notification is built from the item's type, event, object id and status. Status
            // true then removes it from the person's exclusions and false adds it; either way the
            // method returns true.
            Notification cNotification = new Notification(objectType, notificationsList.EventType, notificationsList.ObjectID, notificationsList.Status);
            cNotification.SourceRowID = notificationsList.SourceRowID;
            cNotification.IsInherited = notificationsList.Inherited;
            cNotification.IsVirtual = notificationsList.IsVirtual;
            
            // Update the Database
            if (notificationsList.Status)
                _Notifications.RemoveAsExclusion(cNotification);
            else
                _Notifications.MarkAsExclusion(cNotification);
            return true;
        }

    }
}
