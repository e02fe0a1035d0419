/*
 * Builds HTML notification emails for issue, workflow, data-change, approval and SLA events and
 * passes them to AMSTemplateEmailer.SendEmail. A typical sender reads the From address from
 * company preferences and gathers recipients through GetEmailIdList and GetEmailRecipients. It
 * then loads a template and applies AMSTokenHelper.ReplaceTokens, DefaultTemplateReplacements and
 * AddComments in that order, before building the subject and the [Destination] link. Callers set
 * the public Comments, AdditionalComments and AdditionalRecepients fields before a send, and
 * AddComments rewrites the two comment fields. Every sender except SendApprovalEmail raises the
 * static OnEmailSent event just before sending, and catches and logs its own exceptions.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Data;
using System.Text;
using System.Net.Mail;

using AdminStudio;
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AMSBusinessLayer;
using AdminStudio.AutomationEvents;
using System.Xml.Serialization;
using System.Security;
using System.Collections.Generic;
using WFMCompanyPreferences;

namespace AdminStudio.Mail
{
	/// <summary>
	/// Used to send email
	/// </summary>
	public class AMSEmailer
	{
		/// <summary>IsChanged of a data change mail for a first submission.</summary>
		public enum EmailSubmissionStatus { Submit = 0 }

		/// <summary>IsServicer of a data change mail to the business user.</summary>
		public enum EmailToType { EmailToTypeBusinessUser = 0 }

		/// <summary>
		/// GetEmailRecipients appends this text verbatim after the list recipients, with a
		/// semicolon between them when the list part is not empty. These addresses never pass
		/// through ProcessExclusions and are not in the ArrayList handed to OnEmailSent.
		/// SendApprovalEmail ignores this field and sends only to its emailAddress argument.
		/// </summary>
		public string AdditionalRecepients="";
		/// <summary>
		/// AddComments renders this HTML-encoded after the Comments block, under an 'Additional
		/// Comments' header. AddComments then replaces the field with that wrapped HTML, so the
		/// instance keeps the wrapped form after a send, and a second send on the same instance
		/// starts from it. Null or empty adds nothing.
		/// </summary>
		public string AdditionalComments = "";
		/// <summary>
		/// AddComments renders this HTML-encoded under a 'Comments' header, before the closing body
		/// tag. SendWFEditEmail can replace it: EditTemplateReplacements stores the edit comment
		/// here when the template has no [EditStepText] token. Like AdditionalComments, it holds
		/// the wrapped HTML once AddComments has run.
		/// </summary>
		public string Comments ="";

        /// <summary>
        /// Static, so a handler attached once sees sends from every AMSEmailer instance. Senders
        /// raise it with the recipient ArrayList and the event kind, after the body is built and
        /// before SendEmail. That list excludes AdditionalRecepients and, for issue mails, the
        /// IssueOwner. A handler that throws lands in the sender's catch block, and that mail is
        /// then not sent.
        /// </summary>
        public static event EmailSentEvent OnEmailSent;

        /* Member variables */
        private string m_LoggedPersonID = string.Empty;
        /// <summary>
        /// Filled once by the constructor through GetBaseEmailTemplatePath, which only assigns it
        /// while it is still empty.
        /// </summary>
        private string m_EmailTemplatePath = string.Empty;
        /// <summary>
        /// Every query, business object, preference lookup and AMSTemplateEmailer in this class
        /// uses this provider, and the trace log is taken from it as well.
        /// </summary>
        private AdminStudio.Data.DBProvider m_oDbProvider;
        /// <summary>
        /// The catch blocks log here. Most log only the exception message, while AddComments and
        /// GetApplicationItemList pass the whole exception object.
        /// </summary>
        private TraceLog m_Trace;

        /// <summary>
		/// Initializes a new instance of the <see cref="AMSEmailer"/> class.
		/// </summary>
		/// <param name="dbProvider">DBProvider</param>
		/// <param name="LoggedPersonID">Person Id</param>
        public AMSEmailer(AdminStudio.Data.DBProvider dbProvider, string LoggedPersonID)
		{
            m_oDbProvider = dbProvider;
            // The provider is used before anything checks it, so a null dbProvider fails here with
            // a NullReferenceException. The trace must be set before any helper that logs can run.
            m_Trace = dbProvider.GetTraceObject();
            this.m_LoggedPersonID = LoggedPersonID;
			// m_EmailTemplatePath is still empty at this point, so GetBaseEmailTemplatePath always
			// takes its fill-in branch during construction.
			m_EmailTemplatePath = GetBaseEmailTemplatePath();
		}

		/// <summary>
		/// Escapes a value for use inside a quoted SQL literal.
		/// </summary>
		/// <param name="value">value</param>
		/// <returns>escaped value</returns>
		private static string EscapeSqlValue(string value)
		{
			// Doubles each single quote so the value can sit inside a '...' literal in the SQL
			// strings below; for example it's becomes it''s. Null stays null, which string.Format
			// and concatenation render as an empty literal ''. Numeric placeholders, such as
			// EventType in ProcessExclusions, are formatted directly and never pass through here.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Adds the comments.
		/// </summary>
		/// <param name="strBody">String Body</param>
		/// <returns>modified string</returns>
		private string AddComments(string strBody)
		{
			try
			{
				// The encoded Comments block goes before the first '</body>'. The code looks for
				// '</Body>' instead when the lowercase form is missing or sits at index 0, and
				// appends the block to the end when neither is found past index 0. Example: in
				// '<html><body>Hi</body></html>' the tag is at 14, giving '<html><body>Hi' + block
				// + '</body></html>'. Other spellings such as '</BODY>' are not searched.
				if(this.Comments!=null && this.Comments.Length > 0)
				{
					// The field is overwritten with the header plus the encoded text, so after
					// this call it holds HTML rather than the caller's plain text. HtmlEncode
					// stops user text from acting as markup, while the header itself stays raw
					// HTML.
					this.Comments = "<br><br>Comments:<hr size='1' color='#CCCCCC'><br>" + HttpUtility.HtmlEncode(this.Comments);
					int nInsertPoint = strBody.IndexOf("</body>");
					if(nInsertPoint < 1)
					{
						nInsertPoint = strBody.IndexOf("</Body>");
					}

					if(nInsertPoint > 0)
					{
						
						string strFirst = strBody.Substring(0, nInsertPoint);
						string strSecond = strBody.Substring(nInsertPoint, strBody.Length-nInsertPoint);
						strBody = strFirst + this.Comments + strSecond;
					}
					else
					{
						strBody += this.Comments;
					}
				}

				// This runs after the Comments block is inserted. The new search finds the same
				// closing tag, now further right, so Additional Comments lands after Comments and
				// still before '</body>'.
				if(this.AdditionalComments!=null && this.AdditionalComments.Length > 0)
				{
					this.AdditionalComments = "<br><br>Additional Comments:<hr size='1' color='#CCCCCC'><br>" + HttpUtility.HtmlEncode(this.AdditionalComments);
					int nInsertPoint = strBody.IndexOf("</body>");
					if(nInsertPoint < 1)
					{
						nInsertPoint = strBody.IndexOf("</Body>");
					}

					if(nInsertPoint > 0)
					{
						
						string strFirst = strBody.Substring(0, nInsertPoint);
						string strSecond = strBody.Substring(nInsertPoint, strBody.Length-nInsertPoint);
						strBody = strFirst + this.AdditionalComments + strSecond;
					}
					else
					{
						strBody += this.AdditionalComments;
					}
				}
			}
			catch(Exception e)
			{
                // On an exception the body is returned as far as it was built, and callers carry
                // on and send it.
                m_Trace.LogError(e);
			}

			return strBody;
		}

		/// <summary>
		/// Gets the AMS web server.
		/// </summary>
		/// <returns>AMS web server</returns>
		private string GetAMSWebServer()
		{
            // An empty setting falls back to Server.MapPath("~"), which is the application's
            // file-system root and needs a current HTTP request. A slash is then appended when
            // missing, so callers can concatenate relative pages such as 'aspx/emailresponse.aspx'
            // directly; a MapPath result also gets a forward slash after its file-system path.
            string aMSWebServer = ConfigurationManager.AppSettings.Get("AMSWebServer");
            if (aMSWebServer == "")
            {
                aMSWebServer = System.Web.HttpContext.Current.Server.MapPath("~");
            }
            if (!aMSWebServer.EndsWith("/"))
            {
                aMSWebServer += "/";
            }
             return aMSWebServer;
		}

		/// <summary>
		/// Gets the AMS SMTP server.
		/// </summary>
		/// <returns>AMS SMTP server</returns>
		private string GetAMSSMTPServer()
		{
            return ConfigurationManager.AppSettings.Get("AMSSMTPServer");
		}
		
		/// <summary>
		/// Gets the email address for the system
		/// </summary>
		/// <returns>email address</returns>
		private string GetSystemEmailAddress()
		{
			// The From address comes from company preferences through GetConfigurationValue, while
			// the web server address is read from appSettings.
			return GetConfigurationValue("AMSEmailAddress");
		}


		/// <summary>
		/// Gets Company Name for the system
		/// </summary>
		/// <returns>company name</returns>
		private string GetCompanyName()
		{
			return GetConfigurationValue("AMSCompanyName");
			}

		/// <summary>
		/// Gets the Send Email To AutoImportedUsers flag
		/// </summary>
		/// <returns>string</returns>
		private string GetSendEmailToAutoImportedUsersFlag()
		{
			// GetUserEmailAddress converts this string with Convert.ToInt32. A null value counts
			// as 0, which means auto-imported users get no address.
			return GetConfigurationValue("SendEmailToAutoImportedUsers");
		}

		/// <summary>
		/// Read by GetEmailIdList. Only when it converts to 1 is the application's uploader added
		/// to item-level recipient lists.
		/// </summary>
		private string GetSendEmailRequesterFlag()
		{
			return GetConfigurationValue("SendEmailRequester");
			
		}

		/// <summary>
		/// Gets Email Subject value
		/// </summary>
		/// <returns>string</returns>
		private string GetEmailSubject()
            {
			// The default subject that GetEmailSubject and both SLA senders use when a template
			// has no subject of its own.
			return GetConfigurationValue("EmailSubject");
		}

                /// <summary>
                /// SendApprovalEmail appends the approver's full name to the subject only when this
                /// value is exactly "1".
                /// </summary>
                private string GetIncludeUserNameInEmailSubjectFlag()
                {
                        return GetConfigurationValue("IncludeUserNameInEmailSubject");
                }

		/// <summary>
		/// GetProductName reads the ProductName preference through this wrapper.
		/// </summary>
		private string GetProductNameValue()
		{
			return GetConfigurationValue("ProductName");
		}


		/// <summary>
		/// Nothing is cached here. Each call builds a new CompanyPreferences for the logged person
		/// and reads a single key, so repeated lookups pay for a fresh instance each time. One
		/// example is GetProductName, called for both body and subject.
		/// </summary>
		private string GetConfigurationValue(string key)
		{
            return new CompanyPreferences(m_oDbProvider, m_LoggedPersonID, "", "", false).GetPreferenceValue(key);

		}

		/// <summary>
		/// Gets the name of the current application
		/// </summary>
		/// <param name="ApplicationID">Application Id</param>
		/// <returns>application name</returns>
		private string GetApplicationName(string ApplicationID)
		{
			// ExecuteScalar gives null when no application row matches, and that case returns an
			// empty string here. A NULL column comes back as DBNull, whose ToString() is also an
			// empty string.
			string SQL = string.Format("Select ApplicationLName From AMS_Application with (nolock) Where ApplicationID = '{0}'", EscapeSqlValue(ApplicationID));
            object appName = m_oDbProvider.ExecuteScalar(CommandType.Text, SQL);
			if(appName != null) {
				return appName.ToString();
			} else {
				return "";
			}
		}

		/// <summary>
		/// Gets the rollback comments for the application item
		/// </summary>
		/// <param name="strApplicationItemID">Application Item Id</param>
		/// <param name="strApplicationID">Application Id</param>
		/// <returns>comments</returns>
		private string GetRollbackComments(string strApplicationItemID, string strApplicationID)
		{
			string strComment = "";
			// Reads audit rows of code 101 for this item and application, newest ChangedDate
			// first. Only the first row is looked at: a NULL comment there gives an empty string
			// even if older rows have text, because both paths break out of the loop.
			string sSql = string.Format("SELECT * FROM AMS_AuditTrail with (nolock)  WHERE AuditTablePK = '{0}' AND ApplicationID = '{1}' AND AuditTypeCode = {2} ORDER BY ChangedDate DESC", EscapeSqlValue(strApplicationItemID), EscapeSqlValue(strApplicationID), 101);
            DataSet dsAuitTrail = m_oDbProvider.ExecuteDataset(CommandType.Text, sSql);
			if((dsAuitTrail!= null) && (dsAuitTrail.Tables.Count > 0) && (dsAuitTrail.Tables[0].Rows.Count > 0))
			{
                foreach (DataRow row in dsAuitTrail.Tables[0].Rows)
                {
                    Object textObj = row["Comment"];
                    if (Convert.IsDBNull(textObj))
                    {
                        break;
                    }
                    strComment = Convert.ToString(textObj);
                    break;

                }
            }
			
			return strComment;
		}

		/// <summary>
		/// Gets the text for the issue.
		/// </summary>
		/// <param name="IssueID">Issue Id</param>
		/// <returns>Issue text</returns>
		private string GetIssueText(string IssueID)
		{
			// An unknown issue id gives an empty string. DefaultTemplateReplacements then encodes
			// the text and turns CRLF pairs into <BR>.
			string SQL = string.Format("Select IssueText From AMS_Issues with (nolock) Where IssueID = '{0}'", EscapeSqlValue(IssueID));
            object issueText = m_oDbProvider.ExecuteScalar(CommandType.Text, SQL);
            if (issueText != null)
            {
                return issueText.ToString();
            }
            else
            {
                return "";
            }
		}

		/// <summary>
		/// Gets the contract id by app ID.
		/// </summary>
		/// <param name="ApplicationID">Application Id</param>
		/// <returns>Contract Id</returns>
		private string GetContractIDByAppID(string ApplicationID)
		{
			// The rollback and workflow senders use this to get the contract id that
			// GetEmailIdList needs for project lists and exclusions. No matching row gives an
			// empty string.
			string SQL = string.Format("Select ContractID From AMS_Application with (nolock) Where ApplicationID = '{0}'", EscapeSqlValue(ApplicationID));
            object ContractID = m_oDbProvider.ExecuteScalar(CommandType.Text, SQL);
            if (ContractID != null)
            {
                return ContractID.ToString();
            }
            else
            {
                return "";
            }
		}

		/// <summary>
		/// Gets the name of the contract.
		/// </summary>
		/// <param name="ApplicationID">Application Id</param>
		/// <returns>Contract Name</returns>
		private string GetContractName(string ApplicationID)
		{
			// Joins the contract to the application to get its name, which fills [ProjectName] in
			// bodies and subjects. No matching row gives an empty string.
			string SQL = string.Format("Select contractName from AMS_Contracts A with (nolock) inner join AMS_Application B with (nolock) on A.ContractID=B.ContractID where ApplicationID= '{0}'", EscapeSqlValue(ApplicationID));
            object ContractName = m_oDbProvider.ExecuteScalar(CommandType.Text, SQL);
            if (ContractName != null)
            {
                return ContractName.ToString();
            }
            else
            {
                return "";
            }
		}

		/// <summary>
		/// Gets the name of the major minor.
		/// </summary>
		/// <param name="ApplicationID">application id</param>
		/// <returns>name</returns>
		private string GetCurrentMajorMinorNameByAppID(string ApplicationID)
		{
            IDataReader reader = null;
			
			string strMajorMinorName="";
			
			try
			{
				// Reads the major item name and minor item description of the application's
				// current step and joins them as 'major/minor'; 'Build' and 'Review' give
				// 'Build/Review'. No matching row leaves an empty string. There is no catch, so
				// query errors reach the caller, while finally still closes the reader.
				string myQuery = "select wfmajor.wfmajoritemname, wfminor.wfminoritemdesc as majorminor from ams_wfminoritemtpl wfminor  with (nolock) ,ams_wfmajoritemtpl wfmajor, ams_application a where a.currentwfmajoritemid=wfmajor.wfmajoritemid and a.currentwfminoritemid=wfminor.wfminoritemid and a.applicationid='"+EscapeSqlValue(ApplicationID)+"'";
                reader = m_oDbProvider.ExecuteDatareader(CommandType.Text, myQuery);
				
				if (reader!=null)
				{	
                    if (reader.Read())
                    {
                        string majorName = reader[0].ToString();
                        string strMinorName = reader[1].ToString();
                        strMajorMinorName = majorName + "/" + strMinorName;
                    }
				}
			}
			finally 
			{
				if(reader != null)
				{
					reader.Close();	
				}
			}

			return strMajorMinorName;
		}


		/// <summary>
		/// Gets the name of the major minor.
		/// </summary>
		/// <param name="ApplicationID">application id</param>
		/// <param name="currentStepID">current step id</param>
		/// <returns>name</returns>
		private string GetMajorMinorNameByAppID(string ApplicationID, string currentStepID)
		{
			string strMajorMinorName=string.Empty;
			string strMajor = string.Empty;
			string strMinor = string.Empty;
			
			// A non-empty id is looked up as a minor workflow template, and if found its own major
			// name and description are used. If it is not found, or the id is empty, the
			// application's current step is used instead. A null id throws on Length, and the
			// calling method's catch logs it.
			if(currentStepID.Length > 0)
			{
                WFMinorItemTpl wfMinorItg = WFMinorItemTpl.get_Instance(m_oDbProvider, currentStepID);
				if(wfMinorItg != null)
				{
					string majorName = wfMinorItg.MajorItemName;
					strMinor = wfMinorItg.WFMinorItemDesc;
					strMajorMinorName = majorName + "/" + strMinor;				
				}
				else
				{
					strMajorMinorName = GetCurrentMajorMinorNameByAppID(ApplicationID);
				}
			}
			else
			{
				strMajorMinorName = GetCurrentMajorMinorNameByAppID(ApplicationID);
			}

				return strMajorMinorName;
		}

		/// <summary>
		/// Gets the application item list.
		/// </summary>
		/// <param name="ApplicationID">Application Id</param>
		/// <returns>Collection</returns>
		private ArrayList GetApplicationItemList(string ApplicationID)
		{
			// Query the database for the email to addresses
			ArrayList arrNames;
			arrNames = new ArrayList();
					
            AdminStudio.Data.DataAccess oDataAccess = new AdminStudio.Data.DataAccess();
			string SQL;

			try 
			{
				// Each entry is a two-element string array: the item description, then its data
				// text. Only application items with datawftype 1 and majorminortype 2 are read,
				// ordered by major sort order and then minor sort order.
				SQL = "select dminor.dataminoritemdesc, ai.datatext  from ams_applicationitem ai with (nolock) , ams_datamajoritemtpl dmajor with (nolock) , ams_dataminoritemtpl dminor  with (nolock)  where ai.datawftype=1 and  ai.majorminortype=2 and ai.applicationid='"+EscapeSqlValue(ApplicationID)+"' and dminor.dataminoritemid=ai.itemid and dminor.datamajoritemid=dmajor.datamajoritemid order by dmajor.sortorder, dminor.sortorder";
                DataSet ds;
                ds = m_oDbProvider.ExecuteDataset(CommandType.Text, SQL);
                DataRowCollection rows = ds.Tables[0].Rows;
				foreach(DataRow row in rows)
				{
					string[] strItem = new string[2];
					strItem[0] = row[0].ToString();
					strItem[1] = row[1].ToString();
					arrNames.Add(strItem);	
				}
				
			}
			catch(Exception e) 
			{
                m_Trace.LogError(e);
			}
			// On a failure the list built so far, possibly empty, is returned and the error is
			// logged.
			return arrNames;
		}

		/// <summary>
		/// Default template replacements.
		/// </summary>
		/// <param name="strBody">String Body</param>
		/// <param name="ApplicationID">ApplicationId</param>
		/// <param name="IsChanged">IsChanged</param>
		/// <param name="AdditionalText">AdditionalText</param>
		/// <param name="IssueID">IssueId</param>
		/// <param name="strApplicationItemID">strApplicationItemID</param>
		/// <returns>string</returns>
		private string DefaultTemplateReplacements(string strBody, string ApplicationID, int IsChanged, string AdditionalText, string IssueID, string strApplicationItemID)
		{
            // Each token is checked with IndexOf before Replace, so the database or preference
            // lookup behind it runs only when the template uses it. Database text is HTML-encoded,
            // while the web server, company name and product name are inserted raw. Everything
            // sits in one try: an exception in one token stops the rest, leaves later tokens in
            // the body, and the partly replaced text is still returned.
            try
            {
                if (strBody.IndexOf("[AMSWebServer]") > -1)
                {
                    strBody = strBody.Replace("[AMSWebServer]", GetAMSWebServer());
                }

                if (strBody.IndexOf("[CompanyName]") > -1)
                {
                    strBody = strBody.Replace("[CompanyName]", GetCompanyName());
                }
                if (strBody.IndexOf("[AppUploadPath]") > -1)
                {
                    // An Application business object is built only when this token is present, and
                    // its UploadPath is HTML-encoded before insertion.
                    AMSBusinessLayer.Application oApplication = new AMSBusinessLayer.Application(m_oDbProvider, ApplicationID);
                    strBody = strBody.Replace("[AppUploadPath]", HttpUtility.HtmlEncode(oApplication.UploadPath));
                }

                if (strBody.IndexOf("[CustomerName]") > -1)
                {
                    // GetCustomerName returns the logged person's UserName, so this token shows
                    // the user behind the send.
                    strBody = strBody.Replace("[CustomerName]", HttpUtility.HtmlEncode(GetCustomerName()));
                }

                if (strBody.IndexOf("[ProjectName]") > -1)
                {
                    strBody = strBody.Replace("[ProjectName]", HttpUtility.HtmlEncode(GetContractName(ApplicationID)));
                }

                if (strBody.IndexOf("[ApplicationName]") > -1)
                {
                    strBody = strBody.Replace("[ApplicationName]", HttpUtility.HtmlEncode(GetApplicationName(ApplicationID)));
                }

                // The two tokens are matched as one literal. IsChanged 1 gives 'changed' and any
                // other value gives 'rejected'. SendWFEditEmail passes 1, the issue, rollback and
                // workflow senders pass 0, and the two data-change senders and
                // SendAppStatusChangeEmail pass their caller's value.
                if (strBody.IndexOf("[Changed][Rejected]") > -1)
                {
                    if (IsChanged == 1)
                    {
                        strBody = strBody.Replace("[Changed][Rejected]", "changed");
                    }
                    else
                    {
                        strBody = strBody.Replace("[Changed][Rejected]", "rejected");
                    }
                }

                if (strBody.IndexOf("[Major]/[Minor]") > -1)
                {
                    // The last parameter is used as the step id here. The workflow senders pass a
                    // step id, SendRollbackEmail passes an application item id, and an empty value
                    // falls back to the application's current step.
                    strBody = strBody.Replace("[Major]/[Minor]", HttpUtility.HtmlEncode(GetMajorMinorNameByAppID(ApplicationID, strApplicationItemID)));
                }

                // HTML-encoding happens before CRLF pairs become <BR>, so the inserted tags stay
                // markup. With an empty IssueID the token is left in the body.
                if ((IssueID != "") && (strBody.IndexOf("[IssueText]") > -1))
                {
                    string strIssueText = GetIssueText(IssueID);
                    strIssueText = HttpUtility.HtmlEncode(strIssueText).Replace("\r\n", "<BR>");
                    strBody = strBody.Replace("[IssueText]", strIssueText);
                }

                // Filled only when the last parameter is non-empty; with an empty value the token
                // stays in the body.
                if ((strBody.IndexOf("[RollbackText]") > -1) && (strApplicationItemID.Length > 0))
                {
                    strBody = strBody.Replace("[RollbackText]", HttpUtility.HtmlEncode(GetRollbackComments(strApplicationItemID, ApplicationID)));
                }

                if (strBody.IndexOf("[TimeSpent]") > -1)
                {
                    try
                    {
                        // AdditionalText holds minutes. For 1500, the TimeSpan prints as
                        // 1.01:00:00; dropping the last three characters gives '1.01:00', and the
                        // replacements turn that into '1 days 01 hours 00 minutes'. For 90,
                        // '01:30:00' becomes '01 hours 30 minutes'. Zero, negative or null input
                        // gives 'N/A'. Text that is not an integer, including the empty string
                        // several senders pass, throws and falls to the catch below.
                        if (Convert.ToInt32(AdditionalText) > 0)
                        {
                            TimeSpan tsts = new TimeSpan(0, 0, Convert.ToInt32(AdditionalText), 0);
                            AdditionalText = tsts.Duration().ToString().Substring(0, tsts.Duration().ToString().Length - 3);
                            AdditionalText = AdditionalText.Replace(".", " days ");
                            AdditionalText = AdditionalText.Replace(":", " hours ");
                            AdditionalText += " minutes";
                            strBody = strBody.Replace("[TimeSpent]", AdditionalText);
                        }
                        else
                        {
                            strBody = strBody.Replace("[TimeSpent]", "N/A");
                        }
                    }
                    catch (System.Exception)
                    {
                        // Non-numeric text is inserted HTML-encoded as given, so an empty
                        // AdditionalText simply removes the token.
                        strBody = strBody.Replace("[TimeSpent]", HttpUtility.HtmlEncode(AdditionalText));
                    }
                }

                if (strBody.IndexOf("[AssignedUser]") > -1)
                {
                    // The passed value only acts as a switch here. When it is non-empty it is
                    // replaced by the application's CurrentWFMinorItemID, unless that column is
                    // NULL. A missing application row makes ExecuteScalar return null, which gives
                    // an empty step id. With an empty parameter the token is left untouched.
                    if (strApplicationItemID != "")
                    {
                        object stepID = m_oDbProvider.ExecuteScalar(CommandType.Text, String.Format("SELECT CurrentWFMinorItemID FROM AMS_Application WHERE ApplicationID = '{0}'", EscapeSqlValue(ApplicationID)));
                        if (!Convert.IsDBNull(stepID))
                        {
                            strApplicationItemID = Convert.ToString(stepID);
                        }

                        string assignedNames = AssignedNames(ApplicationID, strApplicationItemID);
                        if (!(string.IsNullOrEmpty(assignedNames)))
                        {
                            strBody = strBody.Replace("[AssignedUser]", HttpUtility.HtmlEncode(assignedNames));
                        }
                        else
                        {
                            // When nobody is assigned, the token is removed rather than left in
                            // the mail.
                            strBody = strBody.Replace("[AssignedUser]", String.Empty);
                        }
                    }
                }

                if (strBody.IndexOf("[ApplicationDataItem]") > -1)
                {
                    // Each item becomes 'description: value<br>', with '~' turned into '-' in the
                    // value before encoding; for example ('Version', '1~2') gives 'Version:
                    // 1-2<br>'. An empty list removes the token.
                    ArrayList appItemList = new ArrayList();
                    appItemList = GetApplicationItemList(ApplicationID);
                    string strDescValue = "";

                    for (int index = 0; index < appItemList.Count; index++)
                    {
                        strDescValue = strDescValue + HttpUtility.HtmlEncode(((string[])appItemList[index])[0]) + ": " + HttpUtility.HtmlEncode(((string[])appItemList[index])[1].Replace('~', '-')) + "<br>";
                    }
                    strBody = strBody.Replace("[ApplicationDataItem]", strDescValue);
                }


                if (strBody.IndexOf("[ProductName]") > -1)
                {
                    // The product name comes from preferences and is inserted without encoding.
                    strBody = strBody.Replace("[ProductName]", GetProductName());
                }
            }
            catch(System.Exception e)
            {
                // Only the message is logged, and the body is returned with whatever replacements
                // finished before the failure.
                m_Trace.LogError(e.Message);
            }
			return strBody;
		}

		/// <summary>
		/// Edit template replacements.
		/// </summary>
		/// <param name="strBody">String Body</param>
		/// <param name="comment">comment</param>
		/// <returns>string</returns>
		private string EditTemplateReplacements(string strBody, string comment)
		{
			try
			{
				// SendWFEditEmail calls this between DefaultTemplateReplacements and AddComments.
				// If the template has [EditStepText], the comment appears there inline and
				// encoded. Otherwise the comment moves into the Comments field so that
				// AddComments, which runs next, appends it under the Comments header. In that
				// second case any Comments value the caller set is replaced.
				if(strBody.IndexOf("[EditStepText]")>-1)
				{
					strBody = strBody.Replace("[EditStepText]", HttpUtility.HtmlEncode(comment));
				}
				else
				{
					this.Comments = comment;
				}
			}
			catch(Exception e)
            {
                m_Trace.LogError(e.Message);
            }

			return strBody;
		}

		
		/// <summary>
		/// SL a template replacements.
		/// </summary>
		/// <param name="strBody">String Body</param>
		/// <param name="ProjectName">Project Name</param>
		/// <param name="ApplicationName">Application Name</param>
		/// <param name="StartDate">Start Date</param>
		/// <param name="DueDate">Due Date</param>
		/// <param name="RiskDate">risk date</param>
		/// <param name="CurrentDate">current date</param>
		/// <param name="Status">status</param>
		/// <param name="StepName">step name</param>
		/// <returns>string</returns>
		private string SLATemplateReplacements(string strBody, string ProjectName, string ApplicationName, string StartDate, string DueDate, string RiskDate, string CurrentDate, string Status, string StepName)
		{
			try
			{
				// Unlike DefaultTemplateReplacements, all values arrive as arguments, so the only
				// lookup here is the product name preference. Non-date values are HTML-encoded,
				// except the web server and product name.
				if(strBody.IndexOf("[AMSWebServer]")>-1)
				{
					strBody = strBody.Replace("[AMSWebServer]",GetAMSWebServer());
				}

				if(strBody.IndexOf("[ApplicationName]")>-1)
				{
					strBody = strBody.Replace("[ApplicationName]",HttpUtility.HtmlEncode(ApplicationName));
				}

				if(strBody.IndexOf("[ProjectName]")>-1)
				{
					strBody = strBody.Replace("[ProjectName]",HttpUtility.HtmlEncode(ProjectName));
				}

				if(strBody.IndexOf("[StartDate]")>-1)
				{
					// Date arguments are parsed with Convert.ToDateTime under the current culture
					// and rewritten as 'dd MMM yyyy' (day, abbreviated month name, four-digit
					// year). Null or empty dates are inserted as given. A date that does not parse
					// throws, the error is logged, and the tokens after it stay in the text.
					strBody = strBody.Replace("[StartDate]",string.IsNullOrEmpty(StartDate)?StartDate:Convert.ToDateTime(StartDate).ToString("dd MMM yyyy"));
				}

				if(strBody.IndexOf("[DueDate]")>-1)
				{
					strBody = strBody.Replace("[DueDate]",string.IsNullOrEmpty(DueDate)?DueDate:Convert.ToDateTime(DueDate).ToString("dd MMM yyyy"));
				}

				if(strBody.IndexOf("[RiskDate]")>-1)
				{
					strBody = strBody.Replace("[RiskDate]",string.IsNullOrEmpty(RiskDate)?RiskDate:Convert.ToDateTime(RiskDate).ToString("dd MMM yyyy"));
				}

				if(strBody.IndexOf("[CurrentDate]")>-1)
				{
					strBody = strBody.Replace("[CurrentDate]",string.IsNullOrEmpty(CurrentDate)?CurrentDate:Convert.ToDateTime(CurrentDate).ToString("dd MMM yyyy"));
				}

				if(strBody.IndexOf("[Status]")>-1)
				{
					strBody = strBody.Replace("[Status]",HttpUtility.HtmlEncode(Status));
				}

				if(strBody.IndexOf("[StepName]")>-1)
				{
					strBody = strBody.Replace("[StepName]",HttpUtility.HtmlEncode(StepName));
				}

				if(strBody.IndexOf("[ProductName]")>-1)
				{
					strBody = strBody.Replace("[ProductName]",GetProductName());
				}

			}
			catch(Exception e)
            {
                m_Trace.LogError(e.Message);
            }

			return strBody;
		}

		
		/// <summary>
		/// Gets the Email address from the email repository
		/// associated with the emailGuid.
		/// </summary>
		/// <param name="emailGUID">id of email</param>
		/// <returns>Email address</returns>
		private string GetEmailFromEmailGUID(string emailGUID)
		{
			string address = "";
			IDataReader reader = null;
		
			try
			{
				// Reads the external address stored for the given id in the email repository. No
				// row, a NULL address or any error gives an empty string, and finally closes the
				// reader either way.
				string sqlQuery = "SELECT ExternalEmailAddress FROM [AMS_EmailRepository] with (nolock) WHERE [ExternalEmailId] ='" + EscapeSqlValue(emailGUID) + "'";					
                reader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sqlQuery);					
			
				if (reader!=null)
				{
                    if (reader.Read() == true)
                    {
                        if (reader.IsDBNull(reader.GetOrdinal("ExternalEmailAddress")) == false)
                        {
                            address = reader.GetString(reader.GetOrdinal("ExternalEmailAddress"));
                        }
                    }
				}
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
			finally
			{
				if(reader != null)
				{
					reader.Close();	
				}
			}
			return address;
		}

		/// <summary>
		/// Gets the email id list.
		/// </summary>
		/// <param name="strApplicationID">application id</param>
		/// <param name="strContractID">contract id</param>
		/// <param name="strMinorItemID">minor item id</param>
		/// <param name="nEventType">event type</param>
		/// <param name="bIsProjectEvent">is project event</param>
		/// <returns> collection</returns>
		private ArrayList GetEmailIdList(string strApplicationID, string strContractID, string strMinorItemID, int nEventType, bool bIsProjectEvent)
        {
            ArrayList arrNames = null;
            try
            {
                // Only two argument shapes produce a list: a project event with a null step id,
                // and an item event with a step id; any other combination leaves arrNames null. In
                // both shapes, IsNotificationsOverridden decides between the application's own
                // notification lists and the project's or step's lists. The chosen source also
                // decides which NotificationObject value ProcessExclusions filters with.
                if ((bIsProjectEvent == true) && (strMinorItemID == null))
                {

                    if (ApplicationEmail.IsNotificationsOverridden(m_oDbProvider, strApplicationID))
                    {
                        arrNames = ApplicationEmail.get_NotificationEmailAddresses(m_oDbProvider, strApplicationID, nEventType);
                        ProcessExclusions(nEventType, NotificationObject.Application_Global, strContractID, strMinorItemID, strApplicationID, ref arrNames);
                    }
                    else
                    {
                        AMSBusinessLayer.Project oProject = new AMSBusinessLayer.Project(m_oDbProvider, strContractID);
                        arrNames = oProject.GetNotificationEmailAddresses(nEventType);
                        ProcessExclusions(nEventType, NotificationObject.Project_Global, strContractID, strMinorItemID, strApplicationID, ref arrNames);
                    }
                }
                else if ((bIsProjectEvent == false) && (strMinorItemID != null))
                {

                    if (ApplicationEmail.IsNotificationsOverridden(m_oDbProvider, strApplicationID))
                    {
                        arrNames = ApplicationItemEmail.get_NotificationEmailAddresses(m_oDbProvider, strApplicationID, strMinorItemID, nEventType);
                        ProcessExclusions(nEventType, NotificationObject.Application_Item, strContractID, strMinorItemID, strApplicationID, ref arrNames);
                    }
                    else
                    {
                        // Without an application override, the step's MinorWorkflowItem supplies
                        // the addresses for this application and contract.
                        MinorWorkflowItem oItem = new MinorWorkflowItem(m_oDbProvider, strMinorItemID);
                        arrNames = oItem.GetNotificationEmailAddresses(strApplicationID, strContractID, nEventType);
                        ProcessExclusions(nEventType, NotificationObject.Project_Item, strContractID, strMinorItemID, strApplicationID, ref arrNames);
                    }
                }

            }
            catch (Exception ex)
            {
                m_Trace.LogError(ex.Message);
            }
            // bug fix 201921 - setting for sending email to requester either true or false
            int sendEmailRequester = 0;
            // This part runs outside the try, and Convert.ToInt32 throws on a non-numeric
            // preference, which reaches the sender's catch. When the preference equals 1,
            // item-level events of types 1, 2 and 8 also reach the application's uploader. That
            // address comes from GetUserEmailAddress and is added unless it is empty or already
            // present, by an exact, case-sensitive string match. Project events never take this
            // branch.
            object oValue = GetSendEmailRequesterFlag();
            if (oValue != null)
            {
                sendEmailRequester = Convert.ToInt32(oValue);
            }
            if ((strApplicationID.Length > 0) && (sendEmailRequester == 1) && (bIsProjectEvent == false))
            {
                if ((nEventType == 1) || (nEventType == 2) || (nEventType == 8))
                {
                    string sqlQuery = "SELECT A.UploadBy FROM AMS_Application A with (nolock) where applicationid = '" + EscapeSqlValue(strApplicationID) + "'";
                    string uploadedByPerson = m_oDbProvider.ExecuteScalar(CommandType.Text, sqlQuery).ToString();
                    string emailAddress = GetUserEmailAddress(uploadedByPerson);
                    if ((emailAddress != null) && (emailAddress.Length > 0) && (arrNames.Contains(emailAddress) == false))
                    {
                        arrNames.Add(emailAddress);
                    }
                }
            }

            return arrNames;
        }

		/// <summary>
		/// Disabled persons get no address. Auto-imported persons get one only when the
		/// SendEmailToAutoImportedUsers preference converts to a nonzero number, and a null
		/// preference counts as 0. Everyone else gets their Email property as stored, which may
		/// itself be empty.
		/// </summary>
		public string GetUserEmailAddress(string personID)
		{
			// Start - Bug 200957
			string email = string.Empty;
			
			AMSBusinessLayer.Person oPerson = new AMSBusinessLayer.Person(m_oDbProvider, personID);
			//this check is added for 16587 - "E_ Mail CHECKBOX - UI quality issue
			if (!oPerson.IsDisabled) 
			{
				if(oPerson.IsAutoImported) 
				{
					int flagValue = 0;
					object oValue = GetSendEmailToAutoImportedUsersFlag();
					if(oValue != null) 
					{
						flagValue = Convert.ToInt32(oValue);
					}
				
					// do not send changes to the auto-imported user
					if(flagValue == 0) 
					{
						return email;
					}
				}
				email = oPerson.Email;

			}
			return email;

			// End - Bug 200957
		}
		/// <summary>
		/// Removes the excluded persons' email addresses from the list
		/// </summary>
		/// <param name="EventType">event type</param>
		/// <param name="ObjectType">notification object type</param>
		/// <param name="ContractID"> contract id</param>
		/// <param name="MinorItemID">minor item id</param>
		/// <param name="ApplicationID">application id</param>
		/// <param name="ArrEmailList">email address list</param>
		private void ProcessExclusions(int EventType, NotificationObject ObjectType, string ContractID, string MinorItemID, string ApplicationID, ref ArrayList ArrEmailList)
		{
			string strSql = string.Empty;

			// Builds a query for the person ids excluded from this event type at this notification
			// source, where EventSource is the integer value of ObjectType. It then removes those
			// people's addresses from the list. Each case returns early, leaving the list
			// unchanged, when an id it needs is empty.
			switch (ObjectType)
			{
				case NotificationObject.Project_Global:	//"Global Project Level"
					// Project-level exclusions match either the contract's project email entries
					// or the application itself. Without an application id nothing is filtered.
					strSql = "Select PersonID_ from AMS_NotificationExclusions  with (nolock)  WHERE EventType={0} AND EventSource= {1} AND ( (ProjectEmailsID_ IN (SELECT ProjectEmailsID FROM AMS_ProjectEmails  with (nolock) Where ContractID_='{2}')) OR  (ApplicationID_ = '{3}') )";
                    if (ApplicationID.Length == 0)
                    {
                        return;
                    }
                    strSql = string.Format(strSql, new object[] {EventType, Convert.ToInt32(ObjectType),
						EscapeSqlValue(ContractID), //bug fix 21582
                                EscapeSqlValue(ApplicationID)});
					break;
				case NotificationObject.Project_Item:	//"Global Project Level Item"
					strSql = "Select PersonID_ from AMS_NotificationExclusions  with (nolock)  WHERE EventType={0} AND EventSource={1} AND ( (ItemRolesID_ IN (SELECT ItemRoleID FROM AMS_ItemRole  with (nolock) Where ItemID='{2}' AND ContractID='{3}')) OR  (ApplicationItemID_ ='{4}') )";
                    if (ApplicationID.Length == 0)
                    {
                        return;
                    }
                    // An empty step id leaves no item to match, so nothing is filtered.
                    if (MinorItemID.Length == 0)
                    {	//edit event
                        return;
                    }
                    string strAppItemID = string.Empty;
                    Hashtable htSearch = new Hashtable();
                    htSearch.Add("ItemID", MinorItemID);
                    htSearch.Add("ApplicationID", ApplicationID);
                    // The step and application must resolve to exactly one application item, whose
                    // id then fills the ApplicationItemID_ condition. Zero or several matches skip
                    // filtering entirely.
                    ArrayList alAppItems = (ArrayList)AMS_ApplicationItem.get_All_By_Filter(m_oDbProvider, htSearch);
                    if (alAppItems.Count > 1 || alAppItems.Count == 0)
                    {
                        return;
                    }
                    else
                    {
                        strAppItemID = (alAppItems[0] as AMS_ApplicationItem).ApplicationItemID;
                    }
                    strSql = string.Format(strSql, new object[] {EventType, Convert.ToInt32(ObjectType),
						EscapeSqlValue(MinorItemID),
						EscapeSqlValue(ContractID), //bug fix 21582
                                EscapeSqlValue(strAppItemID)});
					break;
				case NotificationObject.Application_Global:	//the Global Application Level
					// Application-level exclusions are tied to the application's own email
					// entries. The query text is formatted before the empty-id check, but that
					// check still returns before anything runs.
					strSql = "Select PersonID_ from AMS_NotificationExclusions  with (nolock)  WHERE EventType={0} AND EventSource={1} AND ApplicationEmailID_ IN (SELECT ApplicationEmailID FROM AMS_ApplicationEmails  with (nolock)  Where ApplicationID_ ='{2}')";						
					strSql = string.Format(strSql, 
						EventType,	
						Convert.ToInt32(ObjectType),
                        EscapeSqlValue(ApplicationID));
                    if (ApplicationID.Length == 0)
                    {
                        return;
                    }
					break;
				case NotificationObject.Application_Item:	//this is the Update through API scenario, new Application Item for this application
					// Here the MinorItemID argument is compared with ApplicationItemID_ of the
					// application item email entries. An empty value returns before the query
					// runs.
					strSql = "Select PersonID_ from AMS_NotificationExclusions  with (nolock)  WHERE EventType={0} AND EventSource={1} AND ApplicationItemEmailID_ IN (SELECT ApplicationItemEmailID FROM AMS_ApplicationItemEmails  with (nolock)  Where ApplicationItemID_ ='{2}')";					
					strSql = string.Format(strSql, 
						EventType,	
						Convert.ToInt32(ObjectType),
                        EscapeSqlValue(MinorItemID));
                    if (MinorItemID.Length == 0)
                    {
                        return;
                    }
					break;
				case NotificationObject.Invalid:
				default:
					break;
			}

            // A null dataset or an empty first table leaves the list unchanged.
            DataSet dsExclusions = m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
			if(dsExclusions == null)
				return;
			if(dsExclusions.Tables[0].Rows.Count == 0)
				return;
			foreach(DataRow row in dsExclusions.Tables[0].Rows)
			{
                // Each excluded id is loaded as a Person. A disabled person, or one with an empty
                // Email, is skipped, so that person's address stays in the list if it is there.
                AMSBusinessLayer.Person p = new AMSBusinessLayer.Person(m_oDbProvider, row["PersonID_"].ToString());
				if(p != null && p.IsDisabled == false)
				{
					string email = p.Email;
					//this check is added for 16587 - "E_ Mail CHECKBOX - UI quality issue
					if(p.Email.Length == 0)
					{
						continue;
					}

					// ArrayList.Remove drops only the first match, so the loop repeats until every
					// copy is gone. The match is exact and case-sensitive.
					while(ArrEmailList.Contains(email))
					{
						ArrEmailList.Remove(email);
					}

				}
			}
		}

		/// <summary>
		/// gets the email templates file for step
		/// </summary>
		/// <param name="StepID">step id</param>
		/// <returns>email template ids</returns>
		private DataSet GetEmailTemplatesFileForStep(string StepID)
		{
            // Returns one row with four template ids in a fixed column order. Column 0 is step
            // complete (advance and custom-task senders), 1 is rollback, 2 is edit and 3 is step
            // completed (completed sender). ISNULL turns a NULL column into text equal to
            // Guid.Empty.ToString(), which is what the callers compare against to detect an unset
            // template. A failed query returns null after logging.
            DataSet ds = null;
            try
            {
                //Bug 24738,24736 added check for unspecified property. Changed property i.e. "UNSPECIFIED_TEMPLATE" in EmiailTemplates with "00000000-0000-0000-0000-000000000000"
                string sqlQuery = string.Format("SELECT ISNUll(EmailTemplateIdStepComplete,'00000000-0000-0000-0000-000000000000') EmailTemplateIdStepComplete, ISNULL(EmailTemplateIdRollback,'00000000-0000-0000-0000-000000000000') EmailTemplateIdRollback, ISNULL(EmailTemplateIdEdit,'00000000-0000-0000-0000-000000000000') EmailTemplateIdEdit, ISNULL(EmailTemplateIdStepCompleted,'00000000-0000-0000-0000-000000000000') EmailTemplateIdStepCompleted  FROM AMS_WFMinorItemTpl  with (nolock) WHERE WFMinorItemID = '{0}'", EscapeSqlValue(StepID));
                ds = m_oDbProvider.ExecuteDataset(CommandType.Text, sqlQuery);
            }
            catch (System.Exception e)
            {
                m_Trace.LogError(e.Message);
            }
            return ds;
        }

		/// <summary>
		/// returns a concatenated list of users that are assigned to the minor item id
		/// </summary>
		/// <param name="applicationID">application id to limit user list</param>
		/// <param name="stepID">minor workflow item</param>
		/// <returns>name</returns>
		public string AssignedNames(string applicationID, string stepID)
		{
			string assignedPerson = "";
			string personID ="";
			AMSBusinessLayer.Person oPer = null;
			
			// First pass: distinct people assigned to this application in the role named by the
			// step's PreferredRoleToNotify. Each name is added after a comma with no space.
			string sqlQuery = String.Format(
                                              "Select DISTINCT B.PersonID from AMS_AppAssignments B with (nolock) " +
				                              " inner join AMS_WFMinorItemTpl C with (nolock) on B.RoleID = C.PreferredRoleToNotify " +
                                              " WHERE C.WFMinorItemID = '{0}' " +
                                              "  AND B.ApplicationID='{1}' AND C.PreferredRoleToNotify IS NOT NULL", EscapeSqlValue(stepID), EscapeSqlValue(applicationID));

            // The result of ExecuteDataset is indexed directly, so a null dataset throws to the
            // caller.
            foreach (DataRow row in this.m_oDbProvider.ExecuteDataset(CommandType.Text, sqlQuery).Tables[0].Rows)
            {
				personID = row["PersonID"].ToString();
				oPer = new AMSBusinessLayer.Person(m_oDbProvider,personID);
				if(oPer != null)
				{
					assignedPerson = assignedPerson + "," + oPer.FullNameOfLDAPUser;
				}
			}

			if(assignedPerson=="")
			{
				// Fallback when the first pass found nobody. It takes people assigned to the
				// application in any role that has 'W' permission on the step or its major item.
				// Roles that also have a non-'W' permission row on the step itself are removed:
				// the LEFT JOIN with 'Col2 IS NULL' keeps only roles missing from that second set.
				// These names are added after ', '.
				sqlQuery = 
					String.Format(  "Select DISTINCT B.PersonID from AMS_AppAssignments B with (nolock) " +
					" inner join   (Select Distinct WSet.RoleID " +
                                    "   FROM  ( " +
                                    "  SELECT RoleID,1 as Col1 FROM AMS_ItemRole X  WITH (NOLOCK), AMS_WFMinorItemTpl B with (nolock) " +
                                    "   WHERE permission = 'W'" +
                                    " and B.WFMinorItemID='{0}' and (B.WFMinorItemID=ItemID OR B.WFMajorItemID=ItemID) " +
                                    " ) WSet " +
                                    "   LEFT JOIN " +
                                    "  ( " +
                                    "  SELECT RoleID,2 as Col2 FROM AMS_ItemRole X  WITH (NOLOCK), AMS_WFMinorItemTpl B with (nolock) " +
                                    "   WHERE ISNULL(Permission,'') <> 'W'" +
                                    "AND B.WFMinorItemID='{0}' and B.WFMinorItemID=ItemID " +
                                    " ) NonWSet ON WSet.RoleID= NonWSet.RoleID" +
                                    "   WHERE Col2 IS NULL " +
                                    "   ) AppWithEditStep on B.RoleId = AppWithEditStep.RoleID and B.ApplicationID='{1}' ", EscapeSqlValue(stepID), EscapeSqlValue(applicationID));
				foreach(DataRow row in this.m_oDbProvider.ExecuteDataset(CommandType.Text, sqlQuery).Tables[0].Rows)
				{
					personID = row["PersonID"].ToString();
					oPer = new AMSBusinessLayer.Person(m_oDbProvider,personID);
					if(oPer != null)
					{
						assignedPerson = assignedPerson + ", " + oPer.FullNameOfLDAPUser;
					}
				}
			}
			// Substring drops the leading separator and Trim the space left behind. For example
			// ',A,B' from the first pass becomes 'A,B', and ', A, B' from the fallback becomes '
			// A, B' and then 'A, B'. No names gives an empty string.
			if(assignedPerson!="")
				assignedPerson = assignedPerson.Substring(1, assignedPerson.Length-1);
			return assignedPerson.Trim();
		}
		
		/// <summary>
		/// Composes the email subject from the template or the passed in value
		/// adding in customer name and contract number
		/// </summary>
		/// <param name="ApplicationID">application id</param>
		/// <param name="MailSubject">mail subject</param>
		/// <param name="stepID">step id</param>
		/// <returns>string</returns>
		public string GetEmailSubject(string ApplicationID, string MailSubject, string stepID = "")
		{
			// A null or empty subject falls back to the EmailSubject preference. Values placed in
			// the subject are not HTML-encoded, unlike those in the body.
			string strMailSubject = MailSubject;

			if((strMailSubject == null) || (strMailSubject.Length == 0))
			{
				strMailSubject = GetEmailSubject();
			}

            IDataReader resultReader = null;
			try
			{
				// Reads the application's long name and its company's name. With no matching row
				// both stay empty, so [ApplicationName], [CompanyName], %APPNAME% and %CUSTNAME%
				// are removed rather than left in the subject.
				string sqlQuery = "select aa.applicationLname, ac.companyname from ams_company ac,AMS_Application aa with (nolock)   where aa.applicationID='"+EscapeSqlValue(ApplicationID)+"' and aa.Companyid = ac.companyid";
                resultReader = m_oDbProvider.ExecuteDatareader(System.Data.CommandType.Text, sqlQuery);
				string appName="";
				string compName="";
				if (resultReader!=null && resultReader.Read())
				{
                        appName = resultReader[0].ToString();
                        compName =  resultReader[1].ToString();
				}
				resultReader.Close();
				strMailSubject = strMailSubject.Replace("[ApplicationName]", appName);
				strMailSubject = strMailSubject.Replace("[CompanyName]", compName);

				if(strMailSubject.IndexOf("[ProjectName]")>-1)
				{
					strMailSubject = strMailSubject.Replace("[ProjectName]",GetContractName(ApplicationID));
				}

				//backward compatible with old token
				strMailSubject = strMailSubject.Replace("%APPNAME%", appName);
				strMailSubject = strMailSubject.Replace("%CUSTNAME%", compName);

				// [AssignedUser] is filled only when a step id is given and AssignedNames finds
				// someone; otherwise the token stays in the subject.
				if(strMailSubject.IndexOf("[AssignedUser]")>-1)
				{
					if(stepID != "")
					{
						string assignedNames = AssignedNames(ApplicationID, stepID);
						if(assignedNames != "")
						{
							strMailSubject = strMailSubject.Replace("[AssignedUser]",assignedNames);
						}
					}
				}

				if(strMailSubject.IndexOf("[ProductName]")>-1)
				{
					strMailSubject = strMailSubject.Replace("[ProductName]",GetProductName());
				}
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
			finally
            {
                if (resultReader != null)
                {
                    resultReader.Close();
                }
            }

			try
            {
                // AMSTokenHelper runs last and in its own try, so if it fails the replacements
                // made above are still kept.
                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
				strMailSubject = oHelper.ReplaceTokens(strMailSubject);
			}
			catch(Exception  e)
			{
                m_Trace.LogError(e.Message);
            }

			return strMailSubject;
		}
	

	
		/// <summary>
		/// Gets the email recipients.
		/// </summary>
		/// <param name="arrRecipient"> recipient array</param>
		/// <returns> email list</returns>
		private string GetEmailRecipients(ArrayList arrRecipient)
		{
			// Joins the list with semicolons and then appends AdditionalRecepients. For example
			// ['a', 'b'] with extra 'c' gives 'a;b;c', and an empty list gives just 'c'. A null
			// list counts as empty, and an empty result makes the senders return without mailing.
			string strEmailList = "";
			if(arrRecipient!=null)
			{
				foreach(string strItem in arrRecipient)
				{
					if(strEmailList.Length > 0)
					{
						strEmailList += ";";
					}
					strEmailList += strItem;
				}
			}

			if((AdditionalRecepients!=null) && (AdditionalRecepients.Length>0))
			{
				if(strEmailList.Length > 0)
				{
					strEmailList += ";";
                    strEmailList += AdditionalRecepients;
                }
                else
                {
                    strEmailList += AdditionalRecepients;
                }
			}

			return strEmailList;
		}


		/// <summary>
		/// Sends the Issue Creation email.
		/// </summary>
		/// <param name="ContractID">Contract Id</param>
		/// <param name="ApplicationID">Application Id</param>
		/// <param name="IssueID">Issue Id</param>
		/// <param name="IsServicer">Is Servicer</param>
		/// <param name="IssueOwner">Issue Owner</param>
		public void SendIssueEmail(string ContractID, string ApplicationID, string IssueID, int IsServicer, string IssueOwner)
		{
			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string emailTemplate;
			string strSubject = null;

            ArrayList arrNames = new ArrayList();
            // Each send creates its own AMSTemplateEmailer with the same provider and logged
            // person. It supplies the template body and subject as well as the final send.
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            try
			{
				strFrom = GetSystemEmailAddress();

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID,ContractID,null, 8,true);

				// Uses the project-level path of GetEmailIdList with event type 8 and no step.
				// IssueOwner is appended after a semicolon even when the list part is empty, which
				// gives a string such as ';owner'. IssueOwner must not be null, because ToString
				// is called on it.
				strTo = GetEmailRecipients(arrNames) + ";" + IssueOwner.ToString();
				
				if(strTo.Length <= 0) return;
				
				emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("IssueCreationTemplate");
                // GetTemplateContent returns the body as Item1 and the subject as Item2 for the
                // template named in the IssueCreationTemplate setting.
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                strSendBody = sTemplateContent.Item1;
                strSubject = sTemplateContent.Item2;
                strSubject = GetEmailSubject(ApplicationID, strSubject, "");

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
				// The order matters: AMSTokenHelper tokens first, then
				// DefaultTemplateReplacements, then AddComments. Comment text is therefore added
				// after token replacement, but the later [Destination] replacement still reaches
				// any comment text.
				strSendBody = oHelper.ReplaceTokens(strSendBody);
				strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, "", IssueID, "");
				strSendBody = AddComments(strSendBody);
				strEmail = strSendBody;

				try
				{
                    // The link carries the value 201 and the application and issue ids as plain
                    // query values, concatenated without URL encoding. A failure here is
                    // swallowed, so [Destination] stays in the mail and the mail is still sent.
                    HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=201&APPID=" + ApplicationID + "&IID=" + IssueID;
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}

				// arrNames is passed after strTo was built, so changes a handler makes to the list
				// do not affect who receives this mail.
				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnIssueCreated);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, "");
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// Sends the Issue Response email
		/// </summary>
		/// <param name="ContractID">contract id</param>
		/// <param name="ApplicationID">application id</param>
		/// <param name="IssueID">issue id</param>
		/// <param name="IsServicer">is Servicer</param>
		/// <param name="IssueOwner">issue owner</param>
		public void SendIssueResponseEmail(string ContractID, string ApplicationID, string IssueID, int IsServicer, string IssueOwner)
		{
			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string emailTemplate;
			string strSubject = null;


            ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);

            try
			{
				strFrom = GetSystemEmailAddress();

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, ContractID, null, 4,
					true);

				// Same flow as SendIssueEmail, but with project event type 4, the
				// IssueResponseTemplate setting and link value 205. IssueOwner is again appended
				// after a semicolon.
				strTo = GetEmailRecipients(arrNames) + ";" + IssueOwner.ToString();
				
				if(strTo.Length <= 0) return;
				

				emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("IssueResponseTemplate");
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                strSendBody = sTemplateContent.Item1;
                strSubject = sTemplateContent.Item2;

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
				strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, "", IssueID, "");
				strSendBody = AddComments(strSendBody);
				// The subject is built after the body here and before it in SendIssueEmail. The
				// result is the same, because GetEmailSubject does not read the comment fields.
				strSubject = GetEmailSubject(ApplicationID, strSubject, "");
				strEmail = strSendBody;

				try
				{
                    HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=205&APPID=" + ApplicationID + "&IID=" + IssueID;
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnIssueResponded);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, "");
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// Sends the Issue Rollback email
		/// </summary>
		/// <param name="ApplicationID">application id</param>
		/// <param name="IssueID">issue id</param>
		/// <param name="IsServicer">is servicer</param>
		public void SendRollbackEmail(string ApplicationID, string IssueID, int IsServicer)
		{
			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string emailTemplate = null;

            ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            AdminStudio.Data.RelationalObjects.EmailTemplates emailTemplateObj = null;

            try
			{
				string strContractID = GetContractIDByAppID(ApplicationID);
				strFrom = GetSystemEmailAddress();

				string strCurrentStepID = "";

                // The application's current step drives the recipients, template and subject. A
                // missing application row gives an empty id, since Convert.ToString(null) is
                // empty, while a NULL column keeps the empty default.
                object strID = m_oDbProvider.ExecuteScalar(CommandType.Text, String.Format("SELECT CurrentWFMinorItemID FROM AMS_Application  with (nolock)  WHERE ApplicationID = '{0}'", EscapeSqlValue(ApplicationID)));
                if (!Convert.IsDBNull(strID))
                {
                    strCurrentStepID = Convert.ToString(strID);
                }

				string strAppItemID = "";

                // The application item for that step is passed to DefaultTemplateReplacements.
                // There it feeds GetRollbackComments for [RollbackText], acts as the step id for
                // [Major]/[Minor], and enables [AssignedUser]. No row gives an empty id.
                object singleResult = m_oDbProvider.ExecuteScalar(CommandType.Text, String.Format("SELECT ApplicationItemID FROM AMS_ApplicationItem  with (nolock) WHERE ItemID = '{0}' AND ApplicationID = '{1}'", EscapeSqlValue(strCurrentStepID), EscapeSqlValue(ApplicationID)));
                if (!Convert.IsDBNull(singleResult))
                {
                    strAppItemID = Convert.ToString(singleResult);
                }

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, strContractID, strCurrentStepID, 2, false);
				
				// Rollback uses the item-level path with event type 2 at the current step.
				strTo = GetEmailRecipients(arrNames);

				if(strTo.Length <= 0) return;

				// get email template for current step
				DataSet ds = GetEmailTemplatesFileForStep(strCurrentStepID);
				// Column 1 of the step row is the rollback template id. If no step row comes back,
				// emailTemplate stays null, the Length check below throws, and the outer catch
				// logs it without sending.
				if((ds!=null) && (ds.Tables.Count > 0) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
				{
					if(ds.Tables[0].Rows[0][1] != null)
					{
						emailTemplate = Convert.ToString(ds.Tables[0].Rows[0][1]);
					}

					if(emailTemplate == null)
					{
						emailTemplate = "";
					}
				}

                // An empty or all-zero id loads the template named by the WFRollbackTemplate
                // setting, looked up by name. Any other value is loaded by id.
                if (emailTemplate.Length <= 0 || emailTemplate == System.Guid.Empty.ToString())
                {
                    emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("WFRollbackTemplate");
                    emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_InstanceByName(m_oDbProvider, emailTemplate);
                }
                else
                {
                    emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_Instance(m_oDbProvider, emailTemplate);
                }

                strSendBody = emailTemplateObj.Notification;
                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, "", IssueID, strAppItemID);
                strSendBody = AddComments(strSendBody);

                // Passing the current step id lets the subject fill [AssignedUser].
                strSubject = GetEmailSubject(ApplicationID, emailTemplateObj.EmailTemplateSubject, strCurrentStepID);
				strEmail = strSendBody;

				try
				{
					HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=202&APPID=" + ApplicationID + "&IID=" + IssueID;
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnRollBack);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, strCurrentStepID);
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// send custom wf advance email
        /// </summary>
        /// <param name="ApplicationID"></param>
		public void SendWFAdvanceEmail(string ApplicationID, string CurrentStepID, string TimeSpent)
		{
			string strSendBody;
			string emailTemplate = string.Empty;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strStep="";
			string strSummary="";
			string strMajorItemID= string.Empty;
            string strCurrentStepID = string.Empty;
            string dataType;
            DataSet dsCurrent;
            DataSet dsApplicationItem;
			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            AdminStudio.Data.RelationalObjects.EmailTemplates emailTemplateObj = null;

            try
			{
				strFrom = GetSystemEmailAddress();
				string strContractID = GetContractIDByAppID(ApplicationID);
				// Reads the application's current step, status summary and major item in one
				// query. A null dataset or no row ends the method without mail.
				dsCurrent = m_oDbProvider.ExecuteDataset(CommandType.Text, String.Format("SELECT CurrentWFMinorItemID,StatusSummary,CurrentWFMajorItemID FROM AMS_Application  with (nolock) WHERE ApplicationID = '{0}'", EscapeSqlValue(ApplicationID)));
				if(dsCurrent == null)
				{
					return;
				}
				if(dsCurrent.Tables[0] == null)
				{	
					return;
				}
				if(dsCurrent.Tables[0].Rows.Count == 0)
				{	
					return;
				}
				Object objStatusSummary = dsCurrent.Tables[0].Rows[0]["StatusSummary"];
				if(objStatusSummary != null)
					strSummary = Convert.ToString(objStatusSummary);
				if(strSummary.Equals("90"))
					return; //no email is needed if next step is 90


				Object obStep = dsCurrent.Tables[0].Rows[0]["CurrentWFMinorItemID"];
				Object obMajor = dsCurrent.Tables[0].Rows[0]["CurrentWFMajorItemID"];

                // The step passed in is used only for this type check. Recipients and templates
                // below come from the application's current step read above.
                WFMinorItemTpl wfMinorItg = WFMinorItemTpl.get_Instance(m_oDbProvider, CurrentStepID);
				if((wfMinorItg != null) && (wfMinorItg.WFMinorItemType == 22))
				{
					return; // WF advance email wont be sent for current step if step type is 22
				}

				if(obStep != null)
				{
					strCurrentStepID = Convert.ToString(obStep);
				}

				if(obMajor != null)
					strMajorItemID = Convert.ToString(obMajor);
    
				WFMinorItemTpl wfMinor = WFMinorItemTpl.get_Instance(m_oDbProvider, strCurrentStepID);

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, strContractID, strCurrentStepID, 1, false);
				// Item-level recipients for event type 1 at the application's current step.
				strTo = GetEmailRecipients(arrNames);
				
				if(strTo.Length <= 0) return;

				// get email template for current step
				DataSet ds = GetEmailTemplatesFileForStep(strCurrentStepID);
				// Column 0 of the step row is the template id for this send. When the step row is
				// missing, emailTemplateObj stays null and the Notification read below throws into
				// the outer catch, so nothing is sent.
				if((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
				{
					if(ds.Tables[0].Rows[0][0] != null)
                    {
                        emailTemplate = Convert.ToString(ds.Tables[0].Rows[0][0]);
                    }

                    if (emailTemplate == null)
                    {
                        emailTemplate = "";
                    }

                    // if there is no email template for the step, then use generic
                    if (emailTemplate.Length <= 0 || emailTemplate == System.Guid.Empty.ToString())
                    {
                        emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("WFAdvancedTemplate");
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_InstanceByName(m_oDbProvider, emailTemplate);
                    }
                    else
                    {
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_Instance(m_oDbProvider, emailTemplate);
                    }
				}

				// The send also needs at least one application item for the current step; if there
				// is none, the method returns without mail. wfMinor must have been found, because
				// its WFMinorItemID is read here.
				dsApplicationItem = m_oDbProvider.ExecuteDataset(CommandType.Text, String.Format("SELECT WFDataID FROM AMS_ApplicationItem  with (nolock) WHERE ItemID = '{0}'", EscapeSqlValue(wfMinor.WFMinorItemID)));
				if(dsApplicationItem == null)
					return;

				if(dsApplicationItem.Tables[0] == null)
				{	
					return;
				}

				if(dsApplicationItem.Tables[0].Rows.Count == 0)
				{	
					return;
				}

                dataType = dsApplicationItem.Tables[0].Rows[0]["WFDataID"].ToString();

                strSendBody = emailTemplateObj.Notification;
                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                // TimeSpent goes in as the minutes for [TimeSpent]. The current step id serves as
                // the step for [Major]/[Minor] and [RollbackText] and enables [AssignedUser].
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, TimeSpent, "", strCurrentStepID);
                strSendBody = AddComments(strSendBody);

                strSubject = GetEmailSubject(ApplicationID, emailTemplateObj.EmailTemplateSubject, strCurrentStepID);
				strEmail = strSendBody;

				try
				{
                    HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + ApplicationID + "&IID=0";
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}
				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnWFAdvance);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, strCurrentStepID);
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
			}
		}

		/// <summary>
		/// Sends the workflow mail for a custom automated task step. It uses the same queries and
		/// template column 0 as SendWFAdvanceEmail and also raises OnWFAdvance, but applies the
		/// opposite step-type rule.
		/// </summary>
		public void SendWFInitiatedEmailForCustomAutomatedTask(string ApplicationID, string CurrentStepID, string TimeSpent)
		{
			string strSendBody;
			string emailTemplate = "";
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strStep="";
			string strSummary="";

			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            AdminStudio.Data.RelationalObjects.EmailTemplates emailTemplateObj = null;

            try
			{
				strFrom = GetSystemEmailAddress();
				string strContractID = GetContractIDByAppID(ApplicationID);
				string strCurrentStepID = "";
				string strApplicationItemID = string.Empty;

                // No dataset or no application row ends the method without mail.
                DataSet dsCurrent = m_oDbProvider.ExecuteDataset(CommandType.Text, String.Format("SELECT CurrentWFMinorItemID,StatusSummary FROM AMS_Application with (nolock)  WHERE ApplicationID = '{0}'", EscapeSqlValue(ApplicationID)));
				if(dsCurrent == null)
				{
					return;
				}
				if(dsCurrent.Tables[0] == null)
				{	
					return;
				}
				if(dsCurrent.Tables[0].Rows.Count == 0)
				{	
					return;
				}
				Object objStatusSummary = dsCurrent.Tables[0].Rows[0]["StatusSummary"];
				if(objStatusSummary != null)
					strSummary = Convert.ToString(objStatusSummary);
				if(strSummary.Equals("90"))
					return; //no email is needed if next step is 90

				Object obStep = dsCurrent.Tables[0].Rows[0]["CurrentWFMinorItemID"];
                // If the passed step's template is found, it must have type 22, and its own id
                // replaces the application's current step. If it is not found, the current step
                // from the query is used.
                WFMinorItemTpl wfMinor = WFMinorItemTpl.get_Instance(m_oDbProvider, CurrentStepID);
				if(wfMinor != null)
				{
					if(wfMinor.WFMinorItemType != 22)
					{
						return; // WF init email wont be sent for current step if step type is not 22
					}
					else
					{
						obStep = wfMinor.WFMinorItemID;
					}
				}

				if(obStep != null)
				{
					strCurrentStepID = Convert.ToString(obStep);
				}

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, strContractID, strCurrentStepID, 1, false);

				strTo = GetEmailRecipients(arrNames);
				if(strTo.Length <= 0) return;

				// get email template for current step
				DataSet ds = GetEmailTemplatesFileForStep(strCurrentStepID);
				if((ds!=null) && (ds.Tables.Count > 0) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
				{
					if(ds.Tables[0].Rows[0][0] != null)
					{
						emailTemplate = Convert.ToString(ds.Tables[0].Rows[0][0]);
					}

					if(emailTemplate == null)
					{
						emailTemplate = "";
					}

					// if there is no email template for the step, then use generic
					if(emailTemplate.Length <= 0 || emailTemplate == System.Guid.Empty.ToString())
					{
						emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("WFAdvancedTemplate");
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_InstanceByName(m_oDbProvider, emailTemplate);
					}
					else
					{
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_Instance(m_oDbProvider, emailTemplate);
					}


				}

                strSendBody = emailTemplateObj.Notification;
                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                // The body and recipients use strCurrentStepID chosen above. The subject and the
                // SendEmail call use the passed CurrentStepID as given.
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, TimeSpent, "", strCurrentStepID);
                strSendBody = AddComments(strSendBody);
                strSubject = GetEmailSubject(ApplicationID, emailTemplateObj.EmailTemplateSubject, CurrentStepID);
				strEmail = strSendBody;

				try
				{
                    HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + ApplicationID + "&IID=0";
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}
				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnWFAdvance);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, CurrentStepID);
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// Sends the step-completed mail. After the same status checks as the advance sender,
		/// everything works on the passed CurrentStepID rather than the application's current step.
		/// </summary>
		public void SendWFStepCompletedEmail(string ApplicationID, string CurrentStepID, string TimeSpent)
		{
			string strSendBody;
			string emailTemplate;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strStep="";
			string strSummary=string.Empty;
    
			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            AdminStudio.Data.RelationalObjects.EmailTemplates emailTemplateObj = null;

            try
			{
				strFrom = GetSystemEmailAddress();
				string strContractID = GetContractIDByAppID(ApplicationID);
                // No dataset or no application row ends the method without mail.
                DataSet dsCurrent = m_oDbProvider.ExecuteDataset(CommandType.Text, String.Format("SELECT CurrentWFMinorItemID,StatusSummary FROM AMS_Application  with (nolock) WHERE ApplicationID = '{0}'", EscapeSqlValue(ApplicationID)));
				if(dsCurrent == null)
				{
					return;
				}
				if(dsCurrent.Tables[0] == null)
				{	
					return;
				}
				if(dsCurrent.Tables[0].Rows.Count == 0)
				{	
					return;
				}
				Object objStatusSummary = dsCurrent.Tables[0].Rows[0]["StatusSummary"];
				if(objStatusSummary != null)
					strSummary = Convert.ToString(objStatusSummary);
				if(strSummary.Equals("90")) return; //no email is needed if next step is 90

				Object obStep = dsCurrent.Tables[0].Rows[0]["CurrentWFMinorItemID"];

                WFMinorItemTpl wfMinor = WFMinorItemTpl.get_Instance(m_oDbProvider, CurrentStepID);
				if((wfMinor != null) && (wfMinor.WFMinorItemType == 22))
				{
					//on send email step, so passed in step is 22, use current step id
					obStep = wfMinor.WFMinorItemID;
				}
    
				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, strContractID, CurrentStepID, 8,false);

				// Item-level event type 8 at the passed step. With SendEmailRequester set to 1,
				// type 8 also adds the uploader.
				strTo = GetEmailRecipients(arrNames);
				if(strTo.Length <= 0) return;
    
				// get email template for current step
				DataSet ds = GetEmailTemplatesFileForStep(CurrentStepID);
				emailTemplate = "";
				// Column 3 is the step-completed template. An empty value or the all-zero id falls
				// back to the WFCompletedTemplate setting, looked up by name. Without a step row,
				// emailTemplateObj stays null and the Notification read throws into the catch.
				if((ds!=null) && (ds.Tables.Count > 0) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
				{
					if(ds.Tables[0].Rows[0][3] != null)
					{
						emailTemplate = Convert.ToString(ds.Tables[0].Rows[0][3]);
					}

					if(string.IsNullOrEmpty(emailTemplate) || emailTemplate == "00000000-0000-0000-0000-000000000000")
					{
                        emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("WFCompletedTemplate");
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_InstanceByName(m_oDbProvider, emailTemplate);
					}
					else
					{
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_Instance(m_oDbProvider, emailTemplate);
					}

				}

                strSendBody = emailTemplateObj.Notification;
                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 0, TimeSpent, "", CurrentStepID);
                strSendBody = AddComments(strSendBody);

                strSubject = GetEmailSubject(ApplicationID, emailTemplateObj.EmailTemplateSubject, CurrentStepID);
				strEmail = strSendBody;

				try
				{
					HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + ApplicationID + "&IID=0";
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception){}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnWFComplete);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, CurrentStepID);
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}


		/// <summary>
		/// Sends the WF Edit email.
		/// </summary>
		/// <param name="ApplicationID">Application Id</param>
		/// <param name="CurrentStepID">Current Step ID</param>
		/// <param name="comment">comment</param>
        public void SendWFEditEmail(string ApplicationID, string CurrentStepID, string comment)
		{

			string strSendBody;
			string emailTemplate;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject, DNSAlias;
			string strStep="";

			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            AdminStudio.Data.RelationalObjects.EmailTemplates emailTemplateObj = null;

            try
			{
				strFrom = GetSystemEmailAddress();
				string strContractID = GetContractIDByAppID(ApplicationID);

				strStep = CurrentStepID;

				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, strContractID, strStep, 4,false);

				// Item-level event type 4 at the passed step. The requester rule in GetEmailIdList
				// does not cover this type, so the uploader is not added.
				strTo = GetEmailRecipients(arrNames);

				if(strTo.Length <= 0) return;
    
				// get email template for current step
				DataSet ds = GetEmailTemplatesFileForStep(strStep);
				emailTemplate="";
				if((ds!=null) && (ds.Tables.Count > 0) && (ds.Tables[0] != null) && (ds.Tables[0].Rows.Count > 0))
				{
					if(ds.Tables[0].Rows[0][2] != null)
					{
						emailTemplate = Convert.ToString(ds.Tables[0].Rows[0][2]);
					}
					// Column 2 is the edit template. The all-zero id is turned into an empty
					// string first, so the single Length check below covers both unset forms and
					// falls back to the DataChangedTemplate setting.
					if((emailTemplate != null) && (emailTemplate == System.Guid.Empty.ToString()))
					{
						emailTemplate = "";
					}

					// if there is no email template for the step, then use generic
					if(emailTemplate.Length <= 0)
					{
						emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("DataChangedTemplate");
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_InstanceByName(m_oDbProvider, emailTemplate);
					}
					else
					{
                        emailTemplateObj = AdminStudio.Data.RelationalObjects.EmailTemplates.get_Instance(m_oDbProvider, emailTemplate);
					}
				}
                strSendBody = emailTemplateObj.Notification;

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
				// IsChanged 1 makes [Changed][Rejected] read 'changed'. EditTemplateReplacements
				// must run before AddComments, because it may move the comment into the Comments
				// field that AddComments renders.
				strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, 1, "", "", strStep);
				strSendBody = EditTemplateReplacements(strSendBody, comment);
				strSendBody = AddComments(strSendBody);

				strSubject = GetEmailSubject(ApplicationID, emailTemplateObj.EmailTemplateSubject, strStep);

				strEmail = strSendBody;

				try
				{
					HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + ApplicationID + "&IID=0";
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception)
				{
				}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnWFEdit);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, strStep);
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}


		/// <summary>
		/// Sends the Data Change email when a new request has been entered.
		/// </summary>
		/// <param name="ContractID">Contract Id</param>
		/// <param name="ApplicationID">Application Id</param>
		/// <param name="IssueID">Issue Id</param>
		/// <param name="IsChanged">Is Changed</param>
		/// <param name="IsServicer">Is Servicer</param>
		public void SendDataChangeEmailNewRequest(string ContractID, string ApplicationID, string IssueID, int IsChanged, int IsServicer)
		{

			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strDBAlias;
			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);

            try
			{
				strFrom = GetSystemEmailAddress();
                // Project-level event type 2 with a null step, so recipients come from the
                // application or project lists, and the requester rule, which covers only item
                // events, does not apply.
                arrNames = this.GetEmailIdList(ApplicationID, ContractID, null, 2, true);

				strTo = GetEmailRecipients(arrNames);

				if(strTo.Length <= 0) return;
    
				    // get email template for current step
                    //19591: new token for new end user request.
                    string emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("DataChangedTemplateNewRequest");

                // get the actual email template
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                strSendBody = sTemplateContent.Item1;
                strSubject = sTemplateContent.Item2;

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                // IsChanged is passed through, so the caller's value decides whether
                // [Changed][Rejected] reads 'changed' or 'rejected'.
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, IsChanged, "", "", "");
                strSendBody = AddComments(strSendBody);

                strSubject = GetEmailSubject(ApplicationID, strSubject, "");

				strEmail = strSendBody;
				// load the email body

				try
				{
					HyperLink = GetAMSWebServer()+"aspx/emailresponse.aspx?ATTYPE=203&APPID=" + ApplicationID + "&IID=" + IssueID;
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception)
				{
				}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnDataChange);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, "");
				}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// App status change email
		/// </summary>
		/// <param name="ContractID">contract id</param>
		/// <param name="ApplicationID">application id</param>
		/// <param name="IsChanged">is changed</param>
		/// <param name="IsServicer">is servicer</param>
		public void SendAppStatusChangeEmail(string ContractID, string ApplicationID, int IsChanged, int IsServicer)
		{

			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strDBAlias;
			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);

            try
			{
				strFrom = GetSystemEmailAddress();
				// Query the database for the email to addresses
				arrNames = GetEmailIdList (ApplicationID, ContractID, null, 1,
					true);

				// Project-level event type 1, with the template from the
				// ApplicationStatusChangedTemplate setting.
				strTo = GetEmailRecipients(arrNames);

				if(strTo.Length <= 0) return;
    
				// get email template for current step
                string emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("ApplicationStatusChangedTemplate");

				// get the actual email template
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                strSendBody = sTemplateContent.Item1;
                strSubject = sTemplateContent.Item2;

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, IsChanged, "", "", "");
                strSendBody = AddComments(strSendBody);

                strSubject = GetEmailSubject(ApplicationID, strSubject, "");

				strEmail = strSendBody;
				// load the email body

				try
				{
					// Unlike the data-change links, this one leaves the IID value empty.
					HyperLink = GetAMSWebServer()+"aspx/emailresponse.aspx?ATTYPE=203&APPID=" + ApplicationID + "&IID=" ?? "";
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception)
				{
				}

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnAppStatusChange);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, "");
			}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// Sends the Service Level Agreement email.
		/// </summary>
		/// <param name="oProject">Project</param>
		/// <param name="bIsRisk">is risk</param>
        public void SendSLAEmail(AMSBusinessLayer.Project oProject, bool bIsRisk)
		{
            // Builds one mail listing every active application in a project that is nearing or
            // past its SLA. A null project returns before anything is read.
            if (oProject == null)
                return;

            string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strEmailList;
			string extraText = "";
            ArrayList arrNames = new ArrayList();
        
            try
                {
                // SLA mail goes straight to the project's notification list for event type 16.
                // Unlike the senders that use GetEmailIdList, there is no exclusion filtering and
                // no uploader added.
                arrNames = oProject.GetNotificationEmailAddresses(16);
                if(arrNames == null)
                {
                    return;
                }
                
                //bug fix 85180, fixed logic
                if(arrNames.Count <0)
                {
                    return;
                }

                // bug fix 85178 fix the getting of strFrom value
                strFrom =  GetSystemEmailAddress();

                strTo = GetEmailRecipients(arrNames);

                if(strTo.Length <= 0) return;
    
                string emailTemplate = null;

                // bIsRisk picks the SLARiskTemplate or SLABreakageTemplate setting, and the same
                // flag later chooses which applications are listed.
                if(bIsRisk == true)   
                {
                    emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("SLARiskTemplate");
                }
                else
                {
                    emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("SLABreakageTemplate");
                }

                AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                string sTemplate = sTemplateContent.Item1;
                string sSubject = sTemplateContent.Item2;

                string findStr = "<tr id=\"repeatappinfo\">";
                int findStrLength = findStr.Length;
            
                // The template marks one repeating row with '<tr id="repeatappinfo">'. When that
                // is missing or sits at index 0, the '<div id="repeatappinfo">' form is searched
                // instead.
                int intFindDivTag = sTemplate.IndexOf(findStr);

                if(intFindDivTag < 1)
                {
                    findStr = "<div id=\"repeatappinfo\">";
                    findStrLength = findStr.Length;
                    intFindDivTag = sTemplate.IndexOf(findStr);
                }

                // aa is the index just past the marker, and bb is the next '</' at or after it;
                // the text between them is the row template. Example: the 23-character tr marker
                // found at 100 gives aa 123, and a '</' at 180 gives a 57-character row template.
                int aa = intFindDivTag + findStrLength;
            
                string findStrEnd = "</";

                int bb = sTemplate.IndexOf(findStrEnd,aa);

                // A missing marker or closing tag logs an error and sends nothing.
                if((intFindDivTag<0) || (bb<0))
                {
                    m_Trace.LogError("AMS Web Application Emailer Exception:SendSLAEmail(). Tag <tr id=\"repeatappinfo\"> or <div id=\"repeatappinfo\"> is needed strFindDivTag not found in the SLA email template.");
                    return;
                }
                else
                {
                    int counter = bb-aa;
                    //copy the sToken
                    string strToken = sTemplate.Substring(aa,counter);
                    // A blank row template is replaced by a built-in table row. Only when the
                    // template setting is 'NewSLARisk.txt' does the row include a [RiskDate] cell.
                    if(strToken.Trim()=="")
                    {
                        if(emailTemplate == "NewSLARisk.txt")
                        {
                            strToken = "<tr><td><a href=\"[Destination]\"><strong>[ApplicationName]</strong></a></td><td>[StartDate]</td><td>[DueDate]</td><td>[RiskDate]</td><td>[CurrentDate]</td><td>[Status]</td></tr>";
                        }
                        else
                        {
                            strToken = "<tr><td><a href=\"[Destination]\"><strong>[ApplicationName]</strong></a></td><td>[StartDate]</td><td>[DueDate]</td><td>[CurrentDate]</td><td>[Status]</td></tr>";
                        }
                    }
                    // sRepeatTemplate is everything up to and including the marker. slatter, the
                    // rest of the template from the closing tag on, is replaced further down by
                    // fixed markup.
                    string sRepeatTemplate = sTemplate.Substring(0,aa);
                    string slatter = sTemplate.Substring(bb,sTemplate.Length-bb);
                    // The risk flag maps to the nearing-risk or the past-due status, and only
                    // active applications in that status are listed.
                    AMSBusinessLayer.Application.enSLAStatus enumSLAStatus = bIsRisk ? AMSBusinessLayer.Application.enSLAStatus.stNearingSLARisk : AMSBusinessLayer.Application.enSLAStatus.stPastSLADueDate;

                    AMSBusinessLayer.Hashlist oAppsInProj = oProject.GetActiveApplications(enumSLAStatus);

                    int arrListCount = 0;
                    if(oAppsInProj != null) 
                    {
                        arrListCount = oAppsInProj.Count;
                    }

                    string appendStr ="";
                    // base url of the AMS web server

                    string strAMSWebServer = GetAMSWebServer();

                    //to make it efficient, we should call once
                    DateTime dtNow = DateTimeHelper.GetUniversalDateTimeEx();

                    // Each application gets its own AMSTokenHelper and then
                    // SLATemplateReplacements. Its dates go in as ToString("F") text, which is
                    // parsed again and shown as 'dd MMM yyyy'. Each row also gets a link carrying
                    // only its application id. dtNow is read once before the loop, so every row
                    // shows the same current date.
                    for (int arrListCtr = 0; arrListCtr < arrListCount; arrListCtr++)
                    {
                        AMSBusinessLayer.Application oApplication = oAppsInProj[arrListCtr] as AMSBusinessLayer.Application;
                        if (oApplication != null)
                        {
                            // Bug fix 3-07-7 - [ProjectName] token was not being replaced.

                            /* Only process non domain tokens in reminder emails. */
                            AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, oApplication.ApplicationID);


                            var strToken1 = strToken;
                            strToken1 = oHelper.ReplaceTokens(strToken1);
                            string strTokenTemp = SLATemplateReplacements(strToken1, oProject.ContractName, oApplication.ApplicationName.ToString(), oApplication.StartDate.ToString("F"), oApplication.DueDate.ToString("F"), oApplication.RiskDate.ToString("F"), dtNow.ToString("F"), oApplication.ProgressStatus.ToString(),oApplication.CurrentMinorItemName);

                            HyperLink = String.Format(strAMSWebServer + "aspx/emailresponse.aspx?APPID={0}", oApplication.ApplicationID.ToString());
                            strTokenTemp = strTokenTemp.Replace("[Destination]", HyperLink);

                            appendStr += strTokenTemp;
                        }
                    }

                    // Mail is sent only when at least one row was produced. The subject is the
                    // template subject or the EmailSubject preference. [ApplicationName] and
                    // %APPNAME% get the project's contract name, and [CompanyName] and %CUSTNAME%
                    // get the customer company name, or nothing when there is no company.
                    if (appendStr.Length > 0)
                    {
                        string that = sSubject;
                        if (that == null || that.Length == 0)
                        {
                            that = GetEmailSubject();
                        }
                        that = that.Replace("[ApplicationName]", oProject.ContractName.ToString());
                        that = that.Replace("%APPNAME%", oProject.ContractName.ToString());
                        string comp_name = "";
                        AMSBusinessLayer.Company oCompany = oProject.CustomerCompany;
                        if (oCompany != null)
                            comp_name = oCompany.CompanyName;
                        that = that.Replace("[CompanyName]", comp_name);
                        that = that.Replace("%CUSTNAME%", comp_name);


                        if (that.IndexOf("[ProductName]") > -1)
                        {
                            that = that.Replace("[ProductName]", GetProductName());
                        }

                        // The body keeps the template up to the marker but cuts the last 40
                        // characters of that prefix and adds an empty repeatappinfo div. It then
                        // appends the rows and this fixed closing markup, so the template's own
                        // tail is dropped. A prefix shorter than 40 characters throws into the
                        // catch.
                        slatter = "</tbody></table></div></td></tr></tbody></table></body></html > ";
                        sRepeatTemplate = sRepeatTemplate.Substring(0, sRepeatTemplate.Length - 40);
                        sRepeatTemplate += "<div id=\"repeatappinfo\"></div>";


                        // [ProjectName] is replaced, HTML-encoded, only in the prefix; the rows
                        // were already processed per application.
                        extraText = (sRepeatTemplate.Replace("[ProjectName]", HttpUtility.HtmlEncode(oProject.ContractName.ToString())) + appendStr + slatter);

                        if (extraText.IndexOf("[ProductName]") > -1)
                        {
                            extraText = extraText.Replace("[ProductName]", GetProductName());
                        }


                        if (extraText.IndexOf("[AMSWebServer]") > -1)
                            extraText = extraText.Replace("[AMSWebServer]", strAMSWebServer);


                        if (OnEmailSent != null)
                            OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnSLAAffected);

                        // Empty application and step ids are passed, since one mail covers many
                        // applications.
                        oAEmailer.SendEmail(strFrom, strTo, that, extraText, true,"","");
                    }
                }
            }
            catch(Exception ee)
            {
                m_Trace.LogError(ee.Message);
                // Email will not be sent.
            }
		}

        /// <summary>
        /// sends StepLevelSLAEmail
        /// </summary>
        /// <param name="oProject">Project</param>
        /// <param name="dsMissedSLASteps">missed SLA steps</param>
        /// <param name="IsRisk">IsRisk</param>
        public void SendStepLevelSLAEmail(AMSBusinessLayer.Project oProject, DataSet dsMissedSLASteps, bool IsRisk)
        {
            // A null dataset returns at once. A null oProject throws on first use inside the try
            // and is logged.
            if (dsMissedSLASteps == null)
            {
                return;
            }

            try
            {
                ArrayList arrNames = new ArrayList();

                // Uses the same project list for event type 16 as SendSLAEmail, with no exclusion
                // filtering.
                arrNames = oProject.GetNotificationEmailAddresses(16);

                if (arrNames == null)
                {
                    return;
                }

                if (arrNames.Count < 0)
                {
                    return;
                }

                if (dsMissedSLASteps.Tables[0].Rows.Count < 0)
                {
                    return;
                }


                // This check runs before assigned users are added, so an empty notification list
                // with no AdditionalRecepients ends the method here.
                string strToMailIDs = GetEmailRecipients(arrNames);
                if (strToMailIDs.Length <= 0) return;

                string emailTemplate = null;

                if (IsRisk == true)
                {
                    emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("StepLevelSLAAtRisk");
                }
                else
                {
                    emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("StepLevelSLABreakage");
                }

                AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                string sTemplate = sTemplateContent.Item1;
                string strSubject = sTemplateContent.Item2;



                string appendStr = "";
                string strFrom = GetSystemEmailAddress();
                StringBuilder sbAppIDs = new StringBuilder("");

                string strAMSWebServer = GetAMSWebServer();

                DateTime dtNow = DateTimeHelper.GetUniversalDateTimeEx();

                foreach (DataRow dr in dsMissedSLASteps.Tables[0].Rows)
                {
                    // With IsRisk, RiskStatus is copied into the SLAStatus column of the caller's
                    // DataRow, so the caller's dataset changes.
                    if (IsRisk == true)
                    {
                        dr["SLAStatus"] = dr["RiskStatus"];
                    }
                    // Each row is rendered from the whole template body, not from a repeating
                    // section, so the mail is the template repeated once per row. Rows need
                    // ContractName, Application, StartTime, DueDate, RiskDate, CurrentDate,
                    // SLAStatus, WFMinorItemDesc and ApplicationID columns.
                    var strToken = sTemplateContent.Item1;
                    strToken = SLATemplateReplacements(strToken, dr["ContractName"].ToString(), dr["Application"].ToString(), dr["StartTime"].ToString(), dr["DueDate"].ToString(), dr["RiskDate"].ToString(), dr["CurrentDate"].ToString(), dr["SLAStatus"].ToString(), dr["WFMinorItemDesc"].ToString());

                    string HyperLink = String.Format(strAMSWebServer + "aspx/emailresponse.aspx?APPID={0}", dr["ApplicationID"].ToString());
                    strToken = strToken.Replace("[Destination]", HyperLink);

                    appendStr += strToken;

                    // Builds a quoted, escaped id list such as 'a','b', for an IN clause. With no
                    // rows the builder stays empty, and AppendAssingedUsersList then throws on its
                    // start index, so the catch logs it and nothing is sent.
                    sbAppIDs.Append("'" + EscapeSqlValue(dr["ApplicationID"].ToString()) + "',");

                    sTemplate = strToken;
                }
                AppendAssingedUsersList(arrNames, sbAppIDs);
                // The recipient string is rebuilt after the people assigned to the listed
                // applications have been added.
                strToMailIDs = GetEmailRecipients(arrNames);

                if (appendStr.Length > 0)
                {
                    // The subject is the template subject or the EmailSubject preference, with no
                    // token replacement.
                    string that = strSubject;
                    if (that == null || that.Length == 0)
                    {
                        that = GetEmailSubject();
                    }

                    if (OnEmailSent != null)
                        OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnSLAAffected);

                    oAEmailer.SendEmail(strFrom, strToMailIDs, that, appendStr, true, "", "");
                }
            }
            catch (Exception ee)
            {
                m_Trace.LogError(ee.Message);
            }
        }

        /// <summary>
        /// Adds the addresses of everyone assigned to the given applications to the recipient list
        /// in place.
        /// </summary>
        private void AppendAssingedUsersList(ArrayList arrToList, StringBuilder ApplicationIDs)
        {

            StringBuilder strSql = new StringBuilder();

            // StringBuilder.Replace changes the caller's builder in place, turning its last
            // character, the trailing comma, into a space; for example 'a','b', becomes 'a','b'
            // followed by a space.
            ApplicationIDs = ApplicationIDs.Replace(',', ' ', ApplicationIDs.Length - 1, 1);

            strSql.Append(@"SELECT [ApplicationID] ,Person.[PersonID],Roles.RoleName,Person.UserName
                            ,Person.email,Roles.[RoleID] FROM [AMS_AppAssignments] Assign  with (nolock) Inner join 
                            ams_person Person  with (nolock) on Assign.PersonID = Person.PersonID 
                            Inner join AMS_Roles Roles with (nolock)  on Roles.RoleID = Assign.RoleID");

            strSql.Append(" Where Assign.ApplicationID in ( " + ApplicationIDs + ")");

            DataSet ds = m_oDbProvider.ExecuteDataset(CommandType.Text, strSql.ToString());

            // Adds each assignment's email unless it is already in the list, so a person with
            // several roles or applications appears once. A NULL email becomes a single empty
            // entry.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (!arrToList.Contains(dr["email"].ToString()))
                {
                    arrToList.Add(dr["email"].ToString());
                }
            }
        }

        /// <summary>
        /// Gets the Customer name
        /// </summary>
        /// <returns>name</returns>
        private string GetCustomerName()
        {
            // [CustomerName] gets the logged person's UserName. Any failure is logged with the
            // method name and gives an empty string.
            try
            {
                AMSBusinessLayer.Person oPerson = new AMSBusinessLayer.Person(m_oDbProvider, m_LoggedPersonID);
                return oPerson.UserName;
            }
            catch (Exception ex)
            {
                m_Trace.LogError("AMSEmailer::GetCustomerName :" + ex.Message);
                return string.Empty;
            }
        }

		/// <summary>
		/// Sends the Data Change email
		/// </summary>
		/// <param name="ContractID">contract id</param>
		/// <param name="ApplicationID">application id</param>
		/// <param name="IssueID">issue id</param>
		/// <param name="IsChanged">is changed</param>
		/// <param name="IsServicer">is servicer</param>
		public void SendDataChangeEmail(string ContractID, string ApplicationID, string IssueID, int IsChanged, int IsServicer)
		{

			string strSendBody;
			string strTo;
			string strCC;
			string strFrom;
			string HyperLink;
			string strEmail;
			string strSubject;
			string strDBAlias;
			ArrayList arrNames = new ArrayList();
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);

            try
			{
				strFrom = GetSystemEmailAddress();
				// Query the database for the email to addresses
                arrNames = GetEmailIdList(ApplicationID, ContractID, null, 2, true);

				// Project-level event type 2, with the template from the DataChangedTemplate
				// setting. Otherwise this matches SendDataChangeEmailNewRequest.
				strTo = GetEmailRecipients(arrNames);

				if(strTo.Length <= 0) return;
    
				// get email template for current step
                string emailTemplate = System.Configuration.ConfigurationManager.AppSettings.Get("DataChangedTemplate");

				// get the actual email template
                Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent(emailTemplate);
                strSendBody = sTemplateContent.Item1;
                strSubject = sTemplateContent.Item2;

                AMSTokenHelper oHelper = new AMSTokenHelper(m_oDbProvider, ApplicationID);
                strSendBody = oHelper.ReplaceTokens(strSendBody);
                strSendBody = DefaultTemplateReplacements(strSendBody, ApplicationID, IsChanged, "", "", "");
                strSendBody = AddComments(strSendBody);

                strSubject = GetEmailSubject(ApplicationID, strSubject, "");

				strEmail = strSendBody;
				// load the email body

				try
				{
					HyperLink = GetAMSWebServer()+"aspx/emailresponse.aspx?ATTYPE=203&APPID=" + ApplicationID + "&IID=" + IssueID;
					strEmail = strEmail.Replace("[Destination]", HyperLink);
				}
				catch(Exception e)
				{
                    // Unlike the other senders, a failure while building the link is rethrown, so
                    // the outer catch logs it and no mail goes out.
                    throw e;
                }

				if (OnEmailSent != null)
					OnEmailSent(arrNames, AutomationEvents.EMailEvents.OnDataChange);

				oAEmailer.SendEmail(strFrom, strTo, strSubject, strEmail, true, ApplicationID, "");
				}
			catch(Exception e)
			{
                m_Trace.LogError(e.Message);
            }
		}

		/// <summary>
		/// Gets the email base template path.
		/// </summary>
		/// <returns> string</returns>
		private string GetBaseEmailTemplatePath()
		{
			try
			{
                // The path is filled only while it is empty, first from
                // HttpRuntime.AppDomainAppPath and, if reading that throws, from the BaseDirectory
                // setting.
                if (m_EmailTemplatePath.Length == 0)
                {
                    m_EmailTemplatePath = System.Web.HttpRuntime.AppDomainAppPath;
                }
			}
			catch
			{
                m_EmailTemplatePath = System.Configuration.ConfigurationManager.AppSettings.Get("BaseDirectory");
             }
			return m_EmailTemplatePath;
		}

		/// <summary>
		/// Email Approver with notification of Approval needed.
		/// </summary>
		/// <param name="applicationItemApproverID">applicationItemApproverID</param>
		/// <param name="personID">personID</param>
		/// <param name="currentLevel">currentLevel</param>
		/// <param name="applicationID">applicationID</param>
		/// <param name="applicationItemID">applicationItemID</param>
		/// <param name="emailAddress">emailAddress</param>
        public void SendApprovalEmail(string applicationItemApproverID, string personID, int currentLevel, string applicationID, string applicationItemID, string emailAddress)
		{
			string strSendBody;
			string strPassword;
            string strFrom;
            string strSubject;
            int isServicer = 0;

            // There is no try/catch here, so any failure reaches the caller. The body comes from
            // the fixed template file 'ApprovalTask.txt' and skips AMSTokenHelper,
            // DefaultTemplateReplacements and AddComments. Only the approval tokens below are
            // replaced.
            AMSTemplateEmailer oAEmailer = new AMSTemplateEmailer(m_oDbProvider, m_LoggedPersonID);
            Tuple<string, string> sTemplateContent = oAEmailer.GetTemplateContent("ApprovalTask.txt");
            string HyperLink, ApprovalStatus;
            strSendBody = sTemplateContent.Item1;
            strSubject = sTemplateContent.Item2;

            strSendBody = ApprovalTaskTemplateReplacement(strSendBody, applicationID, applicationItemID);

            // [Approve] and [Reject] become links to ApprovalEmail.aspx that differ only in
            // ApprovalStatus. Both carry the item, approver, person and level as plain query
            // values without URL encoding.
            ApprovalStatus = GetAMSWebServer() + "ASPX/ApprovalEmail.aspx?ApprovalStatus=Approved&ApplicationItemID=" + applicationItemID + "&ApplicationItemApproverID=" + applicationItemApproverID + "&PersonID=" + personID + "&Level=" + currentLevel;
            HyperLink = GetAMSWebServer() + "ASPX/ApprovalEmail.aspx?ApprovalStatus=Rejected&ApplicationItemID=" + applicationItemID + "&ApplicationItemApproverID=" + applicationItemApproverID + "&PersonID=" + personID + "&Level=" + currentLevel;
            strSendBody = strSendBody.Replace("[Approve]", ApprovalStatus);
            strSendBody = strSendBody.Replace("[Reject]", HyperLink);

            string sql;
            object obj;
            // Checks whether the approver's company is a service company. DBNull leaves 0, and a
            // missing row, returned as null, also converts to 0.
            sql = "Select c.isservicecompany from AMS_company c, AMS_person p where p.companyid=c.companyid and p.personid='" + EscapeSqlValue(personID) + "'";
            obj = m_oDbProvider.ExecuteScalar(CommandType.Text, sql);
            if (!Convert.IsDBNull(obj))
            {
                isServicer = Convert.ToInt32(obj);
            }
            if (isServicer == 1)
            {
                string strContractID = GetContractIDByAppID(applicationID);
            }

            // Both the spaced and the %20 spelling of the progress token get the same
            // workflow-progress link.
            HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + applicationID + "&IID=0";
            strSendBody = strSendBody.Replace("[Workflow Progress]", HyperLink);
            // should be ams web server
            HyperLink = GetAMSWebServer() + "aspx/emailresponse.aspx?ATTYPE=204&APPID=" + applicationID + "&IID=0";
            strSendBody = strSendBody.Replace("[Workflow%20Progress]", HyperLink);
            strFrom = GetSystemEmailAddress();

            // The item's ItemID serves as the step id for [AssignedUser] in the subject and as the
            // step argument of SendEmail. An unknown item leaves it empty.
            string strDbQuery = string.Format("Select itemID from AMS_ApplicationItem B with (nolock) where applicationitemid = '{0}'", EscapeSqlValue(applicationItemID));
            object oResult = m_oDbProvider.ExecuteScalar(CommandType.Text, strDbQuery);
            string strItemID="";
            if (oResult != null)
             {
                 strItemID = oResult.ToString();
             }


            // The suffix is added after GetEmailSubject, so it is not token-replaced. With the
            // preference set to "1", the approver's full name follows in brackets, for example
            // 'Subject - Approval Needed [Full Name]'.
            strSubject = GetEmailSubject(applicationID, strSubject, strItemID) + " - Approval Needed";
        
                string includeUserName =  GetIncludeUserNameInEmailSubjectFlag();
                if(!string.IsNullOrEmpty(includeUserName) && includeUserName == "1")
                {
                      AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(m_oDbProvider, personID);
                      strSubject = strSubject + " [" + person.FullNameOfLDAPUser + "]";
                }

            if (strSendBody.IndexOf("[ProductName]") > -1)
            {
                strSendBody = strSendBody.Replace("[ProductName]", GetProductName());
            }

            if (strSubject.IndexOf("[ProductName]") > -1)
            {
                strSubject = strSubject.Replace("[ProductName]", GetProductName());
            }
            // Sent only to emailAddress; AdditionalRecepients and OnEmailSent play no part here.
            oAEmailer.SendEmail(strFrom, emailAddress, strSubject, strSendBody, true, applicationID, strItemID);
        }

		/// <summary>
		/// Replaces the application name and step tokens of the approval task template.
		/// </summary>
        /// <param name="strSendBody">template body</param>
        /// <param name="appID">application id</param>
        /// <param name="ApplicationItemID">application item id</param>
        /// <returns>string</returns>
        public string ApprovalTaskTemplateReplacement(string strSendBody, string appID, string ApplicationItemID)
		{
			try
			{
				// Fills only [ApplicationName] and [Major]/[Minor]. The step for the second token
				// is the application item's ItemID, and a failed item lookup is logged and leaves
				// the token in place.
				if(strSendBody.IndexOf("[ApplicationName]")>-1)
				{
					strSendBody = strSendBody.Replace("[ApplicationName]",HttpUtility.HtmlEncode(GetApplicationName(appID)));
				}

				if(strSendBody.IndexOf("[Major]/[Minor]")>-1)
				{
					AdminStudio.Data.RelationalObjects.AMS_ApplicationItem AMSAppItem = AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_Instance(m_oDbProvider, ApplicationItemID);
                    strSendBody = strSendBody.Replace("[Major]/[Minor]", HttpUtility.HtmlEncode(GetMajorMinorNameByAppID(appID, AMSAppItem.ItemID)));
				}
			}
			catch(Exception e)
            {
                m_Trace.LogError(e.Message);
            }
			return strSendBody;
		}

        /// <summary>
        /// Checks whether the logged person belongs to a servicer company
        /// </summary>
        /// <returns>1 for a servicer company, otherwise 0</returns>
        public int CheckForServicerCompany()
        {
            int isServicer =0;

            // Returns the isservicecompany value of the logged person's company as an int. A NULL
            // column and a missing person both give 0, since Convert.ToInt32(null) is 0.
            string sql = "Select c.isservicecompany from AMS_company c with (nolock) , AMS_person p  with (nolock) where p.companyid=c.companyid and p.personid='" + EscapeSqlValue(m_LoggedPersonID) + "'";
            object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, sql);
            if (!Convert.IsDBNull(obj))
            {
                isServicer = Convert.ToInt32(obj);
            }
            return isServicer;
        }

        /// <summary>
        /// Gets the Product Name     
        /// </summary>
        /// <returns>productname</returns>
        private string GetProductName()
        {
            // Reads the ProductName preference on every call, and callers insert the value without
            // encoding.
            return GetProductNameValue();
        }
        }
}
    // End namespace
