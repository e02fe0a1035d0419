/*
 * Manages stored external web service definitions in the AMS_ExternalWebService table: listing
 * them, loading one for editing, saving, deleting and test-connecting. Save and TestWebService
 * both work out credentials from the chosen authentication type. Both then build a
 * WebServiceInvoker with the matching impersonation type and require Connect to succeed. Save
 * writes the record through the ExternalWebServiceSources object in m_Source only after that
 * connection succeeds. Save and Delete share m_Source and webServiceInvoke as instance fields, so
 * each call overwrites what the previous one left. Queries are built as text, with single quotes
 * doubled in the values placed inside them.
 */
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;



using WFM.Data.ViewModels;
using System.Reflection;
using WFM.DARIntegration;
using WFM.Data;
using System.Web.Mvc;
using System.DirectoryServices;


namespace WFM.DataService
{
    public class ExternalWebService : LogicServiceBase<IExternalWebService>, IExternalWebService
    {
            
       /// <summary>
       /// Record object that the most recent Save or Delete loaded or created; it carries the field
       /// values that Update or Delete writes.
       /// </summary>
       private ExternalWebServiceSources m_Source;

       /// <summary>
       /// Connection probe that Save or TestWebService builds from the URL and the resolved
       /// credentials; its WebMethods feed the test report and its ErrorMessage feeds failed
       /// results.
       /// </summary>
       WebServiceInvoker webServiceInvoke;

       string sqlGetWebServiceList = "SELECT * FROM AMS_ExternalWebService";
       /// <summary>
       /// GetWebServiceForEdit fills {0} with the id after doubling its single quotes.
       /// </summary>
       string sqlGetWebServiceForedit = "SELECT * FROM AMS_ExternalWebService where id='{0}'";

       public IEnumerable<ExternalWebServiceList> GetWebServiceList()
       {
           // Goes through the base GetGridResults, so GridSearchText filters the rows.
           return GetGridResults<ExternalWebServiceList>(sqlGetWebServiceList);
       }

       public ExternalWebServiceEdit GetWebServiceForEdit(string externalWebServiceId)
       {
           ExternalWebServiceEdit dsDataSources = new ExternalWebServiceEdit();

           // A null or empty id yields a blank edit model, which is the empty object a new web
           // service starts from.
           if (string.IsNullOrEmpty(externalWebServiceId)) return dsDataSources;

           string sqlForEdit = string.Format(sqlGetWebServiceForedit, externalWebServiceId.Replace("'", "''"));

           dsDataSources = RelationFactory.GetObjectResults<ExternalWebServiceEdit>(dbProvider, typeof(ExternalWebServiceEdit), sqlForEdit); 
           // Flags whether any data item in AMS_ExternalWebService_DataItem still references this
           // service.
           dsDataSources.IsSourceBeingUsed = IsSourceBeingUsed(externalWebServiceId); 
           
           return dsDataSources;
       }

       /// <summary>
       /// Validates the input, fills m_Source, proves the service is reachable and then writes the
       /// record. Each failure path returns false with a user-facing message in strResultData. A
       /// non-empty WebServiceSourceId means an existing record is being edited; an empty one means
       /// a new record is created.
       /// </summary>
       public bool Save(ExternalWebServiceEdit externalWebService, out string strResultData)
       {
           strResultData = string.Empty;

           if (!string.IsNullOrEmpty(externalWebService.WebServiceSourceId))
           {
               m_Source = ExternalWebServiceSources.Instance(dbProvider, externalWebService.WebServiceSourceId);
               if (m_Source == null)
               {
                   strResultData = "Could not update the information. Please try again or contact Adminsitrator.";
                   return false;
               }
               // The duplicate-name check runs only when the name has changed, so saving an
               // unchanged record does not collide with itself.
               if (m_Source.ExternalWebServiceName != externalWebService.ExternalWebServiceName)
               {
                   if (DataSourceNameExists(externalWebService.ExternalWebServiceName))
                   {
                       strResultData = "The Web service name specified already exists.  Please specify a unique Web service name.";
                       return false;
                   }
               }

           }
           else
           {
               m_Source = AdminStudio.Data.Model.RelationalObjects.ExternalWebServiceSources.New(dbProvider);

               // A new record is always checked against every existing name.
               if (DataSourceNameExists(externalWebService.ExternalWebServiceName))
               {
                   strResultData = "The Web service name specified already exists.  Please specify a unique Web service name.";
                   return false;
               }
           }

           // These are local copies. The Impersonate branch replaces them with the system user's
           // account for the connection test, while the stored fields stay blank.
           var username  = externalWebService.WSUsername;
           var password  = externalWebService.WSPassword;
           var domain    = externalWebService.WSDomain;

           // For None and Basic the record keeps only the user name, and password and domain are
           // stored blank. The submitted password and domain are still passed to the connection
           // test below.
           if (externalWebService.AuthenticationId == Convert.ToInt32(WFMEnums.AuthenticationType.None) || externalWebService.AuthenticationId == Convert.ToInt32(WFMEnums.AuthenticationType.Basic))
           {
               m_Source.UserName = username;
               m_Source.Password = "";
               m_Source.Domain = "";
           }
           if (externalWebService.AuthenticationId == Convert.ToInt32(WFMEnums.AuthenticationType.Integrated))
           {
               m_Source.UserName = username;
               m_Source.Password = password;
               m_Source.Domain = domain;
           }

           // Impersonate stores no credentials at all; the connection runs under the account that
           // SystemUser reads from the database.
           if (externalWebService.AuthenticationId == Convert.ToInt32(WFMEnums.AuthenticationType.Impersonate))
           {


               SystemUser systemUser = new SystemUser(dbProvider);

               username = systemUser.UserName;
               password = systemUser.Password;
               domain = systemUser.Domain;

               m_Source.UserName = "";
               m_Source.Password = "";
               m_Source.Domain = "";
           }

           m_Source.URL = externalWebService.URL;
           m_Source.ExternalWebServiceName = externalWebService.ExternalWebServiceName;
           m_Source.AuthenticationType = Convert.ToInt16(externalWebService.AuthenticationId);

           // The cast treats AuthenticationId as a WFMEnums.AuthenticationType value; a value with
           // no match maps to impersonation type 0 in GetSelectedImpersonationType.
           webServiceInvoke = new WebServiceInvoker(externalWebService.URL, username, password, domain, GetSelectedImpersonationType((WFMEnums.AuthenticationType)externalWebService.AuthenticationId));



           // The connection must succeed before anything is persisted. An unreachable URL or
           // rejected credentials leave the table unchanged and return the invoker's message.
           if (!webServiceInvoke.Connect())
           {
               strResultData = webServiceInvoke.ErrorMessage;
               return false;
           }

           if (m_Source.Update()) return true;

           strResultData = "Save failed for External Source.";
           return false;
       }

       /// <summary>
       /// Resolves credentials the same way as Save but writes nothing. On success strResultsData
       /// holds an HTML report of the service's web methods; otherwise it holds the invoker's error
       /// message.
       /// </summary>
       public bool TestWebService(ExternalWebServiceEdit externalWebService, out string strResultsData)
       {
           var username = externalWebService.WSUsername;
           var password = externalWebService.WSPassword;
           var domain = externalWebService.WSDomain;

           if (externalWebService.AuthenticationId == Convert.ToInt32(WFMEnums.AuthenticationType.Impersonate))
           {
               SystemUser systemUser = new SystemUser(dbProvider);

               username = systemUser.UserName;
               password = systemUser.Password;
               domain = systemUser.Domain;
           }

           webServiceInvoke = new WebServiceInvoker(externalWebService.URL, username, password, domain, GetSelectedImpersonationType((WFMEnums.AuthenticationType)externalWebService.AuthenticationId));

           if (!webServiceInvoke.Connect())
           {
               strResultsData = webServiceInvoke.ErrorMessage; 
               return false;
           }
           
           StringBuilder sbResults = new StringBuilder();

            sbResults.AppendFormat("<b>Successfully Connected to Web Service '{0}'</b>", externalWebService.URL);
            sbResults.Append("<br/>");
            sbResults.AppendFormat("Following are the Web Methods supported by the Web Service:");
            sbResults.Append("<ul>");

            // For each web method the report shows its name in bold, then each parameter as "type
            // name" on its own line, or "None" when there are no parameters, then its return type.
            // Example: Add(Int32 a, Int32 b) gives the lines System.Int32 a, System.Int32 b and
            // then System.Int32.
            foreach (MethodInfo mi in webServiceInvoke.WebMethods)
            {
                sbResults.AppendFormat("<li><b>{0}</b></li>", mi.Name);
                sbResults.Append("<br/>");
                sbResults.Append("Parameters:");
                sbResults.Append("<br/>");      
                foreach (ParameterInfo pi in mi.GetParameters())
                {
                    sbResults.AppendFormat("&nbsp;&nbsp;&nbsp;-&nbsp;&nbsp;&nbsp;{0} {1}", pi.ParameterType, pi.Name);
                    sbResults.Append("<br/>");
                }
                if (mi.GetParameters().Length == 0)
                {
                    sbResults.Append("&nbsp;&nbsp;&nbsp;-&nbsp;&nbsp;&nbsp;None");
                    sbResults.Append("<br/>");
                }
                sbResults.Append("<br/>");
                sbResults.Append("Return Type:");
                sbResults.Append("<br/>");               
                sbResults.AppendFormat("&nbsp;&nbsp;&nbsp;-&nbsp;&nbsp;&nbsp;{0}", mi.ReturnType);
                sbResults.Append("<br/>");   
                sbResults.Append("<br/>");
            }

            sbResults.Append("<ul>");

            strResultsData = sbResults.ToString();
            
            return true;
       }

       /// <summary>
       /// Maps the authentication type to the invoker's impersonation type by comparing integer
       /// values; None, or any value not listed, stays at 0.
       /// </summary>
       private ImpersonationType GetSelectedImpersonationType(WFMEnums.AuthenticationType authenticationType)
       {
           ImpersonationType impersonationType = 0;


           if (Convert.ToInt32(authenticationType) == Convert.ToInt32(WFMEnums.AuthenticationType.Basic))
               impersonationType = ImpersonationType.Basic;

           else if (Convert.ToInt32(authenticationType) == Convert.ToInt32(WFMEnums.AuthenticationType.Integrated))
               impersonationType = ImpersonationType.Integrated;

        else if (Convert.ToInt32(authenticationType) == Convert.ToInt32(WFMEnums.AuthenticationType.Impersonate))
               impersonationType = ImpersonationType.Impersonate;

           return impersonationType;

       }

       //check for duplicate names
       private bool DataSourceNameExists(string name)
       {
           // Counts rows with exactly this name. Doubling the quotes keeps a name such as it's
           // live as a single literal, 'it''s live'.
           string sql = string.Format("SELECT COUNT(*) FROM AMS_ExternalWebService WHERE ExternalWebServiceName = '{0}'", name.Replace("'", "''"));
           object objExists = dbProvider.ExecuteScalar(CommandType.Text, sql);

           int iExists = 0;

           // A null scalar counts as zero, so the name is treated as free.
           if (objExists != null)
           {
               iExists = Convert.ToInt32(objExists.ToString());
           }

           return (iExists > 0);
       }


       /// <summary>
       /// An empty id returns false without touching the database; otherwise the result of the
       /// loaded record's own Delete is returned.
       /// </summary>
       public bool Delete(string webServiceId)
       {
           if (!string.IsNullOrEmpty(webServiceId))
           {
               m_Source = ExternalWebServiceSources.Instance(dbProvider, webServiceId);
           }
           else
           {
               return false;
           }

           if (m_Source.Delete())
           {
               return true;
           }
           return false;
       }


       /// <summary>
       /// True when at least one AMS_ExternalWebService_DataItem row points at this id through
       /// ExternalWebServiceID_; an empty id or a null count gives false.
       /// </summary>
       private bool IsSourceBeingUsed(string id)
       {

           if (string.IsNullOrEmpty(id))
               return false;

           string sqlCheck = "SELECT COUNT(*) FROM AMS_ExternalWebService_DataItem WHERE ExternalWebServiceID_='" +
                             id.Replace("'", "''") + "'";

           object objResults = dbProvider.ExecuteScalar(CommandType.Text, sqlCheck);
           if (objResults != null)
           {
               int iResults = Convert.ToInt32(objResults);
               if (iResults >= 1)
               {
                   return true;
               }
               else
               {
                   return false;
               }
           }
           else
           {
               return false;
           }
       }
    }
}
