/*
 * Manages notification and permission rows that tie a contract and a workflow item to exactly one
 * recipient column: a person, an external email or a role. Static loaders fetch rows through
 * RelationFactory and call SetNotificationFlags on the rows they return. The exists, find and
 * delete helpers each reload the contract-and-item rows through get_All_For_Contract_Item and scan
 * them in memory. UpdateProjectItemNotifications inserts or updates a row and, for a minor item,
 * makes sure the parent major item carries a row for the same recipient. RemoveUserGroupEmail
 * removes a recipient from a major item and from all of its minor items, and the Delete override
 * builds its own DELETE statement that includes the recipient column.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
	#region Child class: ItemRole

	/// <summary>
	/// Business wrapper over the _ItemRole base, which supplies the columns, Key, Table, Insert and
	/// Update used here. The recipient is whichever of PersonID_, ExternalEmailId or RoleID is
	/// non-empty.
	/// </summary>
	[ Serializable() ]
	public class ItemRole:_ItemRole

    {
        public ItemRole( DBProvider  provider ): base( provider )
		{			
		}

		/// <summary>
		/// LoadOne's result is cast with "as", so SetNotificationFlags runs on whatever the factory
		/// returned for this id.
		/// </summary>
		public static ItemRole get_Instance(DBProvider provider, string id)
		{
			ItemRole i = RelationFactory.LoadOne(provider, typeof(ItemRole), id) as ItemRole;
			i.SetNotificationFlags();
			return i;
		}

		/// <summary>
		/// Returns an unsaved row. The caller fills ItemID, ContractID and the recipient column,
		/// then calls Insert, as UpdateProjectItemNotifications does for the major-item row it
		/// creates.
		/// </summary>
		public static ItemRole get_New(DBProvider provider)
		{
			return new ItemRole( provider );
		}

		public static IList get_All(DBProvider provider)
		{
			IList list = RelationFactory.LoadAll(provider, typeof(ItemRole));

			foreach(Object o in list)
			{
				((ItemRole)o).SetNotificationFlags();
			}

			return list;
		}

        /// <summary>
        /// Each entry of the where table is passed to the factory as a column-to-value filter.
        /// </summary>
        public static IList get_All_By_Filter(DBProvider provider, System.Collections.Hashtable where)
        {
            IList list = RelationFactory.Load(provider, typeof(ItemRole), where);

            foreach (Object o in list)
            {
                ((ItemRole)o).SetNotificationFlags();
            }

            return list;
        }

		public static IList get_All_For_Contract(DBProvider provider, string contractID)
		{
			IList list = RelationFactory.Load(provider, typeof(ItemRole), "ContractID", contractID);

			foreach(Object o in list)
			{
				((ItemRole)o).SetNotificationFlags();
			}

			return list;
		}

		/// <summary>
		/// Filters on both ContractID and ItemID. Nearly every lookup, exists and delete helper
		/// below goes through this method, so each of their calls costs one query.
		/// </summary>
		public static IList get_All_For_Contract_Item(DBProvider provider, string contractID, string itemID)
		{
			Hashtable whereKeys = new Hashtable();
			whereKeys.Add("ContractID", contractID);
			whereKeys.Add("ItemID", itemID);

			IList tmpList = RelationFactory.Load(provider, typeof(ItemRole), whereKeys, null);

			foreach(Object o in tmpList)
			{
				((ItemRole)o).SetNotificationFlags();
			}

			return tmpList;
		}
		
		/// <summary>
		/// Keeps only role-based rows whose role belongs to companyID. The companyID comparison
		/// ignores case, so "ABC" matches "abc". The companyID parameter is not part of the
		/// database filter; it is applied in memory.
		/// </summary>
		public static IList get_All_For_Contract_RoleItem(DBProvider provider,
														  string contractID,
														  string companyID,
														  string itemID)
		{
			Hashtable whereKeys = new Hashtable();
			whereKeys.Add("ContractID", contractID);
			whereKeys.Add("ItemID", itemID);

			IList tmpList = RelationFactory.Load(provider, typeof(ItemRole), whereKeys, null);
			IList list = new ArrayList();

			foreach(ItemRole o in tmpList)
			{
				// Reading CompanyID loads the Roles row, so this loop issues one extra lookup for
				// each role-based row. Only the rows that are kept get SetNotificationFlags called
				// on them.
				if (o.RoleID != null && o.RoleID.Length > 0)
					if(String.Compare(o.CompanyID, companyID, true) == 0)
					{
						o.SetNotificationFlags();
						list.Add(o);
					}
			}

			return list;
		}
		
		/// <summary>
		/// Returns the first row whose PersonID_ equals personID, or null when none matches. This
		/// String.Compare overload is case-sensitive, unlike the company check in
		/// get_All_For_Contract_RoleItem.
		/// </summary>
		public static ItemRole get_Instance_For_User(DBProvider provider, string contractID, string itemID, string personID)
		{
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.PersonID_ != null && o.PersonID_.Length > 0)
					if(String.Compare(o.PersonID_, personID) == 0)
					{
						o.SetNotificationFlags();
						return o;
					}
			}

			return null;
		}
		
		/// <summary>
		/// Same scan as get_Instance_For_User, but on RoleID. Rows with an empty RoleID are skipped
		/// before the comparison.
		/// </summary>
		public static ItemRole get_Instance_For_Role(DBProvider provider, string contractID, string itemID, string roleID)
		{
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.RoleID != null && o.RoleID.Length > 0)
					if(String.Compare(o.RoleID, roleID) == 0)
					{
						o.SetNotificationFlags();
						return o;
					}
			}

			return null;
		}
		
		/// <summary>
		/// Same scan, on ExternalEmailId. UpdateProjectItemNotifications uses it to find an
		/// existing row for an external email recipient.
		/// </summary>
		public static ItemRole get_Instance_For_ExternalEmail(DBProvider provider, string contractID, string itemID, string externalEmailID)
		{
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.ExternalEmailId != null && o.ExternalEmailId.Length > 0)
					if(String.Compare(o.ExternalEmailId, externalEmailID) == 0)
					{
						o.SetNotificationFlags();
						return o;
					}
			}

			return null;
		}

		/// <summary>
		/// Stops at the first PersonID_ match. It returns false when the item has no rows at all.
		/// </summary>
		public static bool NotificationExistsForUser(DBProvider provider, string contractID, string itemID, string personID)
		{
			bool doesExist = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.PersonID_ != null && o.PersonID_.Length > 0)
					if(String.Compare(o.PersonID_, personID) == 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// Deletes only the first row that matches the person, then stops. The result is Delete's
		/// own result, or false when nothing matched.
		/// </summary>
		public static bool DeleteNotificationForUser(DBProvider provider, string contractID, string itemID, string personID)
		{
			bool bResult = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.PersonID_ != null && o.PersonID_.Length > 0)
					if(String.Compare(o.PersonID_, personID) == 0)
					{
						bResult = o.Delete();
						break;
					}
			}

			return bResult;
		}

		/// <summary>
		/// Only rows with MajorMinorType 2 are candidates. The bFound check sits outside the nested
		/// ifs, so the loop ends right after the first row it deletes, whatever Delete returned.
		/// </summary>
		public static bool DeleteMinorNotificationForUser(DBProvider provider, string contractID, string itemID, string personID)
		{
			bool bResult = false;
			IList o_List = get_All_For_Contract_Item(provider, contractID, itemID);
			bool bFound = false;

			foreach(ItemRole o in o_List)
			{
				if(o.PersonID_ != null && o.PersonID_.Length > 0)
					if(2 == o.MajorMinorType)
					if(String.Compare(o.PersonID_, personID) == 0)
					{
						bResult = o.Delete();
						bFound = true;
					}
				if(bFound)	//	no need to look from the rest if we found on in this project template 
					break;
			}

			return bResult;
		}

		/// <summary>
		/// Exists check on RoleID, with the same early exit as NotificationExistsForUser.
		/// </summary>
		public static bool NotificationExistsForRole(DBProvider provider, string contractID, string itemID, string roleID)
		{
			bool doesExist = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.RoleID != null && o.RoleID.Length > 0)
					if(String.Compare(o.RoleID, roleID) == 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// Unlike the user and email variants, this does not break, so every matching role row is
		/// deleted. The return value reflects only the last Delete call.
		/// </summary>
		public static bool DeleteNotificationForRole(DBProvider provider, string contractID, string itemID, string roleID)
		{
			bool bResult = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.RoleID != null && o.RoleID.Length > 0)
					if(String.Compare(o.RoleID, roleID) == 0)
					{
						bResult = o.Delete();
					}
			}

			return bResult;
		}

		/// <summary>
		/// Exists check on ExternalEmailId, stopping at the first match.
		/// </summary>
		public static bool NotificationExistsForExternalEmail(DBProvider provider, string contractID, string itemID, string externalEmailID)
		{
			bool doesExist = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.ExternalEmailId != null && o.ExternalEmailId.Length > 0)
					if(String.Compare(o.ExternalEmailId, externalEmailID) == 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// Deletes only the first matching external email row.
		/// </summary>
		public static bool DeleteNotificationForExternalEmail(DBProvider provider, string contractID, string itemID, string externalEmailID)
		{
			bool bResult = false;
			IList list = get_All_For_Contract_Item(provider, contractID, itemID);

			foreach(ItemRole o in list)
			{
				if(o.ExternalEmailId != null && o.ExternalEmailId.Length > 0)
					if(String.Compare(o.ExternalEmailId, externalEmailID) == 0)
					{
						bResult = o.Delete();
						break;
					}
			}

			return bResult;
		}

		/// <summary>
		/// External email counterpart of DeleteMinorNotificationForUser: it only looks at rows with
		/// MajorMinorType 2 and stops after the first deletion.
		/// </summary>
		public static bool DeleteMinorNotificationForExternalEmail(DBProvider provider, string contractID, string itemID, string externalEmailID)
		{
			bool bResult = false;
			IList o_list = get_All_For_Contract_Item(provider, contractID, itemID);
			bool bFound = false;

			foreach(ItemRole o in o_list)
			{
				if(o.ExternalEmailId != null && o.ExternalEmailId.Length > 0)
					if(2 == o.MajorMinorType)
					if(String.Compare(o.ExternalEmailId, externalEmailID) == 0)
					{
						bResult = o.Delete();
						bFound = true;
					}

				if(bFound)	//	no need to look from the rest if we found on in this project template 
					break;
			}

			return bResult;
		}

		/// <summary>
		/// Walks every minor item under majorItemID and runs one contract-and-item query for each,
		/// stopping at the first minor item that has a row for the role. With no minor items it
		/// returns false.
		/// </summary>
		public static bool RoleNotificationExistsOnMinorItems(DBProvider provider, string contractID, string majorItemID, string roleID)
		{
			bool doesExist = false;
			IList list = WFMinorItemTpl.get_All_In_MajorItem(provider, majorItemID);

			foreach(WFMinorItemTpl o in list)
			{
				ItemRole p = get_Instance_For_Role(provider, contractID, o.WFMinorItemID, roleID);
				if(p != null)
					if(p.RoleID != null && p.RoleID.Length > 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// Person counterpart of RoleNotificationExistsOnMinorItems, with one query per minor item
		/// until a match is found.
		/// </summary>
		public static bool UserNotificationExistsOnMinorItems(DBProvider provider, string contractID, string majorItemID, string personID)
		{
			bool doesExist = false;
			IList list = WFMinorItemTpl.get_All_In_MajorItem(provider, majorItemID);

			foreach(WFMinorItemTpl o in list)
			{
				ItemRole p = get_Instance_For_User(provider, contractID, o.WFMinorItemID, personID);
				if(p != null)
					if(p.PersonID_ != null && p.PersonID_.Length > 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// External email counterpart, with the same per-minor-item query cost.
		/// </summary>
		public static bool ExternalEmailNotificationExistsOnMinorItems(DBProvider provider, string contractID, string majorItemID, string externalEmailID)
		{
			bool doesExist = false;
			IList list = WFMinorItemTpl.get_All_In_MajorItem(provider, majorItemID);

			foreach(WFMinorItemTpl o in list)
			{
				ItemRole p = get_Instance_For_ExternalEmail(provider, contractID, o.WFMinorItemID, externalEmailID);
				if(p != null)
					if(p.ExternalEmailId != null && p.ExternalEmailId.Length > 0)
					{
						doesExist = true;
						break;
					}
			}

			return doesExist;
		}

		/// <summary>
		/// Overrides base Delete behaviour
		/// We cannot just delete by Primary Key
		/// </summary>
		public override bool Delete()
		{
			// Runs the delete without a transaction.
			return this.Delete(false);
		}

		/// <summary>
		/// Overrides base Delete behaviour
		/// We cannot just delete by Primary Key
		/// </summary>
		public override bool Delete(bool useTransaction)
		{
			// Scopes the DELETE to this row's Key, its ItemID and its recipient column. When more
			// than one recipient column is filled, PersonID_ takes precedence over
			// ExternalEmailId, which takes precedence over RoleID. Any exception is swallowed and
			// the method returns the current value of result.
			bool result = false;
            DBConnection conn = null;
			IDbTransaction tran = null;
			bool weOpenedDBConnection = false;

			try
			{
				// The provider may hand back a connection that is already open. The method opens
				// it only when needed and records that, so the finally block closes only a
				// connection it opened itself.
				conn =  this.Provider.GetConnection();
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
					weOpenedDBConnection = true;
				}

				if (useTransaction)
				{
					tran = conn.BeginTransaction();
				}

				// The three slots hold Key, the recipient column and ItemID, in the order the
				// WHERE clause references them.
				IDataParameter[] prams = new IDataParameter[3];

				prams[0] = this.Provider.CreateParameter("@" + this.Provider.FormatParameter(Key), this.GetValue(Key));

				string colPK = string.Empty;
				string paramPK = string.Empty;
				// Example: a row with PersonID_ "P1" and ItemID "I1" gives WHERE Key=@Key AND
				// PersonID_=@PersonID_ AND ItemID=@ItemID.
				if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					prams[1] = this.Provider.CreateParameter("@" + this.Provider.FormatParameter("PersonID_"), this.GetValue("PersonID_"));
					colPK = this.Provider.FormatColumn("PersonID_");
					paramPK = this.Provider.FormatParameter("PersonID_");
				}
				else if(this.ExternalEmailId != null && this.ExternalEmailId.Length > 0)
				{
					prams[1] = this.Provider.CreateParameter("@" + this.Provider.FormatParameter("ExternalEmailId"), this.GetValue("ExternalEmailId"));
					colPK = this.Provider.FormatColumn("ExternalEmailId");
					paramPK = this.Provider.FormatParameter("ExternalEmailId");
				}
				else if(this.RoleID != null && this.RoleID.Length > 0)
				{
					prams[1] = this.Provider.CreateParameter("@" + this.Provider.FormatParameter("RoleID"), this.GetValue("RoleID"));
					colPK = this.Provider.FormatColumn("RoleID");
					paramPK = this.Provider.FormatParameter("RoleID");
				}

				prams[2] = this.Provider.CreateParameter("@" + this.Provider.FormatParameter("ItemID"), this.GetValue("ItemID"));

				StringBuilder sqlText = new StringBuilder();
				sqlText.AppendFormat("DELETE FROM {0} WHERE {1}=@{2} AND {3}=@{4} AND {5}=@{6}",
									  this.Provider.FormatTable(Table),
									  this.Provider.FormatColumn(Key),
									  this.Provider.FormatParameter(Key),
									  colPK,
									  paramPK,
									  this.Provider.FormatColumn("ItemID"),
									  this.Provider.FormatParameter("ItemID")
									);

				// Success means at least one row was affected. Zero affected rows returns false,
				// and rolls back when a transaction is in use.
				result = this.Provider.ExecuteNonQuery(CommandType.Text,
													  sqlText.ToString(),
													  prams) > 0;

				if (tran != null)
				{
					if (result)
					{
						tran.Commit();
					}
					else
					{
						tran.Rollback();
					}
				}
			}
			catch (Exception)
			{
				if (tran != null)
				{
					tran.Rollback();
				}
			}
			finally
			{
				// A connection the caller left open stays open for the caller's further work.
				if (conn != null && weOpenedDBConnection)
				{
					conn.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Retrieve Role Name from Roles Table if a RoleID Foreign Key exists
		/// </summary>
		public string RoleName
		{
			// Queries the Roles table on every read. Returns an empty string when the row has no
			// RoleID or the role is not found.
			get
			{
				if(this.RoleID != null && this.RoleID.Length > 0)
				{
					AdminStudio.Data.RelationalObjects.Roles role = AdminStudio.Data.RelationalObjects.Roles.get_Instance(this.Provider, this.RoleID);

					if (role != null)
					{
						return role.RoleName;
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Resolves the company from the role first. If the role lookup returns nothing, it falls
		/// through to the person. Rows that carry only an external email yield an empty string, and
		/// every read issues at least one lookup.
		/// </summary>
		public string CompanyID
		{
			get
			{
				if(this.RoleID != null && this.RoleID.Length > 0)
				{
					AdminStudio.Data.RelationalObjects.Roles role = AdminStudio.Data.RelationalObjects.Roles.get_Instance(this.Provider, this.RoleID);

					if (role != null)
					{
						return role.CompanyID;
					}
				}

				if(this.PersonID_ != null && this.PersonID_.Length > 0)
				{
					AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.get_Instance(this.Provider, this.PersonID_);

					if (person != null)
					{
						return person.CompanyID;
					}

					return string.Empty;
				}
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Check which notifications are on
		/// </summary>
		public int GetEventType()
		{
			// Adds the enum value of each flag that is switched on. For example, with only
			// Initiated and Completed on, the result is the sum of those two values. With no flag
			// on, the result is 0.
			int eventTypeSet = 0;
			if (this._notifyOnInitiated)
				eventTypeSet += Convert.ToInt32(WFItemNotificationEventType.WFIS_Initiated);
			if (this._notifyOnRolledBack)
				eventTypeSet += Convert.ToInt32(WFItemNotificationEventType.WFIS_RolledBack);
			if (this._notifyOnEdited)
				eventTypeSet += Convert.ToInt32(WFItemNotificationEventType.WFIS_Edited);
			if (this._notifyOnCompleted)
				eventTypeSet += Convert.ToInt32(WFItemNotificationEventType.WFIS_Completed);

			return eventTypeSet;
		}

        /// <summary>
        /// Updates project template WF item notifications
        /// </summary>
        public static bool UpdateProjectItemNotifications(DBProvider provider, ItemRole itemNotification, string ItemID, int nMajorMinorType, int nDataWFType, int eventTypeSet, string m_strContractID, string loggedInUserID)
        {
            // The recipient is taken from ExternalEmailId first, then from PersonID_. A role-only
            // row finds no existing row and leaves the audit fields empty, so with a non-zero
            // eventTypeSet it always takes the insert path.
            string entityID = string.Empty;
            string entityTable = string.Empty;
            string entityFieldName = string.Empty;
            bool isUser = false;

            ItemRole roleNotification = null;

            if (itemNotification.ExternalEmailId != null && itemNotification.ExternalEmailId.Length > 0)
            {
                roleNotification = ItemRole.get_Instance_For_ExternalEmail(provider, m_strContractID, ItemID, itemNotification.ExternalEmailId);
                entityID = itemNotification.ExternalEmailId;
                entityTable = "AMS_EmailRepository";
                entityFieldName = "ExternalEmailId";
                isUser = false;
            }
            else if (itemNotification.PersonID_ != null && itemNotification.PersonID_.Length > 0)
            {
                roleNotification = ItemRole.get_Instance_For_User(provider, m_strContractID, ItemID, itemNotification.PersonID_);
                entityID = itemNotification.PersonID_;
                entityTable = "AMS_Person";
                entityFieldName = "PersonID";
                isUser = true;
            }

            // An existing row is rewritten and audited only when its event mask actually changes.
            // Passing the same mask again writes nothing.
            if (roleNotification != null)
            {
                if (roleNotification.EventType != eventTypeSet)
                {
                    roleNotification.EventType = eventTypeSet;
                    roleNotification.Update();
                    AddAuditTrail(provider, entityID, entityTable, entityFieldName, "Updated project template WF item notifications", loggedInUserID);
                }
            }
            else
            {
                // With no existing row and an eventTypeSet of 0, nothing is stored and the method
                // still returns true.
                if (eventTypeSet > 0)
                {
                    if (2 == nMajorMinorType)
                    {
                        //	Adding a minor item notification: add the same user or role to the major item so it will not appear in the autocomplete more than once
                        ItemRole tmpItemRole = null;

                        if (isUser)
                        {
                            tmpItemRole = ItemRole.get_Instance_For_User(
                                provider,
                                m_strContractID,
                                itemNotification.ItemID,
                                itemNotification.PersonID_);
                        }
                        else
                        {
                            tmpItemRole = ItemRole.get_Instance_For_ExternalEmail(
                                provider,
                                m_strContractID,
                                itemNotification.ItemID,
                                itemNotification.ExternalEmailId);
                        }

                        // A matching row with a different mask is updated, and the method returns
                        // true without inserting. A matching row with the same mask falls through
                        // to the insert below.
                        if (tmpItemRole != null)
                        {
                            if (eventTypeSet > 0
                                &&
                                eventTypeSet != tmpItemRole.EventType)
                            {
                                tmpItemRole.EventType = eventTypeSet;
                                tmpItemRole.Update();
                                return true;
                            }
                        }
                        else
                        {
                            // No row was found for the object's own item, so the method looks for
                            // the same recipient on that minor item's parent major item. If the
                            // parent has one, it refuses the insert by returning false.
                            WFMinorItemTpl minorRecTmp = WFMinorItemTpl.get_Instance(provider,
                                itemNotification.ItemID);
                            ItemRole tmpItemRole2 = null;

                            if (isUser)
                            {
                                tmpItemRole2 = ItemRole.get_Instance_For_User(
                                    provider,
                                    m_strContractID,
                                    minorRecTmp.WFMajorItemID,
                                    itemNotification.PersonID_);
                            }
                            else
                            {
                                tmpItemRole2 = ItemRole.get_Instance_For_ExternalEmail(
                                    provider,
                                    m_strContractID,
                                    minorRecTmp.WFMajorItemID,
                                    itemNotification.ExternalEmailId);
                            }

                            if (tmpItemRole2 != null)
                            {
                                return false;	//	cannot add same user/role as for major item
                            }
                        }
                    }

                    // The row is stamped with the target item, contract, type and mask before
                    // Insert, so any values the caller had set in these fields are overwritten.
                    itemNotification.ItemID = ItemID;
                    itemNotification.ContractID = m_strContractID;
                    itemNotification.MajorMinorType = nMajorMinorType;
                    itemNotification.DataWFType = nDataWFType;
                    itemNotification.EventType = eventTypeSet;
                    itemNotification.Insert();
                    AddAuditTrail(provider, entityID, entityTable, entityFieldName, "Inserted project template WF item notifications", loggedInUserID);

                    // A non-null result here means ItemID is a minor item. The method then ensures
                    // the parent major item has a row for the same recipient; a recipient that is
                    // already there is left alone.
                    WFMinorItemTpl minorRec = WFMinorItemTpl.get_Instance(provider, ItemID);

                    if (minorRec != null)
                    {
                        ItemRole tmpItemRole2 = null;

                        if (itemNotification.ExternalEmailId != null && itemNotification.ExternalEmailId.Length > 0)
                        {
                            tmpItemRole2 = ItemRole.get_Instance_For_ExternalEmail(provider, m_strContractID, minorRec.WFMajorItemID, itemNotification.ExternalEmailId);
                        }
                        if (itemNotification.PersonID_ != null && itemNotification.PersonID_.Length > 0)
                        {
                            tmpItemRole2 = ItemRole.get_Instance_For_User(provider, m_strContractID, minorRec.WFMajorItemID, itemNotification.PersonID_);
                        }

                        // The mirrored major-item row is created with EventType 0, MajorMinorType
                        // 1 and DataWFType 2. It exists to reserve the recipient on the major item
                        // and carries no notification events of its own.
                        if (tmpItemRole2 == null)
                        {
                            tmpItemRole2 = ItemRole.get_New(provider);
                            tmpItemRole2.ItemID = minorRec.WFMajorItemID;
                            tmpItemRole2.ContractID = m_strContractID;
                            tmpItemRole2.MajorMinorType = 1;	//	Project Major Item
                            tmpItemRole2.DataWFType = 2;
                            tmpItemRole2.EventType = 0;

                            if (itemNotification.ExternalEmailId != null && itemNotification.ExternalEmailId.Length > 0)
                            {
                                tmpItemRole2.ExternalEmailId = itemNotification.ExternalEmailId;
                            }
                            if (itemNotification.PersonID_ != null && itemNotification.PersonID_.Length > 0)
                            {
                                tmpItemRole2.PersonID_ = itemNotification.PersonID_;
                            }

                            tmpItemRole2.Insert();
                            AddAuditTrail(provider, entityID, entityTable, entityFieldName, "Inserted project template WF item notifications", loggedInUserID);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always clears the whole major-item group. Passing a minor ItemID resolves to its parent,
        /// so the recipient is also removed from sibling minor items. isUserGroup chooses between
        /// the PersonID_ and ExternalEmailId delete helpers.
        /// </summary>
        public static void RemoveUserGroupEmail(DBProvider provider, string m_strContractID, string ItemID, int nMajorMinorType, bool isUserGroup, string entityID)
        {
            if (1 == nMajorMinorType)
            {
                WFMajorItemTpl majorRec = WFMajorItemTpl.get_Instance(provider, ItemID);

                if (majorRec != null)
                {
                    // Children are cleared before the major item itself. Each helper deletes at
                    // most one matching row per item.
                    DeleteNotificationFromChildren(provider, m_strContractID, ItemID, entityID, isUserGroup);

                    if (isUserGroup)
                    {
                        ItemRole.DeleteNotificationForUser(provider, m_strContractID, ItemID, entityID);
                    }
                    else
                    {
                        ItemRole.DeleteNotificationForExternalEmail(provider, m_strContractID, ItemID, entityID);
                    }
                }
            }
            else
            {
                WFMinorItemTpl minorRec = WFMinorItemTpl.get_Instance(provider, ItemID);

                if (minorRec != null)
                {
                    DeleteNotificationFromChildren(provider, m_strContractID, minorRec.WFMajorItemID, entityID, isUserGroup);

                    if (isUserGroup)
                    {
                        ItemRole.DeleteNotificationForUser(provider, m_strContractID, minorRec.WFMajorItemID, entityID);
                    }
                    else
                    {
                        ItemRole.DeleteNotificationForExternalEmail(provider, m_strContractID, minorRec.WFMajorItemID, entityID);
                    }
                }
            }
        }

        /// <summary>
        /// Issues one load-and-delete pass per minor item under majorItemID. An item with no
        /// matching row is simply skipped.
        /// </summary>
        public static void DeleteNotificationFromChildren(DBProvider provider, string m_strContractID, string majorItemID, string entityID, bool isUserGroup)
        {
            IList list = WFMinorItemTpl.get_All_In_MajorItem(provider, majorItemID);

            foreach (WFMinorItemTpl minorRec in list)
            {
                if (isUserGroup)
                {
                    ItemRole.DeleteNotificationForUser(provider, m_strContractID, minorRec.WFMinorItemID, entityID);
                }
                else
                {
                    ItemRole.DeleteNotificationForExternalEmail(provider, m_strContractID, minorRec.WFMinorItemID, entityID);
                }
            }
        }

        /// <summary>
        /// Auditing is skipped when loggedInUserID is empty. The same primaryKey value fills both
        /// key arguments of the AuditTrail constructor.
        /// </summary>
        private static void AddAuditTrail(DBProvider provider, string primaryKey, string tableName, string pkFieldName, string action, string loggedInUserID)
        {
            if (loggedInUserID.Length == 0)
            {
                return;
            }

            AuditTrail audit = new AuditTrail(provider, AuditTypeCode.FielsChanged, primaryKey, primaryKey, loggedInUserID);
            audit.AuditField = pkFieldName;
            audit.AuditTable = tableName;
            audit.Comment = action;
            audit.Update(true);
        }

        /// <summary>
        /// Checks if the user/role already has permissions discreetly set on an object (permission not empty string)
        /// </summary>
        public static bool ItemPermissionExistsForRole(DBProvider provider, string projectID, string itemID, string roleID)
        {
            // Filters on contract, item and role in the query itself. It returns true as soon as
            // one row has a non-empty Permission. Notification flags are not set on these rows.
            Hashtable whereKeys = new Hashtable();
            whereKeys.Add("ContractID", projectID);
            whereKeys.Add("ItemID", itemID);
            whereKeys.Add("RoleID", roleID);

            IList list = RelationFactory.Load(provider, typeof(ItemRole), whereKeys);

            foreach (ItemRole itemRole in list)
            {
                if (itemRole.Permission != null && itemRole.Permission.Length > 0)
                    return true;
            }

            return false;
        }
    }

	#endregion
}
