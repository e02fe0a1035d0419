/*
 * Saves role- and person-level permission and notification settings for template items, and copies
 * each change to the matching rows of every contract built from the template. JSON arrives through
 * UpdatePermissions or UpdateNotification and is parsed into a dictionary of entries keyed by role
 * or person id. Each entry is then compared with the stored major-item value and written as a
 * minor-item override in AMS_TemplateRole, either by insert, update or delete. After each
 * template-level write, the same values are pushed to AMS_ItemRole or AMS_ProjectEmails with
 * per-contract loops or joined SQL updates. The shared state is the DBProvider and the current
 * user, whose company id is passed down with role entries.
 */
using System;
using System.Collections.Generic;
using AdminStudio.Data;
using AdminStudio.Data.Model.RelationalObjects;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using WFM.DataService.PersistenceHelper;
using WFM.Data;
using System.Data;
using System.Text;
using AdminStudio.Data.RelationalObjects;


namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Instances are bound to one provider and user at construction, and every public method works
    /// through that provider, so a single instance should serve only one user context.
    /// </summary>
    public class PersistsTemplatePermission
    {
        /// <summary>
        /// All ORM lookups, scalar queries and raw SQL statements in this class go through this
        /// provider.
        /// </summary>
        DBProvider dbProvider;
        /// <summary>
        /// Only CompanyId is read from the user, and it is passed down as the company id for role
        /// entries.
        /// </summary>
        WFMUser CurrentUser;
        public PersistsTemplatePermission(DBProvider provider, WFMUser currentUser)
        {
            dbProvider = provider;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null value comes back as null, and string.Format then writes
        /// it as an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Applies one permission per role key from the JSON to a major or minor item. It always
        /// returns true, whatever was written. For source types S and E, entries flagged as not
        /// inherited ignore the JSON value and reuse the major item's stored permission instead.
        /// </summary>
        public bool UpdatePermissions(string jsonValue,string TemplateID,string WFMajorItemID,string ObjectId,string sourceType)
        {
            // The dictionary keys are role ids, and each key is passed as the role argument to
            // UpdatePermission.
            var Newpermissions = TemplateUtill.GetPermissionsObj<TemplateObjectPermission>(jsonValue);
            // This value is overwritten before it is read, because it is only used inside the
            // non-inherited branch below.
            int permission = (int)WFMEnums.PermissionStatus.UIModelNnotify;
            char UIModelvalue;
            foreach (var item in Newpermissions)
            {
                // WFMajorItemID is reassigned inside the loop, so a replacement made for the first
                // entry stays in effect for every later entry.
                if (sourceType == "P" || sourceType == "D")
                {
                    WFMajorItemID = ObjectId;
                }
                // An all-zero GUID string stands for no major item, and in that case the template
                // itself is used as the major item.
                if (WFMajorItemID==Guid.Empty.ToString())
                    {
                        WFMajorItemID = TemplateID;
                    }

                // Only the first character of the permission text is used, and downstream code
                // understands only W, R and N.
                UIModelvalue = item.Value.GetPermission()[0];
                if (sourceType == "S" || sourceType == "E")
                {
                    if (item.Value.inHerit==false)
                    {
                        // For a non-inherited S or E entry the stored major permission wins.
                        // HavePermission maps back to W, HaveNoPermission maps to R, and anything
                        // else maps to N, so reading from the database and writing back gives the
                        // same letter.
                        permission = this.GetItemPermission(TemplateID, WFMajorItemID, item.Key);
                        UIModelvalue = permission == (int)WFMEnums.PermissionStatus.HavePermission ? 'W' : permission == (int)WFMEnums.PermissionStatus.HaveNoPermission ? 'R' : 'N';
                    }
                }
                UpdatePermission(TemplateID, WFMajorItemID, ObjectId, item.Key, this.CurrentUser.CompanyId, UIModelvalue, sourceType);
            }
            return true;
        }


        /// <summary>
        /// Reconciles one role's permission on a minor item, given as objectId, against its major
        /// item. An override row is created or updated when the permission differs from the major.
        /// When the permission and notification both match the major, the override row is removed.
        /// With no objectId, the major row itself is updated.
        /// </summary>
        private void UpdatePermission(string strTemplateid, string strMajorId, string objectId, string StrRoleid, string strCompanyId, char permission, string sourceType)
        {
            int availibilty = (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable;
            int myPermission = (int)WFMEnums.PermissionStatus.HaveNoPermission;
            int UIPermission = (int)WFMEnums.PermissionStatus.HaveNoPermission;
            // A non-empty objectId means a minor item is being edited. Otherwise control falls
            // through to the major-only branch at the end.
            if (objectId.Length > 0)
            {
                
                // The three ifs map W, R and N to enum values. Any other character leaves the
                // HaveNoPermission default in place.
                if (permission.ToString().Equals("W")) { UIPermission = (int)WFMEnums.PermissionStatus.HavePermission; }
                if (permission.ToString().Equals("R")) { UIPermission = (int)WFMEnums.PermissionStatus.HaveNoPermission; }
                if (permission.ToString().Equals("N")) { UIPermission = (int)WFMEnums.PermissionStatus.UIModelNnotify; }
                myPermission = GetItemPermission(strTemplateid, strMajorId, StrRoleid); //get major permission from Database           
                // This is a row count and not a lookup, so it equals an availability status only
                // when the count matches that enum's numeric value. Any other count matches
                // neither branch below.
                availibilty = CheckForMajorMinorAvailability(objectId, strTemplateid, StrRoleid); //check  whether Minor is Available         

                if (UIPermission != myPermission)
                {
                    // No override row exists yet, so SetTemplatePermission inserts one for the
                    // minor item with override set to true and copies it to each contract.
                    if (availibilty == (int)WFMEnums.MajorMinorAvailibilityStatus.Minornotavailable)
                    {
                        SetTemplatePermission(strTemplateid, strMajorId, objectId, StrRoleid, strCompanyId, true, permission, sourceType); // set Onlty Minor
                        return;
                    }
                    else
                    {
                        // An override row already exists, so its permission is changed in place
                        // before the SQL below reads it. The row must be updated first, because
                        // the join copies t2.Permission from AMS_TemplateRole.
                        TemplateRole newRole = TemplateRole.get_Instance_By_ItemID(dbProvider, objectId, StrRoleid, strTemplateid);
                        newRole.Permission = permission;
                        newRole.Update();
                        string strSql = string.Empty;
                        // Copies the new permission from the template-role row onto every
                        // AMS_ItemRole row with the same role and item whose contract exists,
                        // filtered by template, role and item.
                        strSql = string.Format("update t1 set [Permission]=t2.Permission from " +
                                    "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                    "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                    "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                    EscapeSql(strTemplateid), EscapeSql(StrRoleid), EscapeSql(objectId));
                        dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                    }
                }
                else //permission is same so check what about notification 
                {
                    // The first call reads the major item's notification and the second reads the
                    // minor item's, so the two can be compared below.
                    int UINotification = GetItemNotification(strTemplateid, strMajorId, StrRoleid);
                    int myNotification = GetItemNotification(strTemplateid, objectId, StrRoleid);

                    // When the permission equals the major's and no override row exists, nothing
                    // is written, because the minor item already inherits from the major.
                    if (availibilty == (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable)
                    {
                        // When permission and notification both match the major, the override adds
                        // nothing. It is deleted from the template and from each contract, so the
                        // minor item falls back to the major.
                        if (UINotification == myNotification)
                        {
                            TemplateRole.get_Instance_By_ItemID(dbProvider, objectId, StrRoleid, strTemplateid).Delete(); ;
                            IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, strTemplateid);
                            foreach (var contract in contracts)
                            {
                                ItemRole itemRole = ItemRole.get_Instance_For_Role(dbProvider, contract.ContractID, objectId, StrRoleid);
                                // A contract may have no item-role row for this item and role, so
                                // only rows that exist are deleted.
                                if (itemRole != null) itemRole.Delete();
                            }
                            //If Both Available And Notification Is same delete both
                        }
                        else
                        {
                            // The notification still differs from the major, so the override row
                            // stays and only its permission is refreshed and pushed to the
                            // contract rows.
                            TemplateRole newRole = TemplateRole.get_Instance_By_ItemID(dbProvider, objectId, StrRoleid, strTemplateid);
                            newRole.Permission = permission;
                            newRole.Update();
                            string strSql = string.Empty;
                            strSql = string.Format("update t1 set [Permission]=t2.Permission from " +
                                                   "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                                   "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                                   "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                                   EscapeSql(strTemplateid), EscapeSql(StrRoleid), EscapeSql(objectId));
                            dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                            return;
                        }


                    }


                }
            }
            else if (strMajorId.Length > 0)
            {
                // With no minor item, the major item's own role row takes the new permission, and
                // the same join copies it to the contract item-role rows.
                TemplateRole newRole = TemplateRole.get_Instance_By_ItemID(dbProvider, strMajorId, StrRoleid, strTemplateid);
                newRole.Permission = permission;
                newRole.Update();
                string strSql = string.Empty;
                strSql = string.Format("update t1 set [Permission]=t2.Permission from " +
                                       "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                       "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                       "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                       EscapeSql(strTemplateid), EscapeSql(StrRoleid), EscapeSql(strMajorId));
                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
            }
        }

        /// <summary>
        /// Inserts a new template-role row for one role, on the minor item when minorId is
        /// non-empty and override is set, otherwise on the major item. It then creates or updates
        /// the matching AMS_ItemRole row in each contract of the template, so template and
        /// contracts carry the same values.
        /// </summary>
        private void SetTemplatePermission(string templateID, string majorId, string minorId, string roleId, string companyId, bool overrideparam, char overridepermission, string sourceType)
        {
            TemplateRole newitem = null;
            int MajorMinorType = 1;         
            // Maps the source type to two stored codes: Document gives 1 and 1, WorkFlow gives 1
            // and 2, Pod gives 2 and 2, and Event gives 2 and 1, as MajorMinorType and DataWFType.
            // A type not listed keeps 1 and 0.
            WFMEnums.TemplateObjectType curEnum = WFMEnums.GetEnumfor(sourceType);
            int DataWFType = 0;
            switch (curEnum)
            {
                case WFMEnums.TemplateObjectType.Documnet:
                    MajorMinorType = 1;
                    DataWFType = 1; 
                    break;            
                case WFMEnums.TemplateObjectType.WorkFlow:
                    MajorMinorType = 1;
                    DataWFType = 2;
                    break;
                case WFMEnums.TemplateObjectType.Pod:
                    MajorMinorType = 2;
                    DataWFType = 2;
                    break;
                case WFMEnums.TemplateObjectType.Event:
                    MajorMinorType = 2;
                    DataWFType = 1; 
                    break;
               
            }
            // The single & evaluates both operands, so minorId must not be null even when override
            // is false.
            if (minorId.Length > 0 & overrideparam)
            {
                newitem = TemplateRole.get_New(dbProvider);
                newitem.ItemID = minorId;
                newitem.TemplateID = templateID;
                newitem.RoleID = roleId;
                newitem.MajorMinorType = MajorMinorType;
                newitem.DataWFType = DataWFType;
                newitem.Permission = overridepermission;
                // New rows from this method start with event type 0, which is the notification
                // value copied to each contract below.
                newitem.EventType = 0;
                newitem.Insert();
            }
            else if (majorId.Length > 0)
            {
                newitem = TemplateRole.get_New(dbProvider);
                newitem.ItemID = majorId;
                newitem.TemplateID = templateID;
                newitem.RoleID = roleId;
                newitem.Permission = overridepermission;
                newitem.MajorMinorType = MajorMinorType;
                newitem.DataWFType = DataWFType;
                newitem.EventType = 0;
                newitem.Insert();
            }
            // When both ids are empty, nothing is inserted and the contract loop is skipped.
            if (newitem != null)
            {
                IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, templateID);
                foreach (var contract in contracts)
                {
                    // Existing item-role rows are updated rather than inserted, so calling this
                    // again for the same item and role does not duplicate contract rows.
                    ItemRole thisRole = ItemRole.get_Instance_For_Role(dbProvider, contract.ContractID, newitem.ItemID, newitem.RoleID); ;
                    if (thisRole == null)
                    {
                        thisRole = ItemRole.get_New(dbProvider);
                        // A new row gets a fresh id from the provider, and the stored permission
                        // character is written as a one-character string.
                        thisRole.ItemRoleID = dbProvider.GetNewID().ToString();                     
                        thisRole.ItemID = newitem.ItemID;
                        thisRole.RoleID = newitem.RoleID;
                        thisRole.ContractID = contract.ContractID;
                        thisRole.Permission = newitem.Permission.ToString();
                        thisRole.EventType = newitem.EventType;
                        thisRole.MajorMinorType = newitem.MajorMinorType;
                        thisRole.DataWFType = newitem.DataWFType;
                        thisRole.Insert();
                    } 
                    else
                    {
                        thisRole.ItemID = newitem.ItemID;
                        thisRole.RoleID = newitem.RoleID;
                        thisRole.ContractID = contract.ContractID;
                        thisRole.Permission = newitem.Permission.ToString();
                        thisRole.EventType = newitem.EventType;
                        thisRole.MajorMinorType = newitem.MajorMinorType;
                        thisRole.DataWFType = newitem.DataWFType;
                        thisRole.Update();
                    }
                 }
            }
        }

        /// <summary>
        /// Returns how many AMS_TemplateRole rows exist for the item, template and role. The caller
        /// compares this count directly with MajorMinorAvailibilityStatus values.
        /// </summary>
        private int CheckForMajorMinorAvailability(string itemID, string templateID, string roleID)
        {
            string strSql = string.Format("select count(*) from ams_templaterole where itemid='{0}' and templateid='{1}' and roleid='{2}'", EscapeSql(itemID), EscapeSql(templateID), EscapeSql(roleID));
            return Convert.ToInt32(dbProvider.ExecuteScalar(System.Data.CommandType.Text, strSql));
        }

        /// <summary>
        /// Reads the stored permission character and converts it to a PermissionStatus value: W
        /// becomes HavePermission and N becomes UIModelNnotify. R, or any other character, becomes
        /// HaveNoPermission.
        /// </summary>
        private int GetItemPermission(string templateID, string itemId, string roleId)
        {
            int forReturn = (int)WFMEnums.PermissionStatus.HaveNoPermission;
            char permission = TemplateRole.GetItemPermission(dbProvider, templateID, itemId, roleId);

            if (permission == 'W') { forReturn = (int)WFMEnums.PermissionStatus.HavePermission; }
            if (permission == 'R') { forReturn = (int)WFMEnums.PermissionStatus.HaveNoPermission; }
            if (permission == 'N') { forReturn = (int)WFMEnums.PermissionStatus.UIModelNnotify; }

            return forReturn;
        }

        /// <summary>
        /// Returns the effective permission for a role. It uses the minor item's row when its count
        /// matches BothAvailable and falls back to the major item otherwise. It returns -1 when
        /// both ids are empty.
        /// </summary>
        private int ReadTemplatePermission (string templateID, string majorId, string minorId, string roleId)
        {
            int permission = -1;
            if (minorId.Length > 0)
            {
                if (CheckForMajorMinorAvailability(minorId, templateID, roleId) == (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable)
               {
                   permission = this.GetItemPermission(templateID, minorId, roleId);   
               }
                else if (majorId.Length > 0)
                {
                    permission = this.GetItemPermission(templateID,majorId, roleId);
                 }
            }
            else if (majorId.Length > 0)
                {
                    permission = this.GetItemPermission(templateID, majorId, roleId);
                }
            return permission;
    }

        /// <summary>
        /// Returns the stored notification, or event type, as an int for the given item and role,
        /// straight from TemplateRole.
        /// </summary>
        private int GetItemNotification(string tempId, string itemid, string roleid)
        {
            return TemplateRole.GetItemNotification(dbProvider, tempId, itemid, roleid);
        }

        /// <summary>
        /// Entry point for notification changes. The JSON holds one entry per role or person. Role
        /// entries go through the private role overload, and person entries update the person's
        /// rows, after an optional preferred-role update for pods.
        /// </summary>
        public void UpdateNotification(string Jsonnotificaiton,string templateid,string majorid,string minorid, string sourceType, string preferredRole)
        {
            // For source type P the incoming minor id is treated as the major item, and the minor
            // id is cleared, so the later calls see a major-only edit.
            if (sourceType == "P")
            {
                majorid = minorid;
                minorid = string.Empty;
            }

            Dictionary<string, TemplateObjectPermission> notificationObj = TemplateUtill.GetPermissionsObj<TemplateObjectPermission>(Jsonnotificaiton);
            // For pods, the minor item's preferred role to notify is stored first. A value of "0"
            // is stored as the all-zero GUID.
            if (WFMEnums.GetEnumfor(sourceType) == WFMEnums.TemplateObjectType.Pod )
            {
                string strSql = @"Update AMS_WFMinorItemTpl set [PreferredRoleToNotify]='{0}' where WFMinorItemID='{1}'";
                strSql = string.Format(strSql, EscapeSql(preferredRole =="0" ? Guid.Empty.ToString() : preferredRole), EscapeSql(minorid));
                            
                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);

            }

            foreach (var item in notificationObj)
            {

                // Entries whose IsPersonPermission is anything other than 1 are treated as roles,
                // and their key is passed as the role id.
                if (item.Value.IsPersonPermission != 1)
                {
                    this.UpdateNotification(templateid, majorid, minorid, this.CurrentUser.CompanyId, item.Key, item.Value, sourceType);
                }
                else
                {
                    // For S person entries, the lock flag sets the MajorMinorType of the person's
                    // row on the minor item, 1 when locked and 2 when not, before the notification
                    // update below.
                    if (sourceType == "S")
                    {
                        string sql = string.Empty;
                        if (item.Value.isLocked)
                        {
                             sql = string.Format("update AMS_TemplateRole set MajorMinorType= 1 from " +
                                    " AMS_TemplateRole t2 " +
                                " where t2.TemplateID = '{0}' and t2.PersonID_ = '{1}' and t2.ItemID = '{2}'",
                                   EscapeSql(templateid), EscapeSql(item.Key), EscapeSql(minorid));
                        }
                        else
                        {
                            sql = string.Format("update AMS_TemplateRole set MajorMinorType= 2 from " +
                                    " AMS_TemplateRole t2 " +
                                    " where t2.TemplateID = '{0}' and t2.PersonID_ = '{1}' and t2.ItemID = '{2}'",
                                   EscapeSql(templateid), EscapeSql(item.Key), EscapeSql(minorid));
                        }
                        dbProvider.ExecuteNonQuery(CommandType.Text, sql);
                    }                    
                    this.UpdateUserNotification(templateid, majorid, minorid, item.Key, item.Value.NotificationEvent);
                }
            }
        }

        /// <summary>
        /// Creates missing person-level rows with W permission and the given event type, first for
        /// each minor item of the major item and then for the major item itself. Each new row is
        /// copied into AMS_ItemRole for every contract of the template.
        /// </summary>
        private void InsertNotificationforUser(string UserTemplateID, string UserMajorID, string UserMinorID, string PersonID, int notification)
        {
            int itemAvailable = 0;            
            int MajorMinorType = 0;
            int DataWFType = 0;
            if (UserTemplateID.Length > 0)
            {
                // The single | evaluates both lengths, so both ids must be non-null. UserMinorID
                // only gates this branch, because the loop walks every minor item under
                // UserMajorID.
                if (UserMajorID.Length > 0 | UserMinorID.Length > 0)
                {
                    char permission = 'W';
                    System.Collections.IList minorItems = WFMinorItemTpl.get_All_In_MajorItem(dbProvider, UserMajorID);
                    if (minorItems.Count != 0)
                    {
                             foreach (WFMinorItemTpl itemTpl in minorItems)
                            {
                                // Minor items that already have a row for this person are skipped,
                                // so repeated calls insert only what is still missing.
                                if (TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, itemTpl.WFMinorItemID, PersonID, UserTemplateID) == null) //item is not avaiblable
                                {
                                   itemAvailable = 0;
                                }
                                else
                                {
                                    itemAvailable = 1;
                                }
                                if (itemAvailable == 0)
                                {
                                    // Minor rows are written with MajorMinorType 2 and DataWFType
                                    // 1.
                                    DataWFType = 1;
                                    MajorMinorType = 2;
                                    TemplateRole newRole = TemplateRole.get_New(dbProvider);
                                    newRole.ItemID = itemTpl.WFMinorItemID;
                                    newRole.TemplateID = UserTemplateID;
                                    newRole.PersonID_ = PersonID;
                                    newRole.Permission = permission;
                                    newRole.DataWFType = DataWFType;
                                    newRole.MajorMinorType = MajorMinorType;
                                    newRole.EventType = notification;
                                    newRole.Insert();

                                    IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, UserTemplateID);
                                    foreach (var contract in contracts)
                                    {
                                        // The contract row is built by INSERT ... SELECT from the
                                        // template-role row just inserted, so that insert must
                                        // come first or nothing is copied.
                                        var insertSqlItemRole = new StringBuilder();
                                        insertSqlItemRole.AppendFormat("INSERT INTO AMS_ItemRole(ContractID,ItemID,MajorMinorType,DataWFType,Permission,EventType,PersonID_) ");
                                        insertSqlItemRole.AppendFormat("SELECT '{0}', ItemID, MajorMinorType, DataWFType, Permission, EventType, PersonID_ FROM AMS_TemplateRole ",
                                        contract.ContractID);
                                        insertSqlItemRole.AppendFormat("WHERE TemplateID='{0}' and PersonID_='{1}' and ItemID='{2}'",
                                        EscapeSql(UserTemplateID), EscapeSql(PersonID), EscapeSql(itemTpl.WFMinorItemID));
                                        dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertSqlItemRole.ToString());

                                    }
                                }
                            }
                    }                  
                                // After the minor items, the major item gets its own row, with
                                // MajorMinorType 1, if the person has none.
                                if ((TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, UserMajorID, PersonID, UserTemplateID) == null)) //item is not avaiblable
                                {
                                   itemAvailable = 0;
                                }
                                else
                                {
                                    itemAvailable = 1;
                                }
                                if (itemAvailable == 0)
                                {
                                        MajorMinorType = 1;
                                        DataWFType = 1;
                                        TemplateRole newRole = TemplateRole.get_New(dbProvider);
                                        newRole.ItemID = UserMajorID;
                                        newRole.TemplateID = UserTemplateID;
                                        newRole.PersonID_ = PersonID;
                                        newRole.Permission = permission;
                                        newRole.DataWFType = DataWFType;
                                        newRole.MajorMinorType = MajorMinorType;
                                        newRole.EventType = notification;
                                        newRole.Insert();

                                        IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, UserTemplateID);
                                        foreach (var contract in contracts)
                                        {
                                            var insertSqlItemRole = new StringBuilder();
                                            insertSqlItemRole.AppendFormat("INSERT INTO AMS_ItemRole(ContractID,ItemID,MajorMinorType,DataWFType,Permission,EventType,PersonID_) ");
                                            insertSqlItemRole.AppendFormat("SELECT '{0}', ItemID, MajorMinorType, DataWFType, Permission, EventType, PersonID_ FROM AMS_TemplateRole ",
                                            contract.ContractID);
                                            insertSqlItemRole.AppendFormat("WHERE TemplateID='{0}' and PersonID_='{1}' and ItemID='{2}'",
                                            EscapeSql(UserTemplateID), EscapeSql(PersonID), EscapeSql(UserMajorID));
                                        dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertSqlItemRole.ToString());

                                        }
                                        // Both the insert path and the already-present path return
                                        // here, so the root email section below runs only when the
                                        // template id is empty or both item ids are empty.
                                        return;
                        }
                        else
                        {
                            return;
                        }
                    }               
                }

           // Root record path: adds a template email for the person and copies it to each
           // contract's AMS_ProjectEmails, unless the person already has one.
           if (TemplateEmail.get_Instance_By_PersonID(dbProvider,PersonID,UserTemplateID) == null) //Update Root Records
           {
               TemplateEmail insertRootEmail = TemplateEmail.get_New(dbProvider);
               insertRootEmail.TemplateID_ = UserTemplateID;
               insertRootEmail.EventType = notification;
               insertRootEmail.PersonID_ = PersonID;
               insertRootEmail.Insert();

               IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, UserTemplateID);
               foreach (var contract in contracts)
               {
                   var insertSql = new StringBuilder();
                   insertSql.AppendFormat("INSERT INTO AMS_ProjectEmails(ContractID_,EventType,PersonID_) ");
                   insertSql.AppendFormat("SELECT '{0}', EventType, PersonID_ FROM AMS_TemplateEmails ", contract.ContractID);
                   insertSql.AppendFormat("WHERE TemplateID_='{0}' and PersonID_='{1}'", EscapeSql(UserTemplateID), EscapeSql(PersonID));

                   dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertSql.ToString());
               }
           }
           else
           {
               return;             
           }
        }

        /// <summary>
        /// Sets a person's notification on a minor item, or on every minor item under a major plus
        /// the major itself. A missing row is created through InsertNotificationforUser, and an
        /// existing row has its event type changed and copied to the contract item-role rows. It
        /// does nothing when majorid is empty.
        /// </summary>
        public void UpdateUserNotification(string templateid, string majorid, string minorid, string PersonId, int notification)
        {
            int itemAvailable = 0;           
            string strSql = string.Empty;
                    // Both ids given means a single minor item. When its row is missing,
                    // InsertNotificationforUser also adds any missing rows for the other minor
                    // items and the major.
                    if (majorid.Length > 0 && minorid.Length > 0)
                    {
                        if (TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, minorid, PersonId, templateid) == null) //item is not avaiblable
                           {
                               itemAvailable = 0;
                           }
                           else
                           {
                               itemAvailable = 1;
                           }
                           if (itemAvailable == 0)
                           {
                               this.InsertNotificationforUser(templateid, majorid, minorid, PersonId, notification);
                           }
                           else if (itemAvailable == 1)
                           {
                            TemplateRole newRole = TemplateRole.get_Instance_By_PersonID(dbProvider, minorid, PersonId, templateid);
                            newRole.EventType = notification;
                            newRole.Update();
                            strSql = string.Empty;
                            // Copies event type and permission from the person's template row to
                            // contract item-role rows that match by person and item, filtered by
                            // template, person and item.
                            strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                                   "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.PersonID_ = t2.PersonID_ and t1.ItemID =t2.ItemID " +
                                                   "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                                   "where t2.TemplateID='{0}' and t2.PersonID_='{1}' and t2.ItemID='{2}'",
                                                   EscapeSql(templateid), EscapeSql(PersonId), EscapeSql(minorid));

                            dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                        }
                    }
                    // Major-only case. For example, with minors A and B both missing, the call for
                    // A inserts rows for A, B and the major. B is then found and updated, and the
                    // major is found and updated.
                    if (majorid.Length > 0 && minorid.Length == 0)
                    {
                        System.Collections.IList minorItems = WFMinorItemTpl.get_All_In_MajorItem(dbProvider, majorid);
                        if (minorItems.Count != 0)
                        {
                            foreach (WFMinorItemTpl itemTpl in minorItems)
                            {
                                if (TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, itemTpl.WFMinorItemID, PersonId, templateid) == null) //item is not available
                                {
                                    itemAvailable = 0;
                                }
                                else
                                {
                                    itemAvailable = 1;
                                }
                                if (itemAvailable == 0)
                                {
                                    this.InsertNotificationforUser(templateid, majorid, itemTpl.WFMinorItemID, PersonId, notification);
                                }
                                else if (itemAvailable == 1)
                                {
                                    TemplateRole newRole = TemplateRole.get_Instance_By_PersonID(dbProvider, itemTpl.WFMinorItemID, PersonId, templateid);
                                    newRole.EventType = notification;
                                    newRole.Update();

                                    strSql = string.Empty;
                                    strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                                           "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.PersonID_ = t2.PersonID_ and t1.ItemID =t2.ItemID " +
                                                           "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                                           "where t2.TemplateID='{0}' and t2.PersonID_='{1}' and t2.ItemID='{2}'",
                                                           EscapeSql(templateid), EscapeSql(PersonId), EscapeSql(itemTpl.WFMinorItemID));

                                    dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                                }
                            }
                        }

                        // The major item is handled after its minors, and a missing major row is
                        // created through InsertNotificationforUser with an empty minor id.
                        if (TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, majorid, PersonId, templateid) == null) //item is not available
                        {
                            itemAvailable = 0;
                        }
                        else
                        {
                            itemAvailable = 1;
                        }
                        if (itemAvailable == 0)
                        {
                            this.InsertNotificationforUser( templateid, majorid, string.Empty, PersonId, notification);
                            return;
                        }
                        else if (itemAvailable == 1)
                        {
                            TemplateRole majorRole = TemplateRole.get_Instance_By_PersonID(dbProvider, majorid, PersonId, templateid);
                            majorRole.EventType = notification;
                            majorRole.Update();
                            strSql = string.Empty;
                            strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                                   "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.PersonID_ = t2.PersonID_ and t1.ItemID =t2.ItemID " +
                                                   "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                                   "where t2.TemplateID='{0}' and t2.PersonID_='{1}' and t2.ItemID='{2}'",
                                                   EscapeSql(templateid), EscapeSql(PersonId), EscapeSql(majorid));

                            dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                        }
                    }
               
        }

        /// <summary>
        /// Role-level adapter. For S and E entries not marked as inherited, it replaces the entry's
        /// NotificationEvent with the major item's stored notification. This changes the object
        /// passed in, and the shared overload then writes the value.
        /// </summary>
        private void UpdateNotification(string templateid, string majorid, string minorid,string companyID, string roleid, TemplateObjectPermission notificationObj, string sourceType)
        {
            if (sourceType=="S" || sourceType == "E")
            {
                if (notificationObj.inHerit == false)
                {
                    int notification = Convert.ToInt32(GetItemNotification(templateid, majorid, roleid));
                    notificationObj.NotificationEvent = notification;
                }
            }
            this.UpdateNotification(templateid, majorid, minorid, roleid, companyID, notificationObj.NotificationEvent);
        }

        /// <summary>
        /// Reconciles a role's notification on a minor item against its major item. This mirrors
        /// UpdatePermission, with the roles of permission and notification swapped. The method
        /// inserts an override when the value differs from the major and no row exists, and updates
        /// the row when one does. It deletes the override when both notification and permission
        /// match the major. With no minor item, the major row is updated directly.
        /// </summary>
        public void UpdateNotification(string templateid, string majorid, string minorid, string roleid, string companyID, int notification)
        {
            string strSql = string.Empty;
            int availibilty = (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable;

            // Stays 0 when majorid is empty, so any non-zero notification then counts as different
            // from the major.
            int myNotificationMajor = 0;           
            if (majorid.Length > 0)
            {
                myNotificationMajor = (int)(GetItemNotification(templateid, majorid, roleid));

            }

            if (minorid.Length > 0)
            {
                // Unlike the count-based check, this uses a row lookup and returns only
                // Minornotavailable or BothAvailable.
                availibilty = CheckMajorMinorAvailability(minorid, templateid, roleid);
                if (myNotificationMajor != notification)
                {
                    // The major's permission character is read so that a newly inserted minor
                    // override keeps the major permission while changing only the notification.
                    char tempPermission = TemplateRole.GetItemPermission(dbProvider, templateid, majorid, roleid); // major values if needed
                    if (availibilty == (int)WFMEnums.MajorMinorAvailibilityStatus.Minornotavailable)
                    {
                        // SetNotification inserts the override and copies it to each contract, so
                        // no further update is needed.
                        this.SetNotification(templateid, majorid, minorid, companyID, tempPermission, notification, roleid);
                        return; //if nothing no need to update already we have a new default inserted
                    }
                    else
                    {
                        // The override exists, so its event type is set before the join copies
                        // both EventType and Permission to the contract rows.
                        TemplateRole minorRole = TemplateRole.get_Instance_By_ItemID(dbProvider, minorid, roleid, templateid);
                        minorRole.EventType = notification;                     
                        minorRole.Update();
                        strSql = string.Empty;
                        strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                               "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                               "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                               "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                               EscapeSql(templateid), EscapeSql(roleid), EscapeSql(minorid));

                        dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                    }

                }
                else //changed values are same so delete all
                {
                    // The notification matches the major, so whether the override can be removed
                    // depends on whether the permissions also match.
                    char myPermissionMajor = TemplateRole.GetItemPermission(dbProvider, templateid, majorid, roleid); // myvalues are permission and notification

                        char myPermissionMinor = TemplateRole.GetItemPermission(dbProvider, templateid, minorid, roleid);
                        
                        // With no override row and matching notification, nothing is written.
                        if (availibilty == (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable)
                        {
                            // Notification and permission both equal the major, so the override
                            // row and each contract's copy are deleted, leaving the minor item to
                            // inherit.
                            if (myPermissionMajor== myPermissionMinor)
                            {
                                TemplateRole.get_Instance_By_ItemID(dbProvider, minorid, roleid, templateid).Delete(); ;

                                IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, templateid);
                                foreach (var contract in contracts)
                                {
                                    ItemRole itemRole = ItemRole.get_Instance_For_Role(dbProvider, contract.ContractID, minorid, roleid);
                                    if (itemRole != null) itemRole.Delete();
                                }
                            }
                            else
                            {
                                // The permissions differ, so the override is kept and only its
                                // event type is refreshed and copied to the contract rows.
                                TemplateRole minorRole = TemplateRole.get_Instance_By_ItemID(dbProvider, minorid, roleid, templateid);
                                minorRole.EventType = notification;                         
                                minorRole.Update();
                                strSql = string.Empty;
                                strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                                       "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                                       "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                                       "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                                       EscapeSql(templateid), EscapeSql(roleid), EscapeSql(minorid));

                                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
                                return;       //its a minor addition           
                            }
                        }
                }
            }
            else if (majorid.Length > 0)//Root Record only major
            {
                // With no minor item, the major's role row takes the notification, and the join
                // copies event type and permission to the contract rows.
                TemplateRole majorRole = TemplateRole.get_Instance_By_ItemID(dbProvider, majorid, roleid, templateid);
                majorRole.EventType = notification;
                majorRole.Update();
                strSql = string.Empty;
                strSql = string.Format("update t1 set [EventType] = t2.EventType, [Permission]=t2.Permission from " +
                                       "AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID and t1.ItemID =t2.ItemID " +
                                       "inner join AMS_Contracts t3 on t1.ContractID=t3.ContractID " +
                                       "where t2.TemplateID='{0}' and t2.RoleID='{1}' and t2.ItemID='{2}'",
                                       EscapeSql(templateid), EscapeSql(roleid), EscapeSql(majorid));

                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql); //notification is noting but EventType from database
            }
        }

        /// <summary>
        /// Stores a template-wide notification for a role. The method creates the
        /// AMS_TemplateEmails row and copies it into each contract's AMS_ProjectEmails when it is
        /// missing. Otherwise it updates the row and pushes the event type to project email rows
        /// for that role in contracts of the same template.
        /// </summary>
        private void UpdateRootNotification(string templateid, string roleid, string companyID, int notification)
        {
            string strSql = string.Empty;
            // CheckRootAvailability reports NotPresent only when no template email row is found
            // for the role and template.
            if (this.CheckRootAvailability(templateid, roleid) == (int)WFMEnums.RootAvaililityStatus.NotPresent)
            {
                TemplateEmail insertRootEmail = TemplateEmail.get_New(dbProvider);
                insertRootEmail.TemplateID_ = templateid;
                insertRootEmail.RoleID_=roleid;
                insertRootEmail.EventType = notification;
                insertRootEmail.Insert();

                IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, templateid);
                foreach (var contract in contracts)
                {
                    var insertSql = new StringBuilder();
                    insertSql.AppendFormat("INSERT INTO AMS_ProjectEmails(ContractID_,RoleID_,EventType,ExternalEmailId,PersonID_) ");
                    // Every column except the contract id is copied from the template row just
                    // inserted, so the insert above must run first.
                    insertSql.AppendFormat("SELECT '{0}', RoleID_, EventType, ExternalEmailId, PersonID_ FROM AMS_TemplateEmails ", contract.ContractID);
                    insertSql.AppendFormat("WHERE TemplateID_='{0}' and RoleID_='{1}'", EscapeSql(templateid), EscapeSql(roleid));

                    dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertSql.ToString());
                }
            }
            else
            {
                TemplateEmail RootNotifyObj = TemplateEmail.get_Instance_By_RoleID(dbProvider, roleid, templateid);
                RootNotifyObj.EventType = notification;
                RootNotifyObj.Update();

                strSql = string.Empty;
                // The join through AMS_Contracts limits the update to project email rows whose
                // contract belongs to this template.
                strSql = string.Format("update AMS_ProjectEmails set [EventType]=t.EventType from " +
                                       "AMS_TemplateEmails t,AMS_ProjectEmails p,AMS_Contracts c " +
                                       "where t.RoleID_=p.RoleID_ and " +
                                       "c.ContractID=p.ContractID_ and c.TemplateID=t.TemplateID_ and " +
                                       "t.TemplateID_='{0}' and p.RoleID_='{1}'",
                                       EscapeSql(templateid), EscapeSql(roleid));

                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
            }
        }

        /// <summary>
        /// Person variant of the root update. It expects an existing template email row for the
        /// person, changes its event type, and copies that to the person's project email rows in
        /// contracts of this template.
        /// </summary>
        private void UpdateRootUserNotification(string templateid, string personid, int notification)
        {

            TemplateEmail RootNotifyObj = TemplateEmail.get_Instance_By_PersonID(dbProvider, personid, templateid);
            RootNotifyObj.EventType = notification;
            RootNotifyObj.Update();

            string strSql = string.Empty;
            strSql = string.Format("update AMS_ProjectEmails set [EventType]=t.EventType from " +
                                   "AMS_TemplateEmails t,AMS_ProjectEmails p,AMS_Contracts c " +
                                   "where t.PersonID_=p.PersonID_ and " +
                                   "c.ContractID=p.ContractID_ and c.TemplateID=t.TemplateID_ and " +
                                   "t.TemplateID_='{0}' and p.PersonID_='{1}'",
                                   EscapeSql(templateid), EscapeSql(personid));

            dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strSql);
        }

        /// <summary>
        /// Returns Present when a template email row is found for the role and template, and
        /// NotPresent otherwise.
        /// </summary>
        private int CheckRootAvailability(string templateid, string roleid)
        {
            if (TemplateEmail.get_Instance_By_TemplateID_RoleID(dbProvider, roleid, templateid) == null)
            {
                return (int)WFMEnums.RootAvaililityStatus.NotPresent;
            }
            return (int)WFMEnums.RootAvaililityStatus.Present;   
        }

        /// <summary>
        /// Tells whether a role already has its own row on the item, either Minornotavailable when
        /// none is found or BothAvailable when one is.
        /// </summary>
        private int CheckMajorMinorAvailability(string minorid, string templateid, string roleid)
        {
            TemplateRole obj = TemplateRole.get_Instance_By_ItemID(dbProvider, minorid, roleid, templateid);  //check
            if (obj == null)
                {
                    return (int)WFMEnums.MajorMinorAvailibilityStatus.Minornotavailable;
                }

            return (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable;
        }

        /// <summary>
        /// Person variant of the check above. It looks up the row by item, person and template.
        /// </summary>
        private int CheckPersonMajorMinorAvailability(string minorid, string templateid, string PersonId)
        {
            TemplateRole obj = TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, minorid, PersonId,templateid);  //check
            if (obj == null)
                {
                    return (int)WFMEnums.MajorMinorAvailibilityStatus.Minornotavailable;
                }

            return (int)WFMEnums.MajorMinorAvailibilityStatus.BothAvailable;
        }

        /// <summary>
        /// Inserts a role's minor-item override with MajorMinorType 2 and DataWFType 1. The
        /// override carries the major's permission and the new notification. It then creates or
        /// updates the matching AMS_ItemRole row in each contract of the template.
        /// </summary>
        private void SetNotification(string templateid, string majorid, string minorid,string companyID, char majorPermission, int notification, string roleid)
        {
            int MajorMinorType = 2;
            int DataWFType = 1;
         
             TemplateRole newRole = TemplateRole.get_New(dbProvider);
            newRole.ItemID = minorid;
            newRole.TemplateID = templateid;
            newRole.MajorMinorType = MajorMinorType;
            newRole.DataWFType = DataWFType;
            newRole.RoleID = roleid;
            newRole.Permission = majorPermission;
            newRole.EventType = notification;
            newRole.Insert();

            IList<Contract> contracts = Contract.get_All_By_Template(dbProvider, templateid);
            foreach (var contract in contracts)
            {
                // Looking up the contract row first keeps one item-role row per contract, item and
                // role. An existing row is overwritten rather than duplicated.
                ItemRole thisRole = ItemRole.get_Instance_For_Role(dbProvider, contract.ContractID, newRole.ItemID, newRole.RoleID); ;
                if (thisRole == null)
                {
                    thisRole = ItemRole.get_New(dbProvider);
                    // New contract rows get a fresh id from the provider, and the permission
                    // character is stored as a one-character string.
                    thisRole.ItemRoleID = dbProvider.GetNewID().ToString();
                    thisRole.ItemID = newRole.ItemID;
                    thisRole.RoleID = newRole.RoleID;
                    thisRole.ContractID = contract.ContractID;
                    thisRole.Permission = newRole.Permission.ToString();
                    thisRole.EventType = newRole.EventType;
                    thisRole.MajorMinorType = newRole.MajorMinorType;
                    thisRole.DataWFType = newRole.DataWFType;
                    thisRole.Insert();
                }
                else
                {
                    thisRole.ItemID = newRole.ItemID;
                    thisRole.RoleID = newRole.RoleID;
                    thisRole.ContractID = contract.ContractID;
                    thisRole.Permission = newRole.Permission.ToString();
                    thisRole.EventType = newRole.EventType;
                    thisRole.MajorMinorType = newRole.MajorMinorType;
                    thisRole.DataWFType = newRole.DataWFType;
                    thisRole.Update();
                }
            }
        }
    }
}
