using System;

using System.Collections;

using AdminStudio;
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;


namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for ApplicationItemEmail.
    /// 
    /// major subscriber - all major items in app
    /// minor subscriber - minor item only
	/// </summary>
    [Serializable]
    public class ApplicationItemEmail : _ApplicationItemEmails
    {
        /// <summary>
        /// These flags are derived from EventType only by SetNotificationFlags. The setters here do
        /// not touch EventType, so setting a NotifyOn* property alone does not change the stored
        /// event mask.
        /// </summary>
        private bool _notifyOnInitiated;
        private bool _notifyOnRolledBack;
        private bool _notifyOnEdited;
        private bool _notifyOnCompleted;

        public ApplicationItemEmail(AdminStudio.Data.DBProvider provider)
            : base(provider)
        {

        }

        public bool NotifyOnInitiated
        {
            get { return _notifyOnInitiated; }
            set { _notifyOnInitiated = value; }
        }

        public bool NotifyOnRolledBack
        {
            get { return _notifyOnRolledBack; }
            set { _notifyOnRolledBack = value; }
        }

        public bool NotifyOnEdited
        {
            get { return _notifyOnEdited; }
            set { _notifyOnEdited = value; }
        }

        public bool NotifyOnCompleted
        {
            get { return _notifyOnCompleted; }
            set { _notifyOnCompleted = value; }
        }

        public void SetNotificationFlags()
        {
            // The four low bits of EventType map to the flags: 0x1 initiated, 0x2 rolled back, 0x4
            // edited, 0x8 completed. For example, EventType 9 (0x9) sets initiated and completed
            // and clears the other two. Higher bits are ignored. Call this after loading or after
            // changing EventType, because the flags are not kept in step with it.
            if ((this.EventType & 0x00000001) > 0) _notifyOnInitiated = true; else _notifyOnInitiated = false;
            if ((this.EventType & 0x00000002) > 0) _notifyOnRolledBack = true; else _notifyOnRolledBack = false;
            if ((this.EventType & 0x00000004) > 0) _notifyOnEdited = true; else _notifyOnEdited = false;
            if ((this.EventType & 0x00000008) > 0) _notifyOnCompleted = true; else _notifyOnCompleted = false;
        }


        public Subscriber Subscriber
        {
            get
            {
                // The subscriber is loaded again on every access and is not cached.
                return Subscriber.get_Instance(this.Provider, this.SubscriberID_);
            }
        }

        public int MajorMinorType
        {
            get
            {
                // This loads the application item again on every access. If the item is missing,
                // it is treated as a major item.
                AMS_ApplicationItem item = AMS_ApplicationItem.get_Instance(this.Provider, this.ApplicationItemID_);

                if (item != null)
                    return item.MajorMinorType;
                else
                    return AMS_ConstantsDO.MAJORITEM;
            }
        }

        public int DataWFType
        {
            get
            {
                // If the item is missing, it is treated as data-WF based.
                AMS_ApplicationItem item = AMS_ApplicationItem.get_Instance(this.Provider, this.ApplicationItemID_);

                if (item != null)
                    return item.DataWFType;
                else
                    return AMS_ConstantsDO.TYPE_DATAWF;
            }
        }

        static public ApplicationItemEmail get_New(AdminStudio.Data.DBProvider provider)
        {
            return new ApplicationItemEmail(provider);
        }

        static public IList get_All_For_ApplicationItem(AdminStudio.Data.DBProvider provider, string applicationItemID)
        {

            // This returns every record for the item, with the flags not yet set from EventType.
            return RelationFactory.Load(provider, typeof(ApplicationItemEmail), "ApplicationItemID_", applicationItemID);
        }

        /// <summary>
        /// Records are gathered item by item, in the order the items are returned. The result is
        /// empty, not null, when nothing matches.
        /// </summary>
        static public IList get_All_ForApplication(AdminStudio.Data.DBProvider provider, string applicationID)
        {
            //Return selected applications minor and major application items emails having subscriber.
            IList applicationItems = AMS_ApplicationItem.get_All_For_Application(provider, applicationID);
            ArrayList applicationItemEmails = new ArrayList();

            foreach (AMS_ApplicationItem appItem in applicationItems)
            {
                IList appItemEmailList = ApplicationItemEmail.get_All_For_ApplicationItem(provider, appItem.ApplicationItemID);

                if (appItemEmailList != null && appItemEmailList.Count > 0)
                {
                    applicationItemEmails.AddRange(appItemEmailList);
                }
            }

            return applicationItemEmails;
        }

        static public IList get_All_ForCompany(
            AdminStudio.Data.DBProvider provider,
            string applicationItemID,
            string companyID)
        {
            IList applicationItems = get_All_For_ApplicationItem(provider, applicationItemID);
            ArrayList newApplicationItems = new ArrayList();

            
            foreach (ApplicationItemEmail ae in applicationItems)
            {
                string subscriberCompanyID = ae.Subscriber.CompanyID;

                // string.Compare with ignoreCase matches case-insensitively, and two nulls compare
                // equal. Subscribers with an empty company ID are also kept, as applying to any
                // company. A null company ID does not count as empty.
                if (string.Compare(subscriberCompanyID, companyID, true) == 0)
                {
                    newApplicationItems.Add(ae);
                }
                else if ( (subscriberCompanyID != null) && (subscriberCompanyID.Length == 0) )
                {
                    newApplicationItems.Add(ae);

                }

            }

            return newApplicationItems;
        }

        static public IList get_All_ForMajorApplicationCompany(AdminStudio.Data.DBProvider provider, string applicationID, string companyID)
        {
            IList applicationItems = get_All_ForApplication(provider, applicationID);
            ArrayList newMajorApplicationItemsNotification = new ArrayList();
           
            foreach (ApplicationItemEmail appItemEmail in applicationItems)
            {
                // Items whose application item cannot be loaded fall back to major and data-WF in
                // the properties above, so they pass this filter.
                if (AMS_ConstantsDO.TYPE_NONDATAWF != appItemEmail.DataWFType
                    && AMS_ConstantsDO.MINORITEM != appItemEmail.MajorMinorType)
                {
                    string subscriberCompanyID = appItemEmail.Subscriber.CompanyID;
                    
                    if (string.Compare(subscriberCompanyID, companyID, true) == 0)
                    {
                        newMajorApplicationItemsNotification.Add(appItemEmail);
                    }
                    else if ((subscriberCompanyID != null) && (subscriberCompanyID.Length == 0))
                    {
                        newMajorApplicationItemsNotification.Add(appItemEmail);

                    }
                }
            }

            return newMajorApplicationItemsNotification;
        }

        static public ApplicationItemEmail GetInstance(AdminStudio.Data.DBProvider provider, string ApplicationItemEmailID)
        {
            // Unlike the list loaders, this sets the NotifyOn* flags before returning.
            ApplicationItemEmail appItemEmail = (ApplicationItemEmail)RelationFactory.LoadOne(provider, typeof(ApplicationItemEmail), ApplicationItemEmailID);

            if (appItemEmail != null)
            {
                //Set the notification specific events in informative properties of ApplicationItemEmail.
                appItemEmail.SetNotificationFlags();

                return appItemEmail;
            }

            return null;
        }

        // after binding from the database figure out which events can send notices - props NotifyOn*
        static public ApplicationItemEmail get_Instance_For_Subscriber(AdminStudio.Data.DBProvider provider, string applicationItemID, string subscriberID)
        {
            Hashtable constraints = new Hashtable();
            constraints.Add("ApplicationItemID_", applicationItemID);
            constraints.Add("SubscriberID_", subscriberID);

            IList applicationItemEmailCollection = RelationFactory.Load(provider, typeof(ApplicationItemEmail), constraints, null);

            // there must be only one subscriber record with the given constraints for an object
            if (1 == applicationItemEmailCollection.Count)
            {
                ApplicationItemEmail ae = applicationItemEmailCollection[0] as ApplicationItemEmail;
                ae.SetNotificationFlags();

                return ae;
            }

            return null;
        }

        static public ApplicationItemEmail get_Instance_For_Role(AdminStudio.Data.DBProvider provider, string applicationItemID, string roleID)
        {
            ApplicationItemEmail ae = null;
            Subscriber subscriber = Subscriber.get_Instance_For_Role(provider, roleID);

            if (subscriber != null)
            {
                ae = get_Instance_For_Subscriber(provider, applicationItemID, subscriber.SubscriberID);

                if (ae != null)
                {
                    ae.SetNotificationFlags();
                }
                return ae;

            }
            return null;
        }

        /// <summary>
        /// Returns true when the item has no record of its own for the subscriber, meaning it
        /// follows the parent's settings.
        /// </summary>
        static public bool IsApplicationItemNotificationInherited(AdminStudio.Data.DBProvider provider, string applicationMinorItemID,
            string subscriberID)
        {
            bool result = true;
            ApplicationItemEmail ae = get_Instance_For_Subscriber(provider, applicationMinorItemID, subscriberID);

            if (ae != null)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns true on the first minor item under the major item that holds a record for the
        /// role's subscriber. Returns false if the role has no subscriber.
        /// </summary>
        static public bool RoleNotificationExistsOnMinorItems(AdminStudio.Data.DBProvider provider, string applicationID, string applicationMajorItemID,
            string roleID)
        {
            Subscriber subscriber = Subscriber.get_Instance_For_Role(provider, roleID);

            if (subscriber == null)
            {
                return false;
            }

            // retrieve all minor wfs for the application major-minor
            foreach (AMS_ApplicationItem minorItem in AMS_ApplicationItem.get_All_Minor_For_MajorApplication_Sorted(provider, applicationID, applicationMajorItemID))
            {
                // check if subscriber is in the list for notifications for a given application item
                ApplicationItemEmail appItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ApplicationItemID, subscriber.SubscriberID);

                if (appItemEmail != null)
                {
                    return true;
                }
            }

            return false;
        }

        static public bool SubscriberNotificationExistsOnMinorItems(AdminStudio.Data.DBProvider provider, string applicationID, string applicationMajorItemID,
                    string subscriberID)
        {
            Subscriber subscriber = Subscriber.get_Instance(provider, subscriberID);

            if (subscriber == null)
            {
                return false;
            }

            // retrieve all minor wfs for the application major-minor
            foreach (AMS_ApplicationItem minorItem in AMS_ApplicationItem.get_All_Minor_For_MajorApplication_Sorted(provider, applicationID, applicationMajorItemID))
            {
                // check if subscriber is in the list for notifications for a given application item
                ApplicationItemEmail appItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ApplicationItemID, subscriber.SubscriberID);

                if (appItemEmail != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only records on the minor items are deleted. The major item's own record is left for the
        /// caller.
        /// </summary>
        static public void RemoveSubscriberNotificationsOnMinorItems(AdminStudio.Data.DBProvider provider, string applicationID, string applicationMajorItemID,
            string subscriberID)
        {
            Subscriber subscriber = Subscriber.get_Instance(provider, subscriberID);

            if (subscriber == null)
            {
                return;
            }

            // retrieve all minor wfs for the application major-minor
            foreach (AMS_ApplicationItem minorItem in AMS_ApplicationItem.get_All_Minor_For_MajorApplication_Sorted(provider, applicationID, applicationMajorItemID))
            {
                // check if subscriber is in the list for notifications for a given application item
                ApplicationItemEmail appItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ApplicationItemID, subscriber.SubscriberID);

                if (appItemEmail != null)
                {
                    appItemEmail.Delete();
                }
            }
        }

        static public bool IsNotificationsOverridden(AdminStudio.Data.DBProvider provider, string applicationID)
        {
            bool result = true;

            IList applicationEmails = ApplicationEmail.get_All_ForApplication(provider, applicationID);
            IList applicationItemEmails = ApplicationItemEmail.get_All_ForApplication(provider, applicationID);

            // Notifications count as overridden as soon as any application-level or item-level
            // record exists.
            if (applicationEmails.Count == 0 && applicationItemEmails.Count == 0)
            {
                result = false;
            }

            return result;
        }

        static public void OverrideProjectNotifications(
                AdminStudio.Data.DBProvider provider,
                string projectID,
                string applicationID)
        {
            AMS_ApplicationItemCollection appItems = AMS_ApplicationItem.get_All_For_Application(provider, applicationID);

            foreach (AMS_ApplicationItem appItem in appItems)
            {
                // Only data-WF items receive copies of the project roles' settings. Each role's
                // event mask is copied as it is.
                if (AMS_ConstantsDO.TYPE_NONDATAWF != appItem.DataWFType)
                {

                    foreach (ItemRole itemRole in ItemRole.get_All_For_Contract_Item(provider, projectID, appItem.ItemID))
                    {
                        // create a new app item email with associated subscriberid and eventype for application item.
                        ApplicationItemEmail appItemEmail = ApplicationItemEmail.get_New(provider);
                        appItemEmail.ApplicationItemID_ = appItem.ApplicationItemID;

                        // figure out if there's already a subscriber for the role in the project item. we reuse those
                        // guys to make for less table bloat
                        Subscriber subscriber = Subscriber.GetSubscriberFromProjectItem(provider, itemRole);

                        if (subscriber != null)
                        {
                            appItemEmail.SubscriberID_ = subscriber.SubscriberID;
                        }
                        else
                        {
                            subscriber = Subscriber.GetSubscriberFromProjectItem(provider, itemRole);
                            if (subscriber == null)
                            {
                                // Roles that have no subscriber are skipped, so no record is
                                // inserted with an empty subscriber.
                                continue;
                            }
                            appItemEmail.SubscriberID_ = subscriber.SubscriberID;
                        }

                        appItemEmail.EventType = itemRole.EventType;
                        appItemEmail.Insert();
                    }
                }
            }         
        }

        static public void InheritProjectNotifications(
                AdminStudio.Data.DBProvider provider,
                string applicationID)
        {
            AMS_ApplicationItemCollection appItems = AMS_ApplicationItem.get_All_For_Application(provider, applicationID);

            foreach (AMS_ApplicationItem appItem in appItems)
            {
                // Returning to inherited settings means deleting every item-level record on
                // data-WF items. Other items are left untouched.
                if (AMS_ConstantsDO.TYPE_NONDATAWF != appItem.DataWFType)
                {
                    IList iList = ApplicationItemEmail.get_All_For_ApplicationItem(provider, appItem.ApplicationItemID);

                    // delete all app item emails for an app item
                    foreach (ApplicationItemEmail appItemEmail in iList)
                    {
                        // A failed delete is logged and the loop continues with the remaining
                        // records.
                        if (!appItemEmail.Delete())
                        {
                            WebTrace.Instance.LogError("Could not DELETE subscriber ID for application item email");
                        }
                    }

                }
            }

        }

        /// <summary>
        /// This builds a mask by adding a value for each chosen event. Initiated adds one to the
        /// starting value, which matches bit 0x1 that SetNotificationFlags reads back.
        /// </summary>
        static public int GetEventType(bool notifyOnInitiated,
                                bool notifyOnRolledBack,
                                bool notifyOnEdited,
                                bool notifyOnCompleted)
        {
            int eventType = AMS_ConstantsBL.NOTIFY_ON_NONE;

            if (notifyOnInitiated)
                eventType++;

            if (notifyOnRolledBack)
                eventType += AMS_ConstantsBL.NOTIFY_ON_ROLLEDBACK;

            if (notifyOnEdited)
                eventType += AMS_ConstantsBL.NOTIFY_ON_EDITED;

            if (notifyOnCompleted)
                eventType += AMS_ConstantsBL.NOTIFY_ON_COMPLETED;

            return eventType;
        }

        static public void UpdateApplicationItemNotification(
                AdminStudio.Data.DBProvider provider,
                string applicationID,
                ApplicationItemEmail appItemEmail,
                string loggedInUserID
            )
        {
            string primaryKey = string.Empty;
            string tableName = string.Empty;
            string pkFieldName = string.Empty;
            
            // appItemEmail carries the requested EventType. Its subscriber is reloaded from
            // SubscriberID_ here.
            Subscriber subscriber = appItemEmail.Subscriber;
            int eventType = appItemEmail.EventType;

            
            // figure out if the application item for the given app / subscriber already exists in the table
            ApplicationItemEmail existapItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, appItemEmail.ApplicationItemID_, subscriber.SubscriberID);
            

            if (existapItemEmail != null && existapItemEmail.ApplicationItemEmailID.Length > 0)
            {
                // this subscriber is an item level subscriber

                primaryKey = existapItemEmail.SubscriberID_;
                tableName = "AMS_Subscribers";
                pkFieldName = "SubscriberID_";

                // set informative event flags in ApplicationItemEmail object - ex. NotifyOnCompleted to true
                existapItemEmail.SetNotificationFlags();

                // user wants notification turned off for the app item for the current subscriber
                if (eventType == AMS_ConstantsBL.NOTIFY_ON_NONE)
                {
                    existapItemEmail.EventType = eventType;

                    // update eventType in AMS_ApplicationItemEmail
                    existapItemEmail.Update();

                    AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Updated", loggedInUserID);

                    return;

                }
                else
                {

                    // The incoming flags must be derived from its EventType before the comparison
                    // below.
                    appItemEmail.SetNotificationFlags();

                    // set informative event flags in ApplicationItemEmail object - ex. NotifyOnCompleted to true
                    existapItemEmail.SetNotificationFlags();

                    // Nothing is written or audited when the requested events match what is
                    // stored.
                    if (existapItemEmail.NotifyOnInitiated != appItemEmail.NotifyOnInitiated
                        || existapItemEmail.NotifyOnRolledBack != appItemEmail.NotifyOnRolledBack
                        || existapItemEmail.NotifyOnEdited != appItemEmail.NotifyOnEdited
                        || existapItemEmail.NotifyOnCompleted != appItemEmail.NotifyOnCompleted)
                    {
                        existapItemEmail.EventType = eventType;
                        bool result = existapItemEmail.Update();

                        // Folder-level exclusions for the new mask are cleared only after the
                        // update succeeds.
                        if (result)
                        {
                            // remove any folder notifications - exclude subscriber - exclude event type
                            MyNotifications myNotifications = new MyNotifications(provider, loggedInUserID);
                            myNotifications.RemoveAppItemExclusionEx(existapItemEmail.ApplicationItemEmailID, eventType);
                        }

                        AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Updated", loggedInUserID);
                        return;
                    }
                }
            }
            else
            {
                 // check if notifications are set to none
                if (eventType == AMS_ConstantsBL.NOTIFY_ON_NONE)
                    return;

                 primaryKey = subscriber.SubscriberID;
                tableName = "AMS_Subscribers";
                pkFieldName = "SubscriberID_";

                // we're adding a new subscriber list for the application item - first check if it's for a datawf based item, them aside from processing the datawf based item
                // also add a notification setting for the associated major item

                if (AMS_ConstantsDO.TYPE_DATAWF == appItemEmail.DataWFType 
                    && AMS_ConstantsDO.MAJORITEM == appItemEmail.MajorMinorType)
                {
                    existapItemEmail = ApplicationItemEmail.get_New(provider);
                    existapItemEmail.ApplicationItemID_ = appItemEmail.ApplicationItemID_;
                    existapItemEmail.EventType = eventType;
                    existapItemEmail.SubscriberID_ = subscriber.SubscriberID;
                    existapItemEmail.Insert();

                    AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Added", loggedInUserID);

                    return;

                }
                else if (AMS_ConstantsDO.TYPE_DATAWF == appItemEmail.DataWFType 
                        && AMS_ConstantsDO.MINORITEM == appItemEmail.MajorMinorType)
                {
                    // get the parent major item first
                    AMS_ApplicationItem minorItem = AMS_ApplicationItem.get_Instance(provider, appItemEmail.ApplicationItemID_);

                    // The item is reloaded to confirm it is a minor item and to get ParentID.
                    if (minorItem != null && AMS_ConstantsDO.MINORITEM == minorItem.MajorMinorType)
                    {
                        // check if the majoritem has notification settings for the subscriber. This logic prevents removing the
                        // subscriber setting for datawf based major item assuming that there could be multiple associated datawf based minor items
                        // subscriber settings.
                        existapItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ParentID, subscriber.SubscriberID);

                        // if there there aren't any subscriber settings add it for the major item and eventType = 0 to prevent email notification
                        if (existapItemEmail == null)
                        {
                            existapItemEmail = ApplicationItemEmail.get_New(provider);
                            existapItemEmail.ApplicationItemID_ = minorItem.ParentID;
                            existapItemEmail.EventType = AMS_ConstantsBL.NOTIFY_ON_NONE;
                            existapItemEmail.SubscriberID_ = subscriber.SubscriberID;
                            existapItemEmail.Insert();

                            AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Added", loggedInUserID);

                        }

                        // before adding subscriber settings for the minoritem - check first if the app item already exists for the given subscriber
                        existapItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ApplicationItemID, subscriber.SubscriberID);

                        // if the subscriber doesn't exist for the minor item, add it
                        if (existapItemEmail == null)
                        {
                            existapItemEmail = ApplicationItemEmail.get_New(provider);
                            existapItemEmail.ApplicationItemID_ = minorItem.ApplicationItemID;
                            existapItemEmail.EventType = eventType;
                            existapItemEmail.SubscriberID_ = subscriber.SubscriberID;
                            existapItemEmail.Insert();

                            AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Added", loggedInUserID);

                        }
                        else
                        {
                            // if the subscriber exists, then just update the eventType for the subscriber
                            existapItemEmail.EventType = eventType;
                            existapItemEmail.Update();

                            AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Updated", loggedInUserID);
                        }
                    }
                }
            }
        }

        static public bool RemoveSubscriberItemNotification(
                AdminStudio.Data.DBProvider provider,
                string applicationID,
                string applicationItemID,
                string subscriberID,
                string loggedInUserID)
        {
            bool deleteResult = false;
            string primaryKey = string.Empty;
            string tableName = string.Empty;
            string pkFieldName = string.Empty;

            Subscriber subscriber = Subscriber.get_Instance(provider, subscriberID);
            ApplicationItemEmail appItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(provider, applicationItemID, subscriber.SubscriberID);

            if (appItemEmail != null && appItemEmail.ApplicationItemEmailID.Length > 0)
            {
                // this subscriber is an item level subscriber
                primaryKey = appItemEmail.SubscriberID_;
                tableName = "AMS_Subscribers";
                pkFieldName = "SubscriberID_";

                // update the flags for who we notify
                appItemEmail.SetNotificationFlags();

                // is this subscriber a role, rather than a person?
                GlobalSubscriberType subscriberType = (GlobalSubscriberType)appItemEmail.Subscriber.SubscriberType;

                // we never remove role-based subscribers
                if (subscriberType == GlobalSubscriberType.gstRole)
                {
                    return false;
                }

                // if we are an item for a major item, then we also have to delete the subscriber events for all the items
                // beneath us
                if (AMS_ConstantsDO.MAJORITEM == appItemEmail.MajorMinorType)
                {
                    // delete the subscriber from minor items
                    ApplicationItemEmail.RemoveSubscriberNotificationsOnMinorItems(provider, applicationID, appItemEmail.ApplicationItemID_, appItemEmail.SubscriberID_);

                    // delete app item settings for the given major item
                    appItemEmail.Delete();
                    AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Deleted", loggedInUserID);
                }
                else
                {
                    // if this app item was for a minor item, we want to set the delete flag for this subscriber as well
                    appItemEmail.Delete();
                    AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Deleted", loggedInUserID);

                    
                    // get the major parent item for this item. if the parent item has no settings for this subscriber, then we
                    // remove his settings for each item below this parent app
                    AMS_ApplicationItem minorItem = AMS_ApplicationItem.get_Instance(provider, appItemEmail.ApplicationItemID_);
                    if (minorItem.ParentID != null && minorItem.ParentID.Length > 0)
                    {
                        ApplicationItemEmail appItemEmailParent = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ParentID, appItemEmail.SubscriberID_);

                        if (appItemEmailParent != null)
                        {
                            // if subscriber settings do exist, then delete them for the major item in consideration and also delete the subscriber
                            // settings for minor items
                            ApplicationItemEmail.RemoveSubscriberNotificationsOnMinorItems(provider, applicationID, appItemEmailParent.ApplicationItemID_, appItemEmail.SubscriberID_);
                            appItemEmailParent.Delete();
                            AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Deleted", loggedInUserID);
                        }
                    }
                }

                // We need also need to make sure there are no folder overrides

                MyNotifications myNotifications = new MyNotifications(provider, loggedInUserID);


                // The deleted record's ID is still held by the object, so its folder exclusions
                // can be cleared after Delete.
                myNotifications.RemoveAppItemExclusions(appItemEmail.ApplicationItemEmailID);

                deleteResult = true;

            }
            else
            {
                // we're trying to delete a subscriber which isn't explicitly a subscriber at the item level
                // Check if subscriber exists for the parent application item level notifications
                AMS_ApplicationItem minorItem = AMS_ApplicationItem.get_Instance(provider, applicationItemID);

                if (AMS_ConstantsDO.MINORITEM == minorItem.MajorMinorType)
                {
                    ApplicationItemEmail appItemEmailParent = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ParentID, subscriberID);

                    if (appItemEmailParent != null)
                    {
                        primaryKey = appItemEmailParent.SubscriberID_;
                        tableName = "AMS_Subscribers";
                        pkFieldName = "SubscriberID_";

                        appItemEmailParent.SetNotificationFlags();

                        // if subscriber settings do exist, then delete them for the major item in consideration and also delete the subscriber
                        // settings for minor items
                        ApplicationItemEmail.RemoveSubscriberNotificationsOnMinorItems(provider, applicationID, appItemEmailParent.ApplicationItemID_, appItemEmailParent.SubscriberID_);
                        AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Deleted", loggedInUserID);

                        MyNotifications myNotifications = new MyNotifications(provider, loggedInUserID);


                        myNotifications.RemoveAppItemExclusions(appItemEmailParent.ApplicationItemEmailID);

                        appItemEmailParent.Delete();
                        AddAuditTrail(provider, primaryKey, tableName, pkFieldName, "Application Item Notifications Deleted", loggedInUserID);

                        deleteResult = true;

                    }
                }
            }

            // This is true only when a record was deleted.
            return deleteResult;
        }


        /// <summary>
        /// Returns list of email adresses from the subscribers who are required to receive notification for the supplied event(s).
        /// </summary>
        static public ArrayList get_NotificationEmailAddresses(AdminStudio.Data.DBProvider provider, string applicationID, string minorItemID, int eventType)
        {
            AMS_ApplicationItem minorItem = AMS_ApplicationItem.get_WFMinor_For_Application(provider, applicationID, minorItemID);

            // An unknown minor item, or one with no parent, yields an empty list rather than null.
            if (minorItem == null)
            {
                return new ArrayList();
            }

            if (minorItem.ParentID.Length <= 0)
            {
                return new ArrayList();
            }

            // Addresses are keys, so duplicates from several subscribers collapse to one entry.
            // Hashtable string keys compare case-sensitively, so the same address in different
            // case is kept twice.
            Hashtable hashtableEmailAddress = new Hashtable();

            // start with the email addresses of the users with edit privileges
            AMS_Application amsApplication = AMS_Application.get_Instance(provider, applicationID);
            MinorWorkflowItem mwItem = new MinorWorkflowItem(provider, minorItemID);

            hashtableEmailAddress = mwItem.GetUsersEmailAddressWithEditPriveleges(applicationID, amsApplication.ContractID);

            // get dictionary of roles assigned to users for this application
            Hashtable hashtableAssignedUsers = mwItem.GetAssignedUsersAndRoles(applicationID);

            // retrieve all application item email info   
            foreach (ApplicationItemEmail appItemEmail in ApplicationItemEmail.get_All_For_ApplicationItem(provider, minorItem.ParentID))
            {
                // try and look up an override for the minor workflow
                string subscriberID = appItemEmail.SubscriberID_;
                int overrideEventType = 0;
                // A minor-item record for the same subscriber replaces the parent's mask entirely
                // rather than adding to it. For example, with a parent mask of 0x8, a minor mask
                // of 0x1 and a requested eventType of 0x8, the test gives 0x1 & 0x8 = 0, so no
                // address is added.
                ApplicationItemEmail ai = ApplicationItemEmail.get_Instance_For_Subscriber(provider, minorItem.ApplicationItemID, subscriberID);

                if (ai != null)
                {
                    // use the event type for this app item
                    overrideEventType = ai.EventType;
                }
                else
                {
                    // else - use the event type for the parent app
                    overrideEventType = appItemEmail.EventType;
                }

                // test subscribers with eventtype override
                if ((overrideEventType & eventType) > 0)
                {
                    Subscriber subscriber = appItemEmail.Subscriber;

                    switch (subscriber.SubscriberType)
                    {
                        case GlobalSubscriberType.gstRole:
                            Role role = new Role(provider, subscriber.RoleID_);

                            // if there is an assigned user for this role, get the email address for that user and add it to collection
                            // else if there is no assigned user, get the email addreses for the role
                            if (hashtableAssignedUsers.ContainsKey(role.RoleID))
                            {
                                string emailAddress = mwItem.GetUserEmailAddress(hashtableAssignedUsers[role.RoleID].ToString());

                                if (!string.IsNullOrEmpty(emailAddress) && !hashtableEmailAddress.ContainsKey(emailAddress))
                                {
                                    hashtableEmailAddress.Add(emailAddress, emailAddress);
                                }
                            }
                            else
                            {
                                ArrayList emailAddresses = role.GetEmailAddress();

                                if (emailAddresses != null)
                                {
                                    foreach (string emailAdd in emailAddresses)
                                    {
                                        if (!hashtableEmailAddress.ContainsKey(emailAdd))
                                        {
                                            hashtableEmailAddress.Add(emailAdd, emailAdd);
                                        }
                                    }
                                }
                            }
                           
                            break;

                        case GlobalSubscriberType.gstPerson:
                        case GlobalSubscriberType.gstGroup :
                            string personID = subscriber.PersonID_;

                            Person person = new Person(provider, personID);

                            if (person != null)
                            {
                                // A group contributes addresses only through its directory
                                // members, and only when both the directory service ID and the
                                // distinguished name are set. Otherwise it adds nothing.
                                if (person.IsGroup)
                                {
                                    if ((person.DirectoryServiceID != null) && (person.DirectoryServiceID.Length > 0)
                                        && (person.DistinguishedName != null) && (person.DistinguishedName.Length > 0)
                                        )
                                    {
                                        LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(provider, person.DirectoryServiceID));
                                        ArrayList emailAddresses = ldapUtil.GetEmailAddressesOfGroupMembers(person.DistinguishedName);

                                        if (emailAddresses != null)
                                        {
                                            foreach (string emailAdd in emailAddresses)
                                            {
                                                if (!hashtableEmailAddress.ContainsKey(emailAdd))
                                                {
                                                    hashtableEmailAddress.Add(emailAdd, emailAdd);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if ((person.Email != null) && (person.Email.Length > 0))
                                    {
                                        string emailAdd = person.Email;
                                        if (hashtableEmailAddress.ContainsKey(emailAdd) == false)
                                        {
                                            hashtableEmailAddress.Add(emailAdd, emailAdd);
                                        }
                                    }
                                }  
                            }

                            break;

                        case GlobalSubscriberType.gstExternal :
                            
                            string emailAddressListID = subscriber.ExternalEmailID_;

                            EmailRepository emailRepository = EmailRepository.get_Instance(provider, emailAddressListID);
                            if (emailRepository != null)
                            {
                                // Blank or whitespace-only external addresses are skipped.
                                if (emailRepository.ExternalEmailAddress == null || emailRepository.ExternalEmailAddress.Trim().Length == 0)
                                {
                                    break;
                                }

                                string emailAdd = emailRepository.ExternalEmailAddress;
                                if (emailAdd != null && emailAdd.Length > 0)
                                {
                                    if (hashtableEmailAddress.ContainsKey(emailAdd) == false)
                                    {
                                        hashtableEmailAddress.Add(emailAdd, emailAdd);
                                    }
                                }
                            }

                            break;
                    }
                }
            }

            ArrayList arrayOfEmailAddress = new ArrayList();

            // Addresses come out in hash order, not in the order they were found.
            IDictionaryEnumerator iDict = hashtableEmailAddress.GetEnumerator();
            while (iDict.MoveNext())
            {
                arrayOfEmailAddress.Add(iDict.Key.ToString());
            }

            return arrayOfEmailAddress;
        }

        private static void AddAuditTrail(AdminStudio.Data.DBProvider provider, string primaryKey, string tableName, string pkFieldName, string action, string loggedInUserID)
        {
            // The subscriber ID is passed as the key for both key arguments. The action text is
            // stored as the comment.
            AuditTrail atDO = new AuditTrail(provider, AuditTypeCode.FielsChanged, primaryKey, primaryKey, loggedInUserID);
            atDO.AuditField = pkFieldName;
            atDO.AuditTable = tableName;
            atDO.Comment = action;
            atDO.Update(true);
        }
    }
}
