using System;
using System.Collections;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AMSBusinessLayer;

namespace AMSWebApplication
{
	/// <summary>Requests (applications): creating them from their project's template and keeping them in step with it.</summary>
	public class AMS_APP
	{
		/// <summary>Creates a request of the project, with its items made from the project's template; returns its ID (null on failure).</summary>
		public static string CreateNewApplicationInDB(string strCompanyID, string strContractID, string strPersonID, int nApplicationType, string strAppName)
		{
			// Uses a new provider from the factory, traced to WebTrace.
			return CreateNewApplicationInDB(DbProviderFactory.Create(WebTrace.Instance), strCompanyID, strContractID, strPersonID, nApplicationType, strAppName);
		}

		/// <summary>
		/// Returns null when the project is unknown, when the insert fails or on any exception; the
		/// exception is logged, not rethrown.
		/// </summary>
		public static string CreateNewApplicationInDB(DBProvider dbProvider, string strCompanyID, string strContractID, string strPersonID, int nApplicationType, string strAppName)
		{
			try
			{
				Contract contract = Contract.get_Instance(dbProvider, strContractID);
				// An unknown project ends here, before the company's request number is raised.
				if (contract == null)
					return null;
				// the request belongs to its project's company, also when a servicer of that company makes it
				if (string.IsNullOrEmpty(strCompanyID) || Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM AMS_ServiceCompanyJoin WHERE CompanyID = @CompanyID AND ServiceCompanyID = @ServiceCompanyID",
					dbProvider.CreateParameter("@CompanyID", contract.CompanyID), dbProvider.CreateParameter("@ServiceCompanyID", strCompanyID))) > 0)
					strCompanyID = contract.CompanyID;

				// the company's next request number, raised for the next request (as WorkFlowService's copy numbers its requests)
				int seq = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, "SELECT CompanyAppSeqNext FROM AMS_Company WHERE CompanyID = @CompanyID",
					dbProvider.CreateParameter("@CompanyID", strCompanyID)));
				// The number is read before the raise, so this request takes the stored "next"
				// value and the company moves one on: CompanyAppSeqNext 7 gives this request 7 and
				// leaves 8 stored.
				dbProvider.ExecuteNonQuery(CommandType.Text, "UPDATE AMS_Company SET CompanyAppSeqNext = CompanyAppSeqNext + 1 WHERE CompanyID = @CompanyID",
					dbProvider.CreateParameter("@CompanyID", strCompanyID));
				// The lowest active status ID; with no active status, 1 is used below.
				object status = dbProvider.ExecuteScalar(CommandType.Text, "SELECT MIN(StatusID) FROM AMS_ApplicationStatus WHERE IsActive = 1");

				// the callers escape the name for a SQL literal ('' for '); it is stored through a parameter as they mean it
				if (strAppName != null)
					strAppName = strAppName.Replace("''", "'");
				// The same moment is both UploadDate and the start of the due-date count.
				DateTime now = DateTimeHelper.GetUniversalDateTimeEx();
				// Counts DefaultDuePeriod working days forward from now.
				DateTime due = GetDueDate(dbProvider, now, strContractID, contract.DefaultDuePeriod, contract.IncludeWeekends, false);
				AMS_Application app = AMS_Application.get_New(dbProvider);
				app.ApplicationID = Convert.ToString(dbProvider.GetNewID());
				app.ApplicationLName = strAppName;
				// The short name is cut to its first 50 characters; the long name keeps the whole
				// text.
				app.ApplicationSName = strAppName != null && strAppName.Length > 50 ? strAppName.Substring(0, 50) : strAppName;
				app.SetValue("ApplicationType", nApplicationType);
				app.CompanyID = strCompanyID;
				app.ContractID = strContractID;
				app.TemplateID = contract.TemplateID;
				app.UploadBy = strPersonID;
				app.UploadDate = now;
				app.ApplicationDuePeriod = contract.DefaultDuePeriod;
				app.ApplicationRiskPeriod = contract.DefaultRiskPeriod;
				app.IncludeWeekends = contract.IncludeWeekends ? 1 : 0;
				app.SendEmailsAtAppRisk = contract.SendEmailsAtAppRisk;
				app.DueDate = due;
				// Counts DefaultRiskPeriod working days back from the due date, so the risk date
				// falls before it. With weekends excluded, a Friday due date and a risk period of
				// 2 give Wednesday.
				app.RiskDate = GetDueDate(dbProvider, due, strContractID, contract.DefaultRiskPeriod, contract.IncludeWeekends, true);
				app.CompanyAppSeqNo = seq;
				app.AppStatusID = status == null || status == DBNull.Value ? 1 : Convert.ToInt32(status);
				app.StatusSummary = (int)AMS_Application.StatusSummaryType.DataEntryPhase;
				app.WFIterationCount = 1;
				// IsTestApplication is derived from the type, so the two cannot disagree.
				app.SetValue("IsTestApplication", nApplicationType == (int)AdminStudio.Global.AMS_ENUM.ApplicationType.TestApplication ? 1 : 0);
				if (!app.Insert())
					return null;

				// The items are built for the stored request's ID, so this must follow a
				// successful Insert.
				new Application(dbProvider, app.ApplicationID).CreateApplicationItems();
				return app.ApplicationID;
			}
			catch (Exception ex)
			{
				// The caller only sees null, so the message and the full exception are both
				// logged.
				WebTrace.Instance.LogError("AMS_APP.CreateNewApplicationInDB: " + ex.Message);
				WebTrace.Instance.LogError(ex);
				return null;
			}
		}

		/// <summary>
		/// The day nPeriod working days after (or, bSubtract, before) dtStart, skipping the project's holidays and,
		/// unless bIncludeWeekends, Saturdays and Sundays.
		/// </summary>
		public static DateTime GetDueDate(DBProvider dbProvider, DateTime dtStart, string strContractID, int nPeriod, bool bIncludeWeekends, bool bSubtract)
		{
			// A null project ID is passed on as empty.
			SLAHolidays holidays = new SLAHolidays(strContractID ?? string.Empty, dbProvider);
			DateTime date = dtStart;
			int step = bSubtract ? -1 : 1;
			// A period of 0 or less returns dtStart unchanged. The start day itself never counts,
			// because the loop steps before testing. A Friday start with period 1, no weekends and
			// no holidays gives Monday.
			for (int left = nPeriod; left > 0; )
			{
				date = date.AddDays(step);
				bool weekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
				// A day counts only if it is not a holiday and, unless bIncludeWeekends, not a
				// Saturday or Sunday.
				if ((!weekend || bIncludeWeekends) && !holidays.IsHoliday(date))
					left--;
			}
			return date;
		}

		/// <summary>Puts the copied request into the same containers (folders) as the source request.</summary>
		public static void CreateContainerEntry(string strContainerTypeID, string strObjectID, string strNewAppID, string strSourceAppID, DBProvider dbProvider)
		{
			// Each container holding the source gets the new request with the same object type. A
			// source in no container adds nothing.
			dbProvider.ExecuteNonQuery(CommandType.Text,
				"INSERT INTO AMS_ContainerEntries (ContainerGUID, ContainerObjectTypeGUID, ContainedObjectGUID) " +
				"SELECT ContainerGUID, ContainerObjectTypeGUID, @NewAppId FROM AMS_ContainerEntries WHERE ContainedObjectGUID = @SourceAppId",
				dbProvider.CreateParameter("@NewAppId", strNewAppID), dbProvider.CreateParameter("@SourceAppId", strSourceAppID));
		}

		/// <summary>
		/// Whether the given roles may write (bWrite) or read an item of the request in dsApp: the item's own role
		/// permissions (AMS_ItemRole: 'W' write, 'R' read) decide, else its parent's; with none set it is allowed.
		/// </summary>
		public static bool NewTestPermission(DataSet dsApp, string strApplicationItemID, bool bWrite, string[] roles)
		{
			DataTable items = dsApp.Tables["AMS_ApplicationItem"];
			DataTable itemRoles = dsApp.Tables["AMS_ItemRole"];
			// Without the tables in dsApp, access is allowed.
			if (items == null || itemRoles == null)
				return true;
			string appItemID = strApplicationItemID;
			// Walks up the ParentID chain until an item with its own permissions is found.
			while (!string.IsNullOrEmpty(appItemID))
			{
				DataRow[] item = items.Select("ApplicationItemID = '" + appItemID.Replace("'", "''") + "'");
				// An item missing from dsApp is allowed.
				if (item.Length == 0)
					return true;
				// Rows without a role or with an empty permission do not count as set, so they
				// neither grant nor block.
				DataRow[] perms = itemRoles.Select("ItemID = '" + Convert.ToString(item[0]["ItemID"]).Replace("'", "''") + "' AND RoleID IS NOT NULL AND Permission IS NOT NULL AND Permission <> ''");
				if (perms.Length > 0)
				{
					foreach (DataRow p in perms)
					{
						// Role IDs are compared without case; permissions of roles the caller
						// lacks are ignored.
						if (Array.FindIndex(roles, r => string.Equals(r, Convert.ToString(p["RoleID"]), StringComparison.OrdinalIgnoreCase)) < 0)
							continue;
						string perm = Convert.ToString(p["Permission"]).ToUpperInvariant();
						// Write implies read. 'R' grants only when bWrite is false, so a caller
						// holding only 'R' is refused a write.
						if (perm.StartsWith("W") || (!bWrite && perm.StartsWith("R")))
							return true;
					}
					// The item has permissions but none of the given roles grants one; the parent
					// is not consulted.
					return false;
				}
				// No permissions of its own: the parent decides. A root with none is allowed
				// below.
				appItemID = item[0]["ParentID"] == DBNull.Value ? null : Convert.ToString(item[0]["ParentID"]);
			}
			return true;
		}

		/// <summary>
		/// A condition data value of the request changed to strValue: the request's items conditioned on it are shown
		/// (ConditionStatus 3) when their selection value matches, else hidden (1).
		/// </summary>
		public static void UpdataConditionUsers(DataSet dsApp, string strApplicationItemID, string strValue)
		{
			DataTable items = dsApp.Tables["AMS_ApplicationItem"];
			// Without the item table there is nothing to update.
			if (items == null) return;
			DataRow[] source = items.Select("ApplicationItemID = '" + strApplicationItemID.Replace("'", "''") + "'");
			if (source.Length == 0) return;
			// Template items may name the changed item's ItemID directly as their ConditionItemID.
			string conditionItemID = Convert.ToString(source[0]["ItemID"]), filter = "ConditionItemID = '" + conditionItemID.Replace("'", "''") + "'";
			DBProvider db = DbProviderFactory.Create(WebTrace.Instance);   // the template items name the item's AMS_Condition (its ConditionID) as their ConditionItemID
			foreach (DataRow c in db.ExecuteDataset(CommandType.Text, "SELECT ConditionID FROM AMS_Condition WHERE MinorItemID = @ItemID", db.CreateParameter("@ItemID", conditionItemID)).Tables[0].Rows)
				filter += " OR ConditionItemID = '" + c[0] + "'";
			string[,] templates = { { "AMS_DataMajorItemTpl", "DataMajorItemID" }, { "AMS_DataMinorItemTpl", "DataMinorItemID" }, { "AMS_WFMinorItemTpl", "WFMinorItemID" } };
			for (int t = 0; t < templates.GetLength(0); t++)
			{
				DataTable tpl = dsApp.Tables[templates[t, 0]];
				// Template tables absent from dsApp, or without ConditionItemID, are skipped.
				if (tpl == null || !tpl.Columns.Contains("ConditionItemID")) continue;
				foreach (DataRow row in tpl.Select(filter))
				{
					bool match = false;
					// SelectionValue is a comma list, trimmed and compared without case, so "Yes,
					// No" matches "no". A null strValue is treated as empty.
					foreach (string sel in Convert.ToString(row["SelectionValue"]).Split(','))
						if (string.Equals(sel.Trim(), (strValue ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)) match = true;
					// Only the rows in dsApp change; nothing is written to the database here.
					foreach (DataRow appItem in items.Select("ItemID = '" + Convert.ToString(row[templates[t, 1]]).Replace("'", "''") + "'"))
						appItem["ConditionStatus"] = match ? 3 : 1;
				}
			}
		}

		/// <summary>
		/// A template item was added, updated or deleted (strAction "Add", "Update", "Delete"): the open requests of the template
		/// get (or lose) the matching item.
		/// </summary>
		public static void HandleAppItem(TemplateItemInfo info, DBProvider dbProvider, string strAction)
		{
			// For a minor item, strMajorItemID names its parent; for a major item, it names the
			// item itself.
			bool isMinor = info.nMajorMinorType == AMS_ConstantsDO.MINORITEM;
			string itemID = isMinor ? info.strMinorItemID : info.strMajorItemID;
			// Requests with StatusSummary 90 are left alone; HandleCompletedApp moves those to a
			// copied template.
			DataSet apps = dbProvider.ExecuteDataset(CommandType.Text,
				"SELECT ApplicationID FROM AMS_Application WHERE TemplateID = @TemplateID AND StatusSummary <> 90",
				dbProvider.CreateParameter("@TemplateID", info.strTemplateID));
			foreach (DataRow row in apps.Tables[0].Rows)
			{
				string appID = Convert.ToString(row["ApplicationID"]);
				Hashtable filter = new Hashtable();
				filter.Add("ApplicationID", appID);
				filter.Add("ItemID", itemID);
				ArrayList existing = RelationFactory.Load(dbProvider, typeof(AMS_ApplicationItem), filter);
				if (string.Equals(strAction, "Delete", StringComparison.OrdinalIgnoreCase))
				{
					foreach (AMS_ApplicationItem item in existing)
					{
						// Rows whose ParentID is this item are removed before the item itself.
						dbProvider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_ApplicationItem WHERE ParentID = @ID",
							dbProvider.CreateParameter("@ID", item.ApplicationItemID));
						item.Delete();
					}
				}
				else if (existing.Count == 0)
				{
					// An item is added only when the request lacks it, so "Update" on such a
					// request adds it too, and a repeated "Add" adds nothing.
					AMS_ApplicationItem item = AMS_ApplicationItem.get_New(dbProvider);
					item.ApplicationID = appID;
					item.ItemID = itemID;
					item.MajorMinorType = info.nMajorMinorType;
					item.DataWFType = info.nDataWFType;
					item.SortOrder = info.nSortOrder;
					// A new item starts neither submitted nor accepted.
					item.SubmitBool = 0;
					item.AcceptBool = 0;
					if (isMinor)
					{
						filter = new Hashtable();
						filter.Add("ApplicationID", appID);
						filter.Add("ItemID", info.strMajorItemID);
						ArrayList parent = RelationFactory.Load(dbProvider, typeof(AMS_ApplicationItem), filter);
						// A request without the parent major item gets no minor item; the loop
						// moves on to the next request.
						if (parent.Count == 0) continue;
						item.ParentID = ((AMS_ApplicationItem)parent[0]).ApplicationItemID;
					}
					// An empty default leaves DataText unset.
					if (!string.IsNullOrEmpty(info.strDefaultValue))
						item.DataText = info.strDefaultValue;
					item.Insert();
				}
				else
				{
					// On update only SortOrder is carried over to the requests' items.
					foreach (AMS_ApplicationItem item in existing)
					{
						item.SortOrder = info.nSortOrder;
						item.Update();
					}
				}
			}
		}

		/// <summary>
		/// The template is about to change: its completed requests are moved to a copy of the template as it is now
		/// (an inactive template named after the original and the date), their items pointed at the copy's items,
		/// so that the change leaves the history of completed requests as it was.
		/// </summary>
		public static void HandleCompletedApp(TemplateItemInfo info, DBProvider dbProvider, string strComment, string strPersonID)
		{
			DataSet completed = dbProvider.ExecuteDataset(CommandType.Text,
				"SELECT ApplicationID FROM AMS_Application WHERE TemplateID = @TemplateID AND StatusSummary = 90",
				dbProvider.CreateParameter("@TemplateID", info.strTemplateID));
			// With no completed requests, no copy is made.
			if (completed.Tables[0].Rows.Count == 0)
				return;

			// The name is the template's, then the time to the minute in brackets, then the
			// comment after a space if one is given.
			string name = string.Format("{0} ({1:yyyy-MM-dd HH:mm}){2}", info.strTemplateName, DateTimeHelper.GetUniversalDateTimeEx(),
				string.IsNullOrEmpty(strComment) ? string.Empty : " " + strComment);
			// The copy keeps the original template's company.
			object companyID = dbProvider.ExecuteScalar(CommandType.Text, "SELECT SCompanyID FROM AMS_Templates WHERE TemplateID = @TemplateID",
				dbProvider.CreateParameter("@TemplateID", info.strTemplateID));
			AdminStudio.Global.CopyTemplateEx copy = new AdminStudio.Global.CopyTemplateEx(dbProvider, info.strTemplateID, name);
			// If the copy fails, the completed requests stay on the original template.
			if (!copy.CopyTemplateToCurrentDatabase(strPersonID, Convert.ToString(companyID), true, true))
			{
				WebTrace.Instance.LogError(string.Format("Could not keep the completed requests of template '{0}': copying it failed", info.strTemplateName));
				return;
			}
			string newTemplateID = copy.CopiedTemplateID;
			// The copy is set to Status 0 so that it is kept only for these requests.
			dbProvider.ExecuteNonQuery(CommandType.Text, "UPDATE AMS_Templates SET Status = 0 WHERE TemplateID = @TemplateID",
				dbProvider.CreateParameter("@TemplateID", newTemplateID));

			Hashtable itemMap = MapTemplateItems(dbProvider, info.strTemplateID, newTemplateID);
			foreach (DataRow row in completed.Tables[0].Rows)
			{
				string appID = Convert.ToString(row["ApplicationID"]);
				foreach (AMS_ApplicationItem item in AMS_ApplicationItem.get_All_For_Application(dbProvider, appID))
				{
					// Items with no counterpart in the copy keep their old ItemID.
					if (item.ItemID == null || !itemMap.ContainsKey(item.ItemID)) continue;
					item.ItemID = (string)itemMap[item.ItemID];
					item.Update();
				}
				AMS_Application app = AMS_Application.get_Instance(dbProvider, appID);
				app.TemplateID = newTemplateID;
				// The current workflow positions are remapped too, so they point into the copy.
				if (app.CurrentWFMajorItemID != null && itemMap.ContainsKey(app.CurrentWFMajorItemID)) app.CurrentWFMajorItemID = (string)itemMap[app.CurrentWFMajorItemID];
				if (app.CurrentWFMinorItemID != null && itemMap.ContainsKey(app.CurrentWFMinorItemID)) app.CurrentWFMinorItemID = (string)itemMap[app.CurrentWFMinorItemID];
				app.Update();
			}
		}

		/// <summary>Pairs the items of a template with those of its copy (same place and name): old item ID -> copy's item ID.</summary>
		private static Hashtable MapTemplateItems(DBProvider dbProvider, string oldTemplateID, string newTemplateID)
		{
			// Old IDs are looked up without case.
			Hashtable map = new Hashtable(StringComparer.OrdinalIgnoreCase);
			// Items are paired by SortOrder and name, as in "3|Review"; a renamed or moved item
			// gets no pair.
			Pair(map, WFMajorItemTpl.get_All_In_Template(dbProvider, oldTemplateID), WFMajorItemTpl.get_All_In_Template(dbProvider, newTemplateID),
				o => ((WFMajorItemTpl)o).SortOrder + "|" + ((WFMajorItemTpl)o).WFMajorItemName, o => ((WFMajorItemTpl)o).WFMajorItemID);
			Pair(map, DataMajorItemTpl.get_All_In_Template(dbProvider, oldTemplateID), DataMajorItemTpl.get_All_In_Template(dbProvider, newTemplateID),
				o => ((DataMajorItemTpl)o).SortOrder + "|" + ((DataMajorItemTpl)o).DataMajorItemName, o => ((DataMajorItemTpl)o).DataMajorItemID);
			// The keys are copied first, because Pair adds to map while this loop runs. Only
			// minors under paired majors are paired.
			foreach (string oldID in new ArrayList(map.Keys))
			{
				string newID = (string)map[oldID];
				Pair(map, WFMinorItemTpl.get_All_In_MajorItem(dbProvider, oldID), WFMinorItemTpl.get_All_In_MajorItem(dbProvider, newID),
					o => ((WFMinorItemTpl)o).SortOrder + "|" + ((WFMinorItemTpl)o).WFMinorItemDesc, o => ((WFMinorItemTpl)o).WFMinorItemID);
				Pair(map, DataMinorItemTpl.get_All_In_MajorItem(dbProvider, oldID), DataMinorItemTpl.get_All_In_MajorItem(dbProvider, newID),
					o => ((DataMinorItemTpl)o).SortOrder + "|" + ((DataMinorItemTpl)o).DataMinorItemDesc, o => ((DataMinorItemTpl)o).DataMinorItemID);
			}
			return map;
		}

		/// <summary>
		/// The first new item with a given place wins. An old ID already in map keeps its pair; old
		/// items without a match stay out of map.
		/// </summary>
		private static void Pair(Hashtable map, IEnumerable oldItems, IEnumerable newItems, Func<object, string> place, Func<object, string> id)
		{
			Hashtable byPlace = new Hashtable();
			foreach (object n in newItems)
				if (!byPlace.ContainsKey(place(n))) byPlace[place(n)] = id(n);
			foreach (object o in oldItems)
				if (byPlace.ContainsKey(place(o)) && !map.ContainsKey(id(o)))
					map[id(o)] = byPlace[place(o)];
		}

		/// <summary>True when the project's template has an AdminStudio workflow phase (requests then need an AdminStudio user).</summary>
		public static bool CheckASWorkflow(string strContractID, DBProvider dbProvider)
		{
			object n = dbProvider.ExecuteScalar(CommandType.Text,
				"SELECT COUNT(*) FROM AMS_WFMajorItemTpl m INNER JOIN AMS_Contracts c ON c.TemplateID = m.TemplateID " +
				"WHERE c.ContractID = @ContractID AND m.WFMajorItemType = @Type",
				dbProvider.CreateParameter("@ContractID", strContractID),
				dbProvider.CreateParameter("@Type", (int)AdminStudio.Global.AMS_ENUM.WFType.AdminStudioAssess));
			// A null or DBNull count reads as no AdminStudio phase.
			return n != null && n != DBNull.Value && Convert.ToInt32(n) > 0;
		}

		/// <summary>Sets the AdminStudio user the request's AdminStudio workflow runs under.</summary>
		public static void SetApplicationASUser(string strApplicationID, string strASUserName, DBProvider dbProvider)
		{
			AMS_Application app = AMS_Application.get_Instance(dbProvider, strApplicationID);
			// An unknown request ID is ignored.
			if (app == null) return;
			app.ASUsername = strASUserName;
			app.Update();
		}
	}
}
