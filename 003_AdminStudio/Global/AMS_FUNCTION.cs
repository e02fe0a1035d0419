/*
 * Supplies static helpers for web pages: company-scoped contract and site queries, browser and
 * help-page session values, GUID and elapsed-time text, issue closing with audit rows, user lists
 * from catalogs, and a report address built from configuration. Saving an application goes through
 * the session's AppLoadTime and the write times that GlobalData.AppWriteTimes keeps per
 * application ID. UpdateTableInternal stamps the shared time before each save and moves
 * AppLoadTime forward only when the session had already seen the previous write. CloseIssue and
 * GetUsers read DbProvider and PersonID from the session, so those must be set first.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI ;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Collections ;
using System.Collections.Generic ;
using System.Data;


using AdminStudio ;
using AdminStudio.Data ;
using AdminStudio.Globalization;
using UIFramework ;


namespace AdminStudio.Global
{
	/// <summary>
	/// Has no fields of its own; every member is static, and any state it keeps lives in the HTTP
	/// session or in GlobalData.
	/// </summary>
	public class AMS_FUNCTION 
	{
		/// <summary>
		/// When strFrom is exactly "Service", the ID is taken as a service company and contracts of
		/// every company joined to it in AMS_ServiceCompanyJoin are returned. Any other value, null
		/// included, matches only contracts the company owns directly.
		/// </summary>
		public static DataSet GetContractSet(string strCompanyID, string strFrom)
		{
			DataAccess dsl = new DataAccess(); 
			string strSelect = null ; 
			if (strFrom == "Service")
			{
				strSelect = @"SELECT ContractID, ContractName FROM AMS_Contracts WHERE CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = '" + EscapeSqlLiteral(strCompanyID) + "')";
			}
			else
			{
				strSelect = @"SELECT ContractID, ContractName FROM AMS_Contracts WHERE CompanyID = '" + EscapeSqlLiteral(strCompanyID) + "'";
			}

			return dsl.GetDataSet(strSelect); 
		}
		
		/// <summary>
		/// Returns AppID and SiteName pairs for entries in containers of the type named 'Deployment
		/// Sites'. The container's parent must be the company itself or, for "Service", any company
		/// joined to that service company.
		/// </summary>
		public static DataSet GetSiteSet(string strCompanyID, string strFrom)
		{
			DataAccess dsl = new DataAccess(); 
			string strSelect = null ; 
			if (strFrom == "Service")
			{
				strSelect = @"SELECT CE.ContainedObjectGUID AS AppID, C.ContainerName AS SiteName FROM AMS_ContainerEntries CE INNER JOIN AMS_Containers C ON CE.ContainerGUID = C.ContainerGUID WHERE C.ParentObjectGUID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = '" + EscapeSqlLiteral(strCompanyID) +  "') AND C.ContainerTypeGUID IN (SELECT ContainerTypeGUID FROM AMS_ContainerTypes WHERE ContainerTypeName = 'Deployment Sites')";
			}
			else
			{
				strSelect = @"SELECT CE.ContainedObjectGUID AS AppID, C.ContainerName AS SiteName FROM AMS_ContainerEntries CE INNER JOIN AMS_Containers C ON CE.ContainerGUID = C.ContainerGUID WHERE C.ParentObjectGUID = '" + EscapeSqlLiteral(strCompanyID) +  "' AND C.ContainerTypeGUID IN (SELECT ContainerTypeGUID FROM AMS_ContainerTypes WHERE ContainerTypeName = 'Deployment Sites')";
			}

			return dsl.GetDataSet(strSelect); 
		}

		/// <summary>
		/// Doubles each single quote so the value stays inside a quoted SQL literal, so ab'c
		/// becomes ab''c; null becomes an empty string.
		/// </summary>
		private static string EscapeSqlLiteral(string strIn)
		{
			return strIn == null ? "" : strIn.Replace("'", "''");
		}

		/// <summary>
		/// ASUtility
		/// </summary>
		public static void GetBrowserInfo(HttpRequest Req, ref string strName, ref string strVersion)
		{
			// These defaults are returned when no user-agent segment starts with MSIE.
			strName = "OTHER";
			strVersion = "0.0";

			// A missing header becomes an empty string, so Split yields one empty segment and the
			// defaults stand.
			string[] strSplits = (Req.ServerVariables["HTTP_USER_AGENT"] ?? "").Split(';');
			foreach(string strSplit in strSplits)
			{
				if (strSplit.Trim().StartsWith("MSIE", StringComparison.Ordinal))
				{
					strName = "MSIE";
					// Drops the four-letter prefix and keeps at most three characters. " MSIE 6.0"
					// gives "6.0", while " MSIE 10.0" gives "10." because the version is cut to
					// three characters.
					string strVer = strSplit.Trim().Substring(4).Trim();
					strVersion = strVer.Length > 3 ? strVer.Substring(0,3) : strVer;
					break;
				}
			}

		}


		
		//=============
		#region Help

		public static void SetSessionHelpID(Page thisPage)
		{
			// Both request-based overloads reduce to the string version, using the page's virtual
			// file path as the lookup key.
			SetSessionHelpID(thisPage.Request.FilePath.ToString());
		}

		public static void SetSessionHelpID(HttpRequest pageRequest)
		{
			SetSessionHelpID(pageRequest.FilePath.ToString());
		}

		/// <summary>
		/// Looks up the help page for a path and stores it in the session under AMS_HELP_ID.
		/// </summary>
		public static void SetSessionHelpID(string strFilePath)
		{
			string strHelpID = "";	

			try
			{
					// Paths with no registered help ID fall back to the general help library page;
					// if the lookup throws, the ID stays empty.
					if (GlobalData.HelpIDs.ContainsKey(strFilePath))
						strHelpID = GlobalData.HelpIDs[strFilePath].ToString();
					else
						strHelpID = "HelpLibrary.htm";
			}
			catch(Exception ex)
			{
			}

            //HttpContext.Current may save the information for the last session, cause the wrong help page title.
            //Because there is no need to update the HelpTitle with this Keep Session Alive function,
            //add a check here to make sure this parameter is reset only when it's not called from Asp.net timer.
            if (HttpContext.Current.Request.Url.ToString().IndexOf("KeepSessionAlive") <= 0)
			    HttpContext.Current.Session["AMS_HELP_ID"] = strHelpID;
		}
		
		#endregion

		//=============

		public static string TrimGuid(string strIn)
		{
			// Braces become spaces and the outer Trim strips them, so "{abc}" becomes "abc".
			return strIn.Replace("{", " ").Replace("}", " ").Trim(); 
		}

		public static string ReplaceWrap(string strIn)
		{
			// Each space becomes a non-breaking space entity, so the browser will not wrap the
			// text at those points.
			return strIn.Replace(" ", "&nbsp;"); 
		}

		/// <summary>
		/// Null, DBNull and empty strings all map to the provider's zero GUID text, so an unset
		/// value can be compared against that text, as CloseIssue does for ReadBy. Guids and all
		/// other values go through Convert.ToString.
		/// </summary>
		public static string ToGuidString(object o, DBProvider oDBProvider)
		{
			if (o == null || Convert.IsDBNull(o))
			{
				return oDBProvider.GetZeroGuid().ToString(); 
			}
			else if (o is Guid)
			{
				return Convert.ToString(o); 
			}
			else if (o is string)
			{
				string strTemp = Convert.ToString(o); 
				if (strTemp.Length <= 0)
				{
					strTemp = oDBProvider.GetZeroGuid().ToString(); 
				}
				return strTemp; 
			}
			else
			{
				return Convert.ToString(o); 
			}
		}
		
		//============== 
		#region ASDLibrary

		public static DataSet GetRightAppSet(string strAppID, int ApplicationType)
		{
			// When bInvalidate is true, the reload below is skipped.
			bool bInvalidate = false ; 
			DataSet dsApp = null ;
			// A null ID returns null and leaves the session untouched.
			if (strAppID != null)
			{	//get assessment data if we have an assessment
				if (dsApp != null && dsApp.Tables.Count > 0)
				{
					string ExistingID = dsApp.Tables["AMS_Application"].Rows[0]["ApplicationID"].ToString();
					if(strAppID.Equals(ExistingID))
					{
						try
						{
							object objLastRead = GlobalData.AppWriteTimes[strAppID] ;
							DateTime dtLastRead = Convert.ToDateTime(GlobalData.AppWriteTimes[strAppID]);
							// The existing copy is kept only when this session's AppLoadTime is
							// not earlier than the application's last recorded write.
							if((HttpContext.Current.Session["AppLoadTime"] != null)&&(dtLastRead <= (DateTime)HttpContext.Current.Session["AppLoadTime"]))
							{
								bInvalidate = true;
							}
						}
						catch
						{
							bInvalidate = false;
						}
					}
				}
				
				if(!bInvalidate)
				{
					// Deployment applications use a separate session slot from all other types, so
					// one of each kind can be held at once.
					DataAccess oDataAccess = new DataAccess(); 

					if (ApplicationType == (int)AMS_ENUM.ApplicationType.Deployment)
					{
						HttpContext.Current.Session["CurAppDSDep"] = oDataAccess.GetApplicationDataSet(strAppID, ApplicationType);
					}
					else
					{
						HttpContext.Current.Session["CurAppDS"] = oDataAccess.GetApplicationDataSet(strAppID, ApplicationType);
					}

					// AppLoadTime marks when this session's copy was read; UpdateTableInternal
					// compares it with the shared write time.
					HttpContext.Current.Session["AppLoadTime"]  = DateTime.Now ;
					HttpContext.Current.Session["ApplicationGuid"] = strAppID ; 

					if (ApplicationType == (int)AMS_ENUM.ApplicationType.Deployment)
					{
						// Reads back the DataSet just stored, so the caller gets the same instance
						// the session holds.
						dsApp = (DataSet)HttpContext.Current.Session["CurAppDSDep"];
					}
					else
					{
						dsApp = (DataSet)HttpContext.Current.Session["CurAppDS"];
					}
				
				}
			}

			return dsApp ; 
		}

		public static void UpdateTable(DataAccess DataService, string strAppID, DataSet dsChange, string strTableName)
		{
			try
			{
				// An exception anywhere in the internal path, whether in the timestamp bookkeeping
				// or in the save itself, leads to a plain DataService.UpdateTable call with no
				// timestamp updates.
				UpdateTableInternal(DataService, strAppID, dsChange, strTableName);
			}
			catch(Exception ex)
			{
				DataService.UpdateTable(dsChange, strTableName);
			}
		}

		private static void UpdateTableInternal(DataAccess DataService, string strAppID, DataSet dsChange, string strTableName)
		{
			DateTime dtLastAppWrite = DateTime.Now ; 
			DateTime dTime ; 

			// GlobalData.AppWriteTimes is read outside the session; a missing entry means no write
			// has been recorded for this application.
			object objLastWrite = GlobalData.AppWriteTimes[strAppID]; 
			if (objLastWrite != null)
			{
				dtLastAppWrite = (DateTime)objLastWrite ; 
			}

			if (HttpContext.Current.Session["AppLoadTime"] != null)
			{
				dTime = (DateTime)HttpContext.Current.Session["AppLoadTime"];
			}
			else
			{
				dTime = DateTime.Now ; 
			}

			DateTime dtNow = DateTime.Now ; 

			// The shared write time is stamped before the save, so it is already updated if the
			// save then throws.
			GlobalData.AppWriteTimes[strAppID] = dtNow ; 
			DataService.UpdateTable(dsChange, strTableName);
			
			// On the first recorded write there is nothing to compare against, so the session's
			// copy counts as current.
			if (objLastWrite == null)
			{
				HttpContext.Current.Session["AppLoadTime"] = dtNow ; 
			}
			else
			{
				// Say AppLoadTime is 10:00. If the last shared write was 09:55, this session had
				// seen it, so AppLoadTime moves to now. If another session wrote at 10:05,
				// AppLoadTime stays at 10:00, so this copy still counts as older than that write.
				if (dtLastAppWrite <= dTime )
				{
					HttpContext.Current.Session["AppLoadTime"] = dtNow ; 
				}
			}
		}

		public static void UpdatedAppInfo(string strAppID)
		{
			// Marks the application as changed without saving anything. Sessions loaded earlier
			// then fail the comparison in UpdateTableInternal and keep their old AppLoadTime.
			GlobalData.AppWriteTimes[strAppID] = DateTime.Now ; 
		}
		
		#endregion

		//=========
		#region ASDLibrary customer

		public static DataSet GetCustomerInfo()
		{
			// Loads the customer DataSet for the session's PersonID on first use and keeps it in
			// the session. Returns null when there is neither a cached set nor a PersonID. An
			// existing CustomerDS is returned as is, even if PersonID has changed since.
			DataSet dsCustomer = HttpContext.Current.Session["CustomerDS"] as DataSet ; 
			if (dsCustomer == null && HttpContext.Current.Session["PersonID"] != null)
			{
				DataAccess oDataAccess = new DataAccess(); 
				string strPersonID = HttpContext.Current.Session["PersonID"].ToString();
				dsCustomer = oDataAccess.GetCustomerDataSet(strPersonID);
				HttpContext.Current.Session["CustomerDS"] = dsCustomer;
			}

			return dsCustomer ; 
		}

		#endregion

		//===============
		#region ASDLibrary issues

		public static void WriteHTML(Panel panelUsed, string strHTML)
		{
			// The string is added as a LiteralControl, so it is rendered exactly as given, with no
			// HTML encoding.
			LiteralControl literalContl = new LiteralControl(strHTML);			
			panelUsed.Controls.Add(literalContl);
		}

		public static bool CheckForCriticalIssues(DBProvider dbProvider, string AppID)
		{
			bool bHasCriticalIssue = false;
			// Counts the application's issues with IssueType 8 whose Status is not 3; any count
			// above zero returns true.
			string _sql = "select count(*) as CrticalIssuesCount from AMS_Issues where Applicationid ='" + EscapeSqlLiteral(AppID) + "' and IssueType = 8 and Status <> 3";
			int criticalIssues = Convert.ToInt32(dbProvider.ExecuteScalar(System.Data.CommandType.Text, _sql));
			if (criticalIssues > 0)
				bHasCriticalIssue = true;
			return bHasCriticalIssue;
		}

		public static void CloseIssue(DataSet dsApp, string strCurIssueID, int nICount, bool bCloseDownward)
		{
			// Changes only the in-memory DataSet. The caller must save the AMS_Issues,
			// AMS_Application and AMS_AuditTrail changes afterwards.
			DBProvider dbProvider = HttpContext.Current.Session["DbProvider"] as DBProvider;
			string strCurAppID = dsApp.Tables["AMS_Application"].Rows[0]["ApplicationID"].ToString();

			DataRow[] rowsThis = dsApp.Tables["AMS_Issues"].Select("IssueID = '" + strCurIssueID + "'");
			if (rowsThis.Length > 0)
			{	
				// An empty Status is treated as Open before the closed check.
				object objStatus = rowsThis[0]["Status"].ToString() ; 
				int nStatus;
				
				//calculate status level in order to close it
				if (objStatus.ToString().Equals(""))
					nStatus = (int)AMS_ENUM.IssueStatus.Open ;
				else 
					nStatus = Convert.ToInt32(objStatus.ToString()); 

				//calculate status level in order to close it
				if (nStatus != (int) AMS_ENUM.IssueStatus.Closed)
				{
					// Only an issue not yet closed gets the closed status, a close date and the
					// session's PersonID as closer. An issue that is already closed skips this and
					// its audit row, but its links are still walked below.
					rowsThis[0]["Status"] = AMS_ENUM.IssueStatus.Closed ; 
					rowsThis[0]["CloseDate"] = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx() ; 
					
					rowsThis[0]["ClosedBy"] = dbProvider.ConvertExistingID(HttpContext.Current.Session["PersonID"].ToString());
					// Decrement number of new issues for this assessment.  
					if (ToGuidString(rowsThis[0]["ReadBy"], dbProvider) == Convert.ToString(dbProvider.GetZeroGuid()))
					{
						// An issue with no ReadBy (the zero GUID) still counted as new on the
						// application, so NewIssues drops by one with a floor of zero; 0 stays 0.
						DataRow[] appRows = dsApp.Tables["AMS_Application"].Select("ApplicationID = '" + strCurAppID +  "'");
						int nTempNewIssues = Convert.ToInt32(appRows[0]["NewIssues"]) ; 
						appRows[0]["NewIssues"] = (nTempNewIssues - 1 < 0 ? 0 : nTempNewIssues - 1);
					}

					// Each issue that gets closed adds one audit row, holding the old and new
					// Status values and the iteration count nICount.
					DataRow newRow = dsApp.Tables["AMS_AuditTrail"].NewRow();
					newRow["AuditTrailID"] = dbProvider.GetNewID();
					newRow["AuditTypeCode"] = (int) AMS_ENUM.AuditActionType.Update ;
					newRow["AuditTable"] = "AMS_Issues";
					newRow["AuditField"] = "Status";
					newRow["AuditTablePK"] = dbProvider.ConvertExistingID(strCurIssueID);
					newRow["ApplicationID"] = dbProvider.ConvertExistingID(strCurAppID);
					newRow["IssueID"] = dbProvider.ConvertExistingID(strCurIssueID);
					newRow["ChangedDate"] = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx() ; 
					newRow["ChangedBy"] = dbProvider.ConvertExistingID(HttpContext.Current.Session["PersonID"].ToString());
					newRow["OldValue"] = nStatus.ToString() ;
					newRow["NewValue"] = ((int) AMS_ENUM.IssueStatus.Closed).ToString();
					newRow["IterationCount"] = nICount;

					//Must add the row to the DataSet or changes will not be auditted.
					dsApp.Tables["AMS_AuditTrail"].Rows.Add(newRow);

				}
				
				// Close all downward links where there is an original issue relationship. 
				if (bCloseDownward)
				{
					// Recurses into each issue whose OriginalIssueID is this one. Issues that are
					// already closed still recurse, so the whole descendant chain is visited.
					DataRow [] links = dsApp.Tables["AMS_Issues"].Select("OriginalIssueID = '" + strCurIssueID + "'");
					
					foreach (DataRow link in links)
					{
						string strLinkIssueID = link["IssueID"].ToString() ; 
						CloseIssue(dsApp, strLinkIssueID, nICount, bCloseDownward) ; 
					}				
				}
			}
		}

		public static string GetStatusSummaryDesc(int Status)
		{
			Hashtable _statusStrings;
			{
				// The table is rebuilt on each call from Language.GetString lookups; a Status that
				// is not among these workflow values returns an empty string.
				_statusStrings = new Hashtable();
				_statusStrings.Add((int) AMS_ENUM.WFType.Base, Language.GetString("DATA_ENTRY_PHASE"));
				_statusStrings.Add((int) AMS_ENUM.WFType.Initial, Language.GetString("WORK_PHASE"));
				_statusStrings.Add((int) AMS_ENUM.WFType.Acceptance, Language.GetString("CUSTOMER_ACCEPTANCE_PHASE"));
				_statusStrings.Add((int) AMS_ENUM.WFType.Final, Language.GetString("LAST_PHASE"));
				_statusStrings.Add((int) AMS_ENUM.WFType.Closed, Language.GetString("COMPLETED_PHASE"));
                _statusStrings.Add((int)AMS_ENUM.WFType.AdminStudioAssess, Language.GetString("ADMINSTUDIO_PHASE"));

                _statusStrings.Add((int)AMS_ENUM.WFType.Merge, Language.GetString("MERGE_PHASE"));
			}

			if(_statusStrings.ContainsKey(Status))
				return _statusStrings[Status].ToString() ;
			else
				return "" ; 
		}
		/// <summary>
		/// get time spend String info in arg format:
		/// //DHH:MM000000
		/// </summary>
		public static string TimeSpentInDays(TimeSpan timeSpan)
		{
			// Zero, negative and TimeSpan.MinValue inputs return this default text.
			string strResult = "0D 00H:00M";
			if (timeSpan != TimeSpan.MinValue && timeSpan.Ticks > 0)
			{
				try
				{
					// Convert.ToInt32 rounds to the nearest whole minute, with halves going to the
					// even value. For 1590.5 minutes this gives 1590, which is 1 day and 150
					// minutes, then 2 hours and 30 minutes: "1D: 2H:30M". Values are not
					// zero-padded.
					int miniutes = Convert.ToInt32(timeSpan.TotalMinutes);
					
					int days = (int)(miniutes/24/60);
					miniutes = miniutes - days*24*60;
					int hours = 0;
					hours = miniutes/60;
					miniutes = miniutes - hours*60;

					strResult = string.Format("{0}D: {1}H:{2}M", days, hours, miniutes);
				}
				catch (Exception ex)
				{

				}
			}
			return strResult;
		}
		/// <summary>
		/// get time spend String info in arg format:
		/// HH:MM000000
		/// </summary>
		public static string TimeSpentInHours(TimeSpan timeSpan)
		{
			string strResult = "00H:00M";
			if (timeSpan != TimeSpan.MinValue && timeSpan.Ticks > 0)
			{
				try
				{
					// 135 minutes gives "2H:15M"; hours are not capped at 24 and are not padded.
					int miniutes = Convert.ToInt32(timeSpan.TotalMinutes);
					int hours = 0;
					hours = miniutes/60;
					miniutes = miniutes - hours*60;

					strResult = string.Format("{0}H:{1}M", hours, miniutes);
				}
				catch (Exception ex)
				{

				}
			}
			return strResult;
		}

		public static int[] GetEventTypeList(bool isProjectEvent)
		{
            int[] iEventType;

            if (isProjectEvent)
            {
                // Enum.GetValues returns values sorted by their unsigned magnitude, so the array
                // is ascending for non-negative members; GetEventType relies on this order when it
                // scans from the top.
                Array aCases = Enum.GetValues(typeof(AMS_ENUM.EventTypeID));
                iEventType = new int[aCases.Length];
                int i = 0;
                foreach (var oCase in aCases)
                {
                    iEventType[i] = (int)oCase;
                    i++;
                }
            }
            else
            {
                Array aCases = Enum.GetValues(typeof(AMS_ENUM.WFType));
                iEventType = new int[aCases.Length];
                int i = 0;
                foreach (var oCase in aCases)
                {
                    iEventType[i] = (int)oCase;
                    i++;
                }
            }

			return iEventType;
		}

		public static ArrayList GetEventType(int[] aEventTypeList, int iEventTypeVal)
		{
			int iLowBound, lUpBound, i ;
			ArrayList alEventType = null;

			alEventType = new ArrayList();

			// Get the lower and upper bound for the variant array containing the Event Type Enumerations
			lUpBound  = aEventTypeList.GetUpperBound(0);
			iLowBound = aEventTypeList.GetLowerBound(0);

			// Splits a combined value greedily, from the largest listed value down. With {1,2,4,8}
			// and 13: taking 8 leaves 5, 4 leaves 1, 2 is skipped, 1 leaves 0, and the loop stops
			// with [8,4,1]. A value of zero returns an empty list when all entries are positive.
			for(i = lUpBound ; i >= iLowBound; i--)
			{
				if(iEventTypeVal >= aEventTypeList[i])
				{
					alEventType.Add(aEventTypeList[i]);
					iEventTypeVal = iEventTypeVal - aEventTypeList[i];
				}
				if(iEventTypeVal <= 0)
					break;
			}
			return alEventType;
			
		}

		public static string GetIssueType(int nIssueType)
		{
			string strIssueType;
			// Ext_Email and Email share one label; any unmatched value maps to the localized
			// Unknown text.
			switch(nIssueType)
			{
				case (int) AMS_ENUM.IssueType.Note:
					strIssueType = Language.GetString("Note");
				break;

				case (int) AMS_ENUM.IssueType.Ext_Email :
				case (int) AMS_ENUM.IssueType.Email:
					strIssueType = Language.GetString("Email");
				break;

				case (int) AMS_ENUM.IssueType.LogHistory:
					strIssueType = Language.GetString("Update_History");
				break;

				case (int) AMS_ENUM.IssueType.DataIssue:
					strIssueType = Language.GetString("Data_Issue");
				break;
				
				case (int) AMS_ENUM.IssueType.Rollback:
					strIssueType = Language.GetString("Workflow_Rollback");
				break;
				
				case (int) AMS_ENUM.IssueType.Response:
					strIssueType = Language.GetString("Response") ; 
				break;
				
				case (int) AMS_ENUM.IssueType.Critical:
					strIssueType = Language.GetString("Critical") ;
				break;
				
				default:
					strIssueType = Language.GetString("Unknown") ; 
				break;	
			}
			return strIssueType;
		}

		/// <summary>
		/// Get all of the users which are stored in the UMSDBNAME.Security.Association Table and the ApplicationSecurity.Authorization Table from the user's DB
		/// </summary>
		public static DataSet GetUsers()
		{
			DataSet dsUsers = null;
            try
            {
                // Needs a DBProvider in the session under DbProvider; if the call fails for any
                // reason, the exception is swallowed and null is returned.
                DBProvider dbProvider = HttpContext.Current.Session["DbProvider"] as DBProvider;            

				//determine if the version of AdminStudio is lower than 7.0
				if (dbProvider.IsLowerThanAS70())
				{
					dsUsers = dbProvider.GetDBUsers();
				}
				else
				{
					string strPlatFormURL = System.Configuration.ConfigurationManager.AppSettings["PlatFormURL"] ; 
					string strCatalogName = dbProvider.GetDBName() ;
					string[] asRawUsers = null; 
					// A missing or empty PlatFormURL setting falls back to querying every managed
					// catalog URL.
					if (strPlatFormURL != null && strPlatFormURL != string.Empty)
					{
						asRawUsers = AsesProxy.ASGetCatalogUsers(strPlatFormURL, strCatalogName); 
					}
					else
					{
						asRawUsers = GetAllCatalogUsers(strCatalogName); 
					}

					// A null or empty user array converts to null rather than to an empty DataSet.
					dsUsers = ConvertToDataset(asRawUsers);
				}
			}
			catch (Exception ex)
			{
				string strMsg = ex.Message;			
			}
			return dsUsers;
		}


		private static string CurrentDBName() 
		{
			string sDBName = "" ; 		    
		    DataAccess daLocal = new DataAccess(); 
		    // Asks SQL Server for the database of the current connection through sysprocesses and
		    // @@spid. Returns an empty string when the query fails or yields no non-null name.
		    string sSql =  "SELECT db_name(dbid)as DbName FROM master.dbo.sysprocesses WHERE spid =@@spid" ;
							
		    try
		    {
				DataSet dsDBName = daLocal.GetDataSet(sSql) ;
		        if(dsDBName != null && dsDBName.Tables.Count > 0 && dsDBName.Tables[0].Rows.Count > 0 && dsDBName.Tables[0].Rows[0]["DbName"] != System.DBNull.Value) 
		        {
		            sDBName  = dsDBName.Tables[0].Rows[0]["DbName"].ToString() ;    
		        }	
		    } 
		    catch(Exception Ex)
		    {
				string strMsg = Ex.Message;			
		    }

		    return sDBName ;
		}	

		private static DataSet ConvertToDataset(string[] strArray)
		{
			DataSet dsUsers = null;
			// Null or empty input returns null. Otherwise one UserName string column is filled
			// with the entries, skipping empty strings, so {"a","","b"} gives rows a and b.
			if (strArray != null && strArray.Length > 0)
			{
				dsUsers = new DataSet("ASUsers") ; 

				DataTable dtUsers = new DataTable(); 
				DataColumn colName = new DataColumn();
				colName.ColumnName = "UserName";
				colName.DataType = System.Type.GetType("System.String");

				//Add all the column to Users data table
				dtUsers.Columns.Add(colName);

				//fill data in the userstable from the input array
				foreach (string strUser in strArray)
				{
					if (strUser != string.Empty)
					{
						DataRow userRow = dtUsers.NewRow();
						userRow["UserName"] = strUser;
						dtUsers.Rows.Add(userRow);
					}
				}
				dsUsers.Tables.Add(dtUsers);
			}
			return dsUsers;
		}

		/// <summary>
		/// Retrieve the collection of all users from all databases
		/// </summary>
		private static string[] GetAllCatalogUsers(string CatalogName)
		{
			DataAccess dataAccess = new DataAccess();
			string[] allUsers = null;
			// Each catalog URL that is not null is asked for users of the same catalog name. The
			// results are joined with no duplicate removal, and null is returned when there are no
			// catalogs or no users.
			string strSelect = @"SELECT Url FROM sysManagedCatalog";

			DataSet dsCatalogs = dataAccess.GetDataSet(strSelect);
			if (dsCatalogs != null && dsCatalogs.Tables.Count > 0 && dsCatalogs.Tables[0].Rows.Count>0)
			{
				ArrayList alUsers = new ArrayList();
				foreach (DataRow dr in dsCatalogs.Tables[0].Rows)
				{
					if (dr["Url"] != DBNull.Value)
					{
						string[] strUsers = AsesProxy.ASGetCatalogUsers(dr["Url"].ToString(), CatalogName);
						foreach (string strUser in strUsers)
						{
							alUsers.Add(strUser);
						}
					}
				}
				if(alUsers.Count >0 )
				{
					allUsers = new string[alUsers.Count];
					alUsers.CopyTo(allUsers, 0);
				}
			}
			return allUsers;
		}

        public static string GetASReportURL()
        {
            string strReportURL = "";
            string strPort = ":8888";
            string strTemplateEmail = "/flexnet/adminstudio/adminStudioLogon.do?startingtab=reportCenterTab";
            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings["ASReportURL"] != null)
                    strReportURL = System.Configuration.ConfigurationManager.AppSettings["ASReportURL"].ToString();

                if (strReportURL != string.Empty)
                {
                    if (strReportURL.IndexOf("/", strReportURL.Length - 1, 1) > 0)
                        strReportURL = strReportURL.Remove(strReportURL.Length - 1, 1);
                    
                    //Add the port number to the report url if there is not port number set in the url 
                    if (strReportURL.IndexOf(":", 6, (strReportURL.Length - 6)) <= 0)
                        strReportURL = strReportURL + strPort + strTemplateEmail;
                    else
                        strReportURL = strReportURL + strTemplateEmail;
                }
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
            }
            return strReportURL;
        }

        /// <summary>        
        /// Gets the encompassed underlying referred or collected type for the specified Type.  For automatic adding 
        ///     and addressing link tree navigator points. Returns the specified type, when no encompassed underlying 
        ///     Type is found.
        /// </summary>
        /// <param name="type">The type for which to evaluate the underlying Type.</param>
        /// <returns>       
        /// Returns the underlying type when one has been specified.
        ///         Returns the specified parameter, type, when a underlying reference is found. This is the case 
        ///         for all non array (of type System.Array or parameterized), non generic enumerable (of type Int32, 
        ///         String, or any implementation), and non structural (of type int or system.string) staic Types.
        /// </returns>   
        public static Type GetEncompassedReferredOrCollectedType(Type type)
        {
            // Arrays, pointers and by-ref types yield their element type. Generic types take the
            // argument of the first IList<>, ICollection<> or IEnumerable<> interface found. So
            // List<int> and int[] give int, and Dictionary<string,int> gives
            // KeyValuePair<string,int>. A non-generic type such as string, or a generic type with
            // none of these interfaces such as Nullable<int>, is returned unchanged.
            Type typeUnderlying = type;
            if (type.HasElementType)
            {
                //Represents an array of type, an implementation of ICollection, or a pointer of a Type.
                typeUnderlying = type.GetElementType();
            }
            else if (type.IsGenericType)
            {
                //Represents a type which uses generic parameters (of type GenericTypeParameterType), 
                //or an instance of a generict type (of type GenericType).............
                Type[] interfaces = type.GetInterfaces();
                foreach (Type typeInterface in interfaces)
                {
                    if (typeInterface.IsGenericType)
                    {
                        Type typeGeneric = typeInterface.GetGenericTypeDefinition();
                        //if the generic interface indicates a iterable generic collection (of type IList, ICollection or 
                        //IEnumerable)
                        if (typeGeneric == typeof(IList<>) || typeGeneric == typeof(ICollection<>) || typeGeneric == typeof(IEnumerable<>))
                        {
                            //set the collected type as the first parameterized type
                            typeUnderlying = typeInterface.GetGenericArguments()[0];
                            break;
                        }
                    }
                }
            }
            return typeUnderlying;
        }
		#endregion
	}
}
