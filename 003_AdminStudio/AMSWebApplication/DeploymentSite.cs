/*
 * Manages an application's deployment sites on a web page: it reads a company's enabled
 * "Deployment Sites" containers, renders them into a PlaceHolder as a three-column table of
 * checkboxes, and later turns the checked boxes into database changes. Each checkbox ID is a
 * container GUID, which is the only link between the rendering methods and AddDeploymentSites or
 * UpdateDeploymentSites, so the placeholder filled by DisplaySiteList or
 * DisplaySiteListByCompanyID must be the one passed back. Checking a site creates a child
 * application named with a "_deployment" suffix and a container entry for it, and every query is
 * plain SQL text with values passed through SqlEscape.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using AdminStudio.Data;
using AdminStudio.Trace;
using System.Web;

namespace AMSWebApplication
{
	public class DeploymentSite
	{
		/// <summary>
		/// Created once per instance and used by DeploymentAppCheck and UpdateDeploymentSites; the
		/// other methods create a fresh provider from the factory on each call.
		/// </summary>
		private DBProvider m_oDbProvider;  
		public DeploymentSite()
		{
			this.m_oDbProvider = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance);
		}		
		/// <summary>
		/// Doubles every single quote so the value stays inside its quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; a null input is returned as null.
		/// </summary>
		private static string SqlEscape(string strValue)
		{
			return strValue == null ? null : strValue.Replace("'", "''");
		}
		/// <summary>
		/// Returns true when at least one application names strAppID as its ParentApplicationID,
		/// i.e. deployment copies already exist for it; one row is enough, so only the first Read
		/// is checked.
		/// </summary>
		public bool DeploymentAppCheck(string strAppID)
		{
			IDataReader oReader = null;
			try
			{
				bool bFlag = false;
				string strSQL = "Select ApplicationID From AMS_Application Where  ParentApplicationID='" +  SqlEscape(strAppID) + "'";
 
				oReader = m_oDbProvider.ExecuteDatareader(System.Data.CommandType.Text,strSQL);
				if (oReader.Read()) 
				{
					bFlag = true;
				}
				else
				{
					bFlag = false;
				}
				oReader.Close();
				return bFlag;
			}
			finally
			{
				// Runs on every exit path so the reader is released even when the query or Read
				// throws.
				if (oReader != null)
					oReader.Close();
			}
		}
		// Get all deployment sites for this company where Disabled flag is not set to 1
		private ArrayList GetAllSiteList(string strAppID)
		{
			// Each element is a two-item string array, {container GUID, container name}, which
			// DisplaySiteList uses as checkbox ID and label.
			ArrayList m_SitesList = new ArrayList();
			// The subquery resolves the company that owns strAppID, so the sites listed are those
			// of that application's company, sorted by name.
			string strSQL = "SELECT C.ContainerGUID,C.ContainerName, CT.ContainerTypeGUID " +
				"FROM AMS_Containers C " +
				"INNER JOIN AMS_ContainerTypes CT ON " +
				"C.ContainerTypeGUID=CT.ContainerTypeGUID " +
				"INNER JOIN AMS_AMSObjectTypes O " +
				"ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
				"WHERE C.ParentObjectGUID=(SELECT CompanyID FROM " +
				"AMS_Application WHERE ApplicationID='"
				+ SqlEscape(strAppID) + "') AND CT.ContainerTypeName='Deployment Sites' " +
				"AND C.Disabled=0 Order by C.ContainerName";
			DataSet dataset = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance).ExecuteDataset(CommandType.Text, strSQL);
			System.Data.DataRowCollection oDataRowCollection = dataset.Tables[0].Rows;
			int iCountRow = oDataRowCollection.Count;
			for (int iCnt = 0; iCnt < iCountRow; iCnt++)
			{
				DataRow oDataRow = oDataRowCollection[iCnt];
				m_SitesList.Add(new string[]{oDataRow[0].ToString(),oDataRow[1].ToString()});
			}
			return m_SitesList;
		}
		/// <summary>
		/// Same query and result shape as GetAllSiteList, but the company is given directly instead
		/// of being looked up from an application.
		/// </summary>
		private ArrayList GetAllSiteListByCompanyID(string strCompanyID)
		{
			ArrayList m_SitesList = new ArrayList();
			string strSQL = "SELECT C.ContainerGUID,C.ContainerName, CT.ContainerTypeGUID " +
				"FROM AMS_Containers C " +
				"INNER JOIN AMS_ContainerTypes CT ON " +
				"C.ContainerTypeGUID=CT.ContainerTypeGUID " +
				"INNER JOIN AMS_AMSObjectTypes O " +
				"ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
				"WHERE C.ParentObjectGUID='" + SqlEscape(strCompanyID) + "' " +
				"AND CT.ContainerTypeName='Deployment Sites' " +
				"AND C.Disabled=0 Order by C.ContainerName";
			DataSet dataset = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance).ExecuteDataset(CommandType.Text, strSQL);
			System.Data.DataRowCollection oDataRowCollection = dataset.Tables[0].Rows;
			int iCountRow = oDataRowCollection.Count;
			for (int iCnt = 0; iCnt < iCountRow; iCnt++)
			{
				DataRow oDataRow = oDataRowCollection[iCnt];
				m_SitesList.Add(new string[]{oDataRow[0].ToString(),oDataRow[1].ToString()});
			}
			return m_SitesList;
		}//End GetAllSiteListByCompanyID

		#region DisplaySiteList
		/// <summary>
		/// Renders one checkbox per site, three to a row; when the list is empty nothing at all is
		/// added, not even the table tags.
		/// </summary>
		public void DisplaySiteList(PlaceHolder MyPlaceHolder,string strAppID)
		{
			ArrayList array = GetAllSiteList(strAppID);
			// Sites that already hold an active child of this application, used only to pre-check
			// their boxes.
			DataSet m_SelectedSites = GetSelectedSiteList(strAppID);       
			if(array.Count>0)
			{
				int intCount=0;
				Literal m_Literal= new Literal();
				m_Literal.Text = "<table>";
  
				MyPlaceHolder.Controls.Add(m_Literal);
				for(int iCnt=0;iCnt<array.Count;iCnt++)
				{
 	
					// Add Controls to PlaceHolder
					CheckBox m_CheckBox = new CheckBox();
					m_CheckBox.ID  = ((string[])array[iCnt])[0];
					m_CheckBox.Text = ((string[])array[iCnt])[1];
					// A match in the selected-sites table on this container GUID means a
					// deployment copy already exists there, so the box starts checked.
					if (m_SelectedSites.Tables[0].Select("ContainerGuid='" + SqlEscape(m_CheckBox.ID) + "'").Length !=0)
						m_CheckBox.Checked=true;
					// Position within the row: 1 for the first cell, 2 for the second, 0 for the
					// third; with 5 sites the values are 1,2,0,1,2, so rows open at the first and
					// fourth site.
					intCount =(iCnt+1)%3;
					if (intCount==1)
					{
						m_Literal = new Literal();
						m_Literal.Text = "<tr>";
						MyPlaceHolder.Controls.Add(m_Literal);		
					}
					m_Literal = new Literal();
					m_Literal.Text = "<td nowrap>";
					MyPlaceHolder.Controls.Add(m_Literal);					
					MyPlaceHolder.Controls.Add(m_CheckBox);
					m_Literal = new Literal();
					m_Literal.Text = "</td>";
					MyPlaceHolder.Controls.Add(m_Literal);
					if ((intCount==0) && (iCnt>3))
					{
						m_Literal = new Literal();
						m_Literal.Text = "</tr>";
						MyPlaceHolder.Controls.Add(m_Literal);					
					}
				}
				m_Literal = new Literal();	
				// Pads the last row with empty cells: 5 sites leave 5%3=2, so one filler cell
				// closes the row; 7 sites leave 1, so two filler cells are added; a multiple of
				// three needs only the table close.
				intCount = (int)array.Count % 3;
				if (intCount==0)
				{
					m_Literal.Text = "</table>";
				}
				else
					if (intCount==1)
					{
						m_Literal.Text =  "<td>&nbsp;</td><td>&nbsp;</td></tr></table>";
					}
					else
						if (intCount==2)
						{
							m_Literal.Text = "<td>&nbsp;</td></tr></table>";
						}
				MyPlaceHolder.Controls.Add(m_Literal);					
			}
		}//End DisplaySiteList
		#endregion

		#region DisplaySiteListByCompanyID
		/// <summary>
		/// Same three-column layout as DisplaySiteList, but no boxes are pre-checked because no
		/// application is involved.
		/// </summary>
		public void DisplaySiteListByCompanyID(PlaceHolder MyPlaceHolder, string strCompanyID)
		{
			ArrayList array = GetAllSiteListByCompanyID  (strCompanyID);
			if(array.Count > 0)
			{
				int intCount=0;
				Literal m_Literal= new Literal();
				m_Literal.Text = "<table>";			
				MyPlaceHolder.Controls.Add(m_Literal);

				for(int iCnt=0;iCnt<array.Count;iCnt++)
				{
 	
					// Add Controls to PlaceHolder
					CheckBox m_CheckBox = new CheckBox();
					m_CheckBox.ID  = ((string[])array[iCnt])[0];
					m_CheckBox.Text = ((string[])array[iCnt])[1]; 
					intCount =(iCnt+1)%3;
					if (intCount==1)
					{
						m_Literal = new Literal();
						m_Literal.Text = "<tr>";
						MyPlaceHolder.Controls.Add(m_Literal);		
					}
					m_Literal = new Literal();
					m_Literal.Text = "<td nowrap>";
					MyPlaceHolder.Controls.Add(m_Literal);					
					MyPlaceHolder.Controls.Add(m_CheckBox);
					m_Literal = new Literal();
					m_Literal.Text = "</td>";
					MyPlaceHolder.Controls.Add(m_Literal);
					if ((intCount==0) && (iCnt>3))
					{
						m_Literal = new Literal();
						m_Literal.Text = "</tr>";
						MyPlaceHolder.Controls.Add(m_Literal);					
					}
				}
				m_Literal = new Literal();	
				intCount = (int)array.Count % 3;
				if (intCount==0)
				{
					m_Literal.Text = "</table>";
				}
				else
					if (intCount==1)
					{
						m_Literal.Text =  "<td>&nbsp;</td><td>&nbsp;</td></tr></table>";
					}
					else
						if (intCount==2)
						{
							m_Literal.Text = "<td>&nbsp;</td></tr></table>";
						}
				MyPlaceHolder.Controls.Add(m_Literal);					
			}
		}//End DisplaySiteListByCompanyID
		#endregion
		#region GetSelectedSiteList
		/// <summary>
		/// Returns the deployment-site containers in the application's company that hold a child of
		/// strAppID whose status is marked active, with container and child names; disabled
		/// containers, as 0 or null, are excluded.
		/// </summary>
		private DataSet GetSelectedSiteList(string strAppID)
		{
			string strSQL =	"Select C.ContainerGUID,ACE.ContainedObjectGUID,  C.ContainerName,A.ApplicationLName  " +																		
				"FROM AMS_Containers C INNER JOIN AMS_ContainerTypes CT  " +
				"ON C.ContainerTypeGuid=CT.ContainerTypeGUID  " +
				"INNER JOIN AMS_ContainerEntries ACE ON " +
				" C.ContainerGUID=ACE.ContainerGUID " +
				" INNER JOIN AMS_Application A ON  " +
				"ACE.ContainedObjectGUID=A.ApplicationID  " +
				"INNER JOIN AMS_ApplicationStatus AST ON  " +
				"A.AppStatusID=AST.StatusID " +
				" WHERE CT.ContainerTypeName='Deployment Sites' AND  " +
				"CT.CompanyID=(SELECT CompanyID FROM AMS_Application " +
				" WHERE ApplicationID='" + SqlEscape(strAppID) + "') AND " +
				" A.ParentApplicationID='" + SqlEscape(strAppID) + "' AND  " +
				"(C.Disabled is null or C.Disabled=0) AND  " +
				"(AST.IsActive=1)  " +
				"ORDER BY C.ContainerName";
			return AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance).ExecuteDataset(CommandType.Text,strSQL);
		}//End GetSelectedSiteList
		#endregion

		#region AddDeploymentSites
		/// <summary>
		/// Reads the checkboxes DisplaySiteList added, so the placeholder must still hold them with
		/// their posted Checked state when this runs. strObjID is passed straight to
		/// CreateContainerEntry for each new entry.
		/// </summary>
		public void AddDeploymentSites(PlaceHolder MyPlaceHolder, string strAppID, string strCompanyID, 
			string strContractID, string strAppLName ,string strObjID)
		{
			foreach(Control ctrl in MyPlaceHolder.Controls)
			{
				// Comparing the type name picks the checkboxes out from the Literal controls that
				// carry the table markup.
				if (ctrl.ToString()=="System.Web.UI.WebControls.CheckBox")
				{					
					CheckBox chkBox= ctrl as CheckBox;
					if (chkBox.Checked)
					{						
						// The copy name is derived from strAppLName, so every checked site gets a
						// copy with the same name.
						string strCopyAppLName = GetDeploymentName(strAppLName); 

						string strCopyAppID = AMS_APP.CreateNewApplicationInDB(strCompanyID, strContractID, 
							HttpContext.Current.Session["PersonID"].ToString(), 3, strCopyAppLName); 
						DBProvider oDbProvider = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance);
						// Links the new copy to the chosen site (the checkbox ID is the container
						// GUID) and to the parent application strAppID.
						AMS_APP.CreateContainerEntry(chkBox.ID,strObjID,strCopyAppID,strAppID,
						oDbProvider);
					}
				}
			}
		}
		/// <summary>
		/// Keeps at most 69 characters of the name and appends "_deployment" (11 characters), so a
		/// 100-character name becomes 69 + 11 = 80 characters; a null name throws on Length.
		/// </summary>
		private string GetDeploymentName(string sAppName)
		{
			string deploymentSufix = "_deployment";
			if(sAppName.Length > 69)
			{
				sAppName = sAppName.Substring(0,69);
			}
			sAppName += deploymentSufix; 
			return sAppName;
		}
		//End AddDeploymentSites
		#endregion
		#region UpdateDeploymentSites
		public void UpdateDeploymentSites(PlaceHolder MyPlaceHolder, string strAppID)
		{
			String strSQL;
			foreach(Control ctrl in MyPlaceHolder.Controls)
			{
				if (ctrl.ToString()=="System.Web.UI.WebControls.CheckBox")
				{					
					CheckBox chkBox= ctrl as CheckBox;
					strSQL = "Select C.ContainerGUID, ACE.ContainedObjectGUID,  " +
						"C.ContainerName,A.ApplicationLName " +
						"FROM AMS_Containers C INNER JOIN AMS_ContainerTypes CT  " +
						"ON C.ContainerTypeGuid=CT.ContainerTypeGUID " +
						"INNER JOIN AMS_ContainerEntries ACE ON C.ContainerGUID=ACE.ContainerGUID " +
						" INNER JOIN AMS_Application A ON ACE.ContainedObjectGUID=A.ApplicationID " +
						" WHERE CT.ContainerTypeName='Deployment Sites' AND " +
						" CT.CompanyID=(SELECT CompanyID FROM AMS_Application " +
						" WHERE ApplicationID='" + SqlEscape(strAppID) + "') AND " +
						" A.ParentApplicationID='" + SqlEscape(strAppID) + "' AND  " +
						" C.ContainerGUID='" + SqlEscape(chkBox.ID) + "'";
					// Counts children of strAppID already held by this site's container; unlike
					// GetSelectedSiteList there is no status filter, so inactive children count
					// too.
					int iCountRows =m_oDbProvider.ExecuteDataset(CommandType.Text,strSQL).Tables[0].Rows.Count ;
					if (chkBox.Checked)
					{
						if (iCountRows >0)
						{
							strSQL = "UPDATE AMS_APPLICATION SET AppStatusID=0  WHERE ApplicationID=" +
								"(SELECT A.ApplicationID FROM  AMS_Containers C INNER JOIN " +
								"AMS_ContainerTypes CT  " +
								"ON C.ContainerTypeGuid=CT.ContainerTypeGUID INNER  " +
								"JOIN AMS_ContainerEntries ACE ON " +
								" C.ContainerGUID=ACE.ContainerGUID INNER JOIN " +
								" AMS_Application A ON ACE.ContainedObjectGUID=A.ApplicationID " +
								" WHERE CT.ContainerTypeName='Deployment Sites' AND" +
								" CT.CompanyID=(SELECT CompanyID FROM AMS_Application " +
								" WHERE ApplicationID='" + SqlEscape(strAppID) + "') AND " +
								" A.ParentApplicationID='" + SqlEscape(strAppID) + "' AND  " +
								"C.ContainerGUID='" + SqlEscape(chkBox.ID) + "')" ;
							m_oDbProvider.ExecuteNonQuery(CommandType.Text,strSQL);
						}
						else
						{
							DBProvider oDbProvider = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance);
							// A new copy needs the parent's contract, company and name, which the
							// caller does not pass here, so they are read from the parent row.
							strSQL = "Select ContractID, CompanyID, ApplicationLName " +
								"  From AMS_Application Where " +
								"ApplicationID='" + SqlEscape(strAppID) + "'";
							 
							IDataReader oNewApplicationDataReader= oDbProvider.ExecuteDatareader(System.Data.CommandType.Text,strSQL);
							if (oNewApplicationDataReader.Read())
							{
								string strCompanyID = Convert.ToString(oNewApplicationDataReader[oNewApplicationDataReader.GetOrdinal("CompanyID")]).ToString();
								string strContractID = Convert.ToString(oNewApplicationDataReader[oNewApplicationDataReader.GetOrdinal("ContractID")]).ToString();
								string strAppLName = Convert.ToString(oNewApplicationDataReader[oNewApplicationDataReader.GetOrdinal("ApplicationLName")]);
								string strCopyAppLName = GetDeploymentName(strAppLName); 

								string strCopyAppID = AMS_APP.CreateNewApplicationInDB(strCompanyID, strContractID, 
									HttpContext.Current.Session["PersonID"].ToString(), 3, strCopyAppLName); 
								// The object GUID for the AMS_Application type is looked up here
								// because, unlike AddDeploymentSites, this method receives no
								// strObjID.
								strSQL ="SELECT ObjectGUID FROM AMS_AMSObjectTypes WHERE ObjectName='AMS_Application'";
								// Closed before the next query runs on the same provider.
								oNewApplicationDataReader.Close();
								IDataReader oGetObjectDataReader= oDbProvider.ExecuteDatareader(System.Data.CommandType.Text,strSQL);
								if (oGetObjectDataReader.Read())
								{
									string strObjID = Convert.ToString(oGetObjectDataReader[oGetObjectDataReader.GetOrdinal("ObjectGUID")]).ToString();
									DBProvider dbProvider = AdminStudio.Data.DbProviderFactory.Create(WebTrace.Instance);
									AMS_APP.CreateContainerEntry(chkBox.ID,strObjID,strCopyAppID,strAppID,
									dbProvider);
								}
								oGetObjectDataReader.Close();
							}
						}
					}
					else
						if (iCountRows >0)
						{
							// Same subquery as the checked branch, but writes status 1 to the
							// existing child.
							strSQL = "UPDATE AMS_APPLICATION SET ApPStatusID=1  WHERE ApplicationID=" +
								"(SELECT A.ApplicationID FROM  AMS_Containers C INNER JOIN " +
								"AMS_ContainerTypes CT  " +
								"ON C.ContainerTypeGuid=CT.ContainerTypeGUID INNER  " +
								"JOIN AMS_ContainerEntries ACE ON " +
								" C.ContainerGUID=ACE.ContainerGUID INNER JOIN " +
								" AMS_Application A ON ACE.ContainedObjectGUID=A.ApplicationID " +
								" WHERE CT.ContainerTypeName='Deployment Sites' AND" +
								" CT.CompanyID=(SELECT CompanyID FROM AMS_Application " +
								" WHERE ApplicationID='" + SqlEscape(strAppID) + "') AND " +
								" A.ParentApplicationID='" + SqlEscape(strAppID) + "' AND  " +
								"C.ContainerGUID='" + SqlEscape(chkBox.ID) + "')" ;
							m_oDbProvider.ExecuteNonQuery(CommandType.Text,strSQL);
						}
				}
			}
		}//End UpdateDeploymentSites
		#endregion
	}//End Class
}//End NameSpace
