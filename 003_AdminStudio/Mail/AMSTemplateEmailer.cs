/*
 * Sends notification emails over SMTP and loads email template text, either from a file or from
 * the database by template name. The constructor reads the SMTP host from app settings and reads
 * two company preferences for the logged-in person. Those two flags later steer SendEmail: one
 * decides between a single combined message and one message per address, and the other decides
 * whether listed recipients go in To/CC or in BCC. When an application and step are given,
 * SendEmail also adds people assigned to that step's preferred notify role. All sending runs under
 * an impersonation that is undone in finally, and errors are logged rather than thrown.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Mail;
using AMSBusinessLayer;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;

namespace AdminStudio.Mail
{
    public class AMSTemplateEmailer
    {

        private string mstrSMTPServer;
        private string mstrTemplateFolder;
        private DBProvider m_oDbProvider;
        /// <summary>
        /// Set from the SmtpAuthenticationType app setting when it is present; otherwise it keeps
        /// the int default of 0.
        /// </summary>
        private int m_nSmptAuthenticationType;
        /// <summary>
        /// Defaults to 0, so recipients go to To/CC unless the SendEmailAsBCC preference is greater
        /// than 0.
        /// </summary>
        private int m_nSendEmailAsBCC;
        /// <summary>
        /// Defaults to 1, which means one combined message; only a preference value of 0 or less
        /// switches to one message per address.
        /// </summary>
        private int m_nSendEmailToAllUsers = 1;
        private string m_loggedInUserId = string.Empty;

        public AMSTemplateEmailer(DBProvider dbProvider, string loggedInPersonId)
        {
            m_oDbProvider = dbProvider;
            mstrSMTPServer = ConfigurationManager.AppSettings.Get("AMSSMTPServer");
            m_loggedInUserId = loggedInPersonId;

            // Because the folder is empty, Path.Combine(baseDir, "") returns baseDir, so templates
            // are read directly from the baseDir passed in.
            mstrTemplateFolder = string.Empty;

            object oSmtpSetting = ConfigurationManager.AppSettings["SmtpAuthenticationType"];
            if (oSmtpSetting != null)
            {
                m_nSmptAuthenticationType = Convert.ToInt32(oSmtpSetting);
            }

             // Specify sending one email to all users on toline or  different emails per user
            object oSendOneEmailToAllUsersFlag = GetSendOneEmailToAllUsersFlag(loggedInPersonId);
            // An empty preference leaves the field default in place, while a non-numeric value
            // makes Convert.ToInt32 throw out of the constructor.
            if (!string.IsNullOrEmpty(oSendOneEmailToAllUsersFlag.ToString()))
            {
                m_nSendEmailToAllUsers = Convert.ToInt32(oSendOneEmailToAllUsersFlag);
            }

            // Specify sending emails to users via BCC
            object oSendEmailAsBCCFlag = GetSendEmailAsBCCFlag(loggedInPersonId);
            if (!string.IsNullOrEmpty(oSendEmailAsBCCFlag.ToString()))
            {
                m_nSendEmailAsBCC = Convert.ToInt32(oSendEmailAsBCCFlag);
            }
        }

        #region CALLBACK METHODS FOR INVISIBLE DTEXT TOKENS

       private String GetSendOneEmailToAllUsersFlag(string loggedInPersonId)
       {
           return GetConfigurationValue("SendOneEmailToAllUsers", loggedInPersonId); 
       }

       private String GetSendEmailAsBCCFlag(string loggedInPersonId)
       {
           return GetConfigurationValue("SendEmailAsBCC", loggedInPersonId); 
       }

       private String GetConfigurationValue(string key, string loggedInPersonId)
       {
           // A new CompanyPreferences is built for the given person on each lookup, so the two
           // constructor calls query preferences twice.
           var cp = new WFMCompanyPreferences.CompanyPreferences(m_oDbProvider, loggedInPersonId, "", "", false);
           String value = cp.GetPreferenceValue(key);
           
           return value;
       }

        /// <summary>
        /// Falls back to defaultFileName only when strFileName is missing, and the fallback file is
        /// not checked. For example, with baseDir "C:\t" and a missing "a.htm", it reads
        /// "C:\t\default.htm". A missing or unreadable file raises an IOException
        /// (FileNotFoundException derives from it), which returns the resource failure text. Any
        /// other exception is logged and returns "".
        /// </summary>
        public string GetTemplateContent(string strFileName, string defaultFileName, string baseDir)
        {
            string strContent = "";

            string templateFolder = Path.Combine(baseDir, mstrTemplateFolder);
            string templatePath = Path.Combine(templateFolder, strFileName);
            if (!File.Exists(templatePath))
            {
                templatePath = Path.Combine(templateFolder, defaultFileName);
            }

            try
            {
                StreamReader oReader = new StreamReader(templatePath);
                strContent = oReader.ReadToEnd();
                oReader.Close();
            }
            catch (IOException ex)
            {
                WebTrace.Instance.LogError(ex);
                return strContent = Resource.EMAIL_TEMPLATE_LOAD_FAILURE;
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex);
            }

            return strContent;
        }
        /// <summary>
        /// Gets the email template content and subject from the database based on the template name.
        /// </summary>       
        public Tuple<string, string> GetTemplateContent(string strFileName)
        {
            string strNotification = "";
            string subject = "";
            try
            {
                // If the lookup throws, or returns null so that the property access throws, both
                // values stay "" and are still returned.
                EmailTemplates templates = EmailTemplates.GetInstanceByName(m_oDbProvider, strFileName);
                strNotification = templates.Notification;
                subject = templates.EmailTemplateSubject;
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex);
            }

            // Item1 is the notification body and Item2 is the subject.
            return new Tuple<string, string>(strNotification, subject);
        }
       #endregion // CALLBACK METHODS FOR INVISIBLE DTEXT TOKENS

        public void SendEmail(string strFrom, string strTo, string strSubject, string strBody, bool bHTMLFormat, string applicationID="", string stepID="")
       {
           ImpersonateUser impersonate = null;
           try
            {
                // Impersonation starts before the database lookups and the send, and the finally
                // block undoes it even on the early return when there are no recipients.
                impersonate = new ImpersonateUser(m_oDbProvider);

                var personID = "";
                var mailCCFullString = "";
                AMSBusinessLayer.Person person = null;
                // Both ids must be non-empty. With the "" defaults, the role lookup is skipped and
                // only strTo is used.
                if(applicationID != "" && stepID!= "")
                {
                    // Single quotes are doubled before being embedded. The query returns the
                    // distinct people assigned to this application in the role the step prefers to
                    // notify.
                    var queryStr = string.Format(@"Select DISTINCT B.PersonID from AMS_AppAssignments B with (nolock)  inner join AMS_WFMinorItemTpl C with (nolock) on B.RoleID = C.PreferredRoleToNotify  WHERE C.WFMinorItemID = '{0}'   AND B.ApplicationID='{1}' AND C.PreferredRoleToNotify IS NOT NULL",
                    (stepID ?? "").Replace("'", "''"), (applicationID ?? "").Replace("'", "''"));
                    var rows = m_oDbProvider.ExecuteDataset(CommandType.Text, queryStr).Tables[0].Rows;
                    foreach (DataRow row in rows)
                    {
                        personID = row["PersonID"].ToString() as string;
                        person = new AMSBusinessLayer.Person(m_oDbProvider, personID);
                        if (person != null && !string.IsNullOrEmpty(person.Email))
                        {
                            // Each address is appended with a leading comma, which is stripped
                            // once after the loop. For example, ",p@x,q@x" becomes "p@x,q@x".
                            mailCCFullString = mailCCFullString + "," + person.Email;
                            // Removes this person's address from strTo, ignoring case and
                            // surrounding spaces, so nobody is listed twice. For example,
                            // "a@x;b@x" with person b@x becomes "a@x". The next line collapses
                            // ";;" left by empty entries.
                            strTo = string.Join(";", Array.FindAll(strTo.Split(';'), e => !string.Equals(e.Trim(), person.Email, StringComparison.OrdinalIgnoreCase)));
                            strTo = strTo.Replace(";;", ";");
                        }
                    }
                    if (mailCCFullString != "")
                    {
                        mailCCFullString = mailCCFullString.Substring(1, mailCCFullString.Length - 1);
                        if (strTo.StartsWith(";"))
                            strTo = strTo.Substring(1, strTo.Length - 1);
                    }
                }
                // project email To field can contain multiple email addresses delimited with ; char (semicolon)
                string[] emailTo = strTo.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                // Nothing is sent when neither strTo nor the role lookup yields an address.
                if(emailTo.Length==0 && mailCCFullString=="")
                    return;

                // Instantiate a new instance of MailMessage
                var mailMessage = new MailMessage();

                mailMessage.From = new MailAddress(strFrom);
                mailMessage.Subject = strSubject;
                mailMessage.Body = strBody;
                if (bHTMLFormat)
                {
                    mailMessage.IsBodyHtml = true;
                }
                var smtpAuthentication = new SmtpClient();
                smtpAuthentication.Host = mstrSMTPServer;
                
                // Per-address mode: the same MailMessage is reused and sent once per address,
                // drawn from both strTo and the role list.
                if(m_nSendEmailToAllUsers <= 0)
                {
                    // Commas in the role list are turned into semicolons so both lists split on
                    // one delimiter, and empty entries are dropped.
                    foreach(string emailaddress in (strTo + ";" + mailCCFullString.Replace(",", ";")).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Both collections are cleared before each add, so every send carries
                        // exactly one recipient.
                        mailMessage.Bcc.Clear();
                        mailMessage.To.Clear();
                        var emailToAddress = new MailAddress(emailaddress);
                        if (m_nSendEmailAsBCC > 0)
                        {
                            mailMessage.Bcc.Add(emailToAddress);
                            WebTrace.Instance.LogVerbose(string.Format("sentto:{0} sentbcc:{1} subject:{3} body:{2}", "", emailToAddress, strBody, strSubject));
                        }
                        else
                        {
                            
                            mailMessage.To.Add(emailToAddress);
                            WebTrace.Instance.LogVerbose(string.Format("sentto:{0} sentbcc:{1} subject:{3} body:{2}", emailToAddress, "", strBody, strSubject));
                        }

                        smtpAuthentication.Send(mailMessage);
                    }
                }
                else
                {
                    mailMessage.Bcc.Clear();
                    mailMessage.To.Clear();

                    var strTolistEmails = "";
                    var strCCListEmails = "";
                    var strBCCListEmails = "";
                    if(mailCCFullString!="")
                    {
                        // MailAddressCollection.Add(string) accepts a comma-separated list, so the
                        // whole role list becomes the To line in one call.
                        mailMessage.To.Add(mailCCFullString);
                        strTolistEmails = mailCCFullString;
                    }

                    // create a combined recipient list
                    foreach (string emailaddress in emailTo)
                    {
                        var emailToAddress = new MailAddress(emailaddress);

                        if (m_nSendEmailAsBCC > 0)
                        {
                            mailMessage.Bcc.Add(emailToAddress);
                            strBCCListEmails = strBCCListEmails + "," + emailToAddress;
                        }
                        else
                        {
                            // When role recipients exist, they fill To and the strTo addresses
                            // move to CC; otherwise the strTo addresses go to To. With the BCC
                            // flag set, strTo addresses go to BCC in both cases.
                            if (mailCCFullString == "")
                            {
                                mailMessage.To.Add(emailToAddress);
                                strTolistEmails = strTolistEmails + "," + emailToAddress;
                            }
                            else
                            {
                                mailMessage.CC.Add(emailToAddress);
                                strCCListEmails = strCCListEmails + "," + emailToAddress;
                            }
                        }
                    }

                    // The logged lists keep their leading commas; only the role list was trimmed
                    // earlier.
                    WebTrace.Instance.LogVerbose(string.Format("sentto:{0} sentCC:{1}; sentbcc:{2} subject:{3} body:{4}", strTolistEmails, strCCListEmails, strBCCListEmails, strSubject, strBody));
                    smtpAuthentication.Send(mailMessage);
                }
            }
            catch (Exception ex)
            {
                // Bad address formats, database errors and SMTP failures all end here without
                // rethrowing. In per-address mode, one failure stops the remaining sends.
                WebTrace.Instance.LogError(ex);
            }
            finally
            {
                if (impersonate != null)
                    impersonate.UndoImpersonation();
            }
        }
    }
}
