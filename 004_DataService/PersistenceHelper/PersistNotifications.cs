/*
 * Loads, creates, updates and deletes notification subscriptions for a workflow application.
 * Application-level subscriptions are ApplicationEmail records and item-level ones are
 * ApplicationItemEmail records; each is tied to a Subscriber that is a role, a person or an
 * external email. The read methods take one of two paths: with override set they build the list
 * from business objects through the Load helpers, several of which call Insert for missing role
 * records as they go; otherwise they format a SQL template and let GridQueryHelper map the rows.
 * The write methods change event types, add or remove a subscriber, or copy and delete records
 * between an item, its parent and its children. Every call shares the provider and user given to
 * the constructor, and several methods reassign the SQL template fields, so the text an instance
 * runs depends on the calls made on it before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;

using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Each instance is bound to one DBProvider and one WFMUser for its whole life. The SQL
    /// templates below are instance fields, not constants, and some methods overwrite them, so an
    /// instance's query text can change between calls.
    /// </summary>
    public class PersistNotifications
    {
        /// <summary>
        /// Passed to every business-object factory, GridQueryHelper call and scalar lookup in this
        /// class, so all reads and writes of an instance go through this one provider.
        /// </summary>
        private DBProvider dbProvider;
        /// <summary>
        /// Supplies CompanyId when the update methods apply each notification. It also supplies
        /// PersonID, the acting person handed to the business-layer update and remove calls.
        /// </summary>
        private WFMUser CurrentUser;
        /// <summary>
        /// Format template: {0} is the application ID and {1} the company ID, and each value goes
        /// through EscapeSql first. Six selects fill RoleId, CompanyName, RoleName and EventType:
        /// company roles with no application-level subscription (event 0), roles that have one,
        /// persons with one, persons subscribed only on items (event 0), and two matching
        /// external-email selects. The first pair is joined by UNION, so duplicates there are
        /// dropped; the later branches use UNION ALL and keep them. RoleId carries a subscriber ID
        /// here, not a role ID.
        /// </summary>
        private string sqlWorkflowNotificaiton = " SELECT " +
                                         "distinct asub.SubscriberID AS RoleId, 'gstRole' AS CompanyName," +
                                         "rls.RoleName AS RoleName," +
                                         "0 as EventType " +
                                     "FROM AMS_Roles as rls " +
                                     "INNER JOIN AMS_Company cmp " +
                                     " on cmp.CompanyID = rls.CompanyID " +
                                     "Inner join AMS_Subscribers asub on asub.RoleID_=rls.RoleID " +
                                         "  " +
                                     "AND  rls.CompanyID='{1}' " +
                                     "WHERE rls.RoleID not in ( " +
                                        "SELECT RoleID_ FROM [AMS_ApplicationEmails] ape " +
                                         "Inner Join AMS_Subscribers asub WITH (NOLOCK) " +
                                         "On  asub.SubscriberID=ape.SubscriberID_ AND ape.[ApplicationID_]='{0}' AND RoleID_ IS NOT NULL) " +

                                       "  UNION " +
                                       "   " +
                                   "SELECT appe.SubscriberID_,'gstRole' AS CompanyName," +
                                           "rls.RoleName AS RoleName," +
                                           "appe.EventType " +
                                   "FROM AMS_ApplicationEmails appe WITH (NOLOCK) " +
                                   "INNER Join " +
                                   "AMS_Subscribers asub1 " +
                                   "on asub1.SubscriberID=appe.SubscriberID_ " +
                                   "  INNER JOIN " +
                                         "AMS_Roles rls on rls.RoleID = asub1.RoleID_ " +
                                         "INNER JOIN AMS_Company cmp " +
                                         " on cmp.CompanyID = rls.CompanyID " +
                                         " and " +
                                     "  rls.CompanyID='{1}' " +
                                    "WHERE appe.ApplicationID_='{0}' " +
                                   "  " +
                                    "Union all " +
                                    " select distinct asub.SubscriberID,'gstPerson' as CompanyName, aer.UserName,ape.EventType " +
                                    "from AMS_ApplicationEmails  ape inner join AMS_Subscribers  asub on asub.SubscriberID = ape.SubscriberID_ " +
                                    " inner join AMS_Person aer on aer.PersonID = asub.PersonID_ inner join ams_applicationitem ait on " +
                                    "ait.ApplicationID=ape.ApplicationID_ and ape.ApplicationID_='{0}' and aer.CompanyID='{1}' " +
                                    "union all " +
                                    "   " +
                                    "select SubscriberID,'gstPerson' as CompanyName, aer.UserName,0 " +
                                    "from " +
                                    "    AMS_ApplicationItemEmails apei " +
                                    "    inner join AMS_Subscribers saub on saub.SubscriberID = apei.SubscriberID_ " +
                                    " inner join AMS_Person aer on aer.PersonID = saub.PersonID_ " +
                                    "Inner join AMS_ApplicationItem apitm on apitm.ApplicationItemID=apei.ApplicationItemID_ " +
                                    "and apitm.ApplicationID='{0}' " +
                                    "and apei.SubscriberID_ not in ( " +
                                                                    "select " +
                                                                    " asub.SubscriberID " +
                                                                    "from AMS_ApplicationEmails  ape " +
                                                                    "  inner join AMS_Subscribers asub on asub.SubscriberID = ape.SubscriberID_ " +
                                    " inner join AMS_Person aer on aer.PersonID = asub.PersonID_) " +
                                    " group by SubscriberID,PersonID,aer.UserName " +
                                    " Union all " +
                                    "  " +
                                    "select distinct asub.SubscriberID,'gstExternal' as CompanyName, aer.ExternalEmailAddress,ape.EventType " +
                                    "from AMS_ApplicationEmails  ape inner join AMS_Subscribers              asub on asub.SubscriberID = ape.SubscriberID_ " +
                                    " " +
                                    "inner join AMS_EmailRepository aer on aer.ExternalEmailId = asub.ExternalEmailID_" +
                                    "      where ape.ApplicationID_='{0}' " +
                                    " union all " +
                                    "  " +
                                    "select " +
                                    "SubscriberID,'gstExternal' as CompanyName, ExternalEmailAddress,0 " +
                                    "from " +
                                    "   AMS_ApplicationItemEmails apei " +
                                    "   inner join AMS_Subscribers saub on saub.SubscriberID = apei.SubscriberID_  inner join AMS_EmailRepository aer on aer.ExternalEmailId = saub.ExternalEmailID_" +
                                    "         where apei.SubscriberID_ not in ( " +
                                    "select " +
                                    " asub.SubscriberID " +
                                    "from AMS_ApplicationEmails  ape " +
                                    "inner join AMS_Subscribers asub on asub.SubscriberID = ape.SubscriberID_ " +
                                    " inner join AMS_EmailRepository aer on aer.ExternalEmailId = asub.ExternalEmailID_) " +
                                    " group by SubscriberID,ExternalEmailAddress ";
        /// <summary>
        /// Public format template. Its text compares {0} with ApplicationID, {1} and {3} with
        /// ApplicationItemID, and {2} with a company ID. The branches list role and person
        /// subscriptions on the item, application-level persons and external emails not on the item
        /// (item columns null, event 0), subscribers on other items of the application, and
        /// external emails on the item. GetObjectStepNotifications overwrites this field with
        /// formatted template-permission text, after which the field no longer holds this template.
        /// </summary>
        public string sqlStepNotification = "select apit.ApplicationID ," +
                                      "apit.ApplicationItemID," +
                                      "apite.SubscriberID_ as RoleId," +
                                      "ac.CompanyName as CompanyName, " +
                                      "subc.RoleID_," +
                                      "rls.RoleName," +
                                      "apit.ItemID," +
                                      "apit.MajorMinorType," +
                                      "apit.ParentID," +
                                      "apite.EventType as NotificationEvent " +
                                      "from AMS_ApplicationItem apit " +
                                      "inner join" +
                                      "\tAMS_ApplicationItemEmails apite on apite.ApplicationItemID_ = apit.ApplicationItemID " +
                                      "inner join AMS_Subscribers subc on subc.SubscriberID = apite.SubscriberID_ " +
                                      "inner join AMS_Roles rls on rls.RoleID = subc.RoleID_ " +
                                      "Inner join AMS_Company ac on ac.CompanyID=rls.CompanyID " +
                                      "and rls.CompanyID='{2}'   " +
                                      "where ApplicationID ='{0}' " +
                                      "and ApplicationItemID ='{3}' " +
                                      "and apite.SubscriberID_ not in " +
                                      " (select apite.SubscriberID_ " +
                                      " from AMS_ApplicationItem apit  " +
                                      " inner join AMS_ApplicationItemEmails apite on apite.ApplicationItemID_ = apit.ApplicationItemID " +
                                      "inner join AMS_Roles rls on rls.RoleID = subc.RoleID_ " +
                                      "and rls.CompanyID='{2}' " +
                                      "where ApplicationID ='{0}' " +
                                      "and ApplicationItemID ='{1}') " +
                                      "  " +
                                      "union all " +
                                      " select apit.ApplicationID,apit.ApplicationItemID,apite.SubscriberID_,acc.CompanyName as CompanyName," +
                                      "subc.RoleID_,rls.RoleName,apit.ItemID,apit.MajorMinorType,apit.ParentID,apite.EventType as NotificationEvent " +
                                      "from AMS_ApplicationItem apit " +
                                      "inner join AMS_ApplicationItemEmails apite on apite.ApplicationItemID_ = apit.ApplicationItemID " +
                                      " inner join AMS_Subscribers subc on subc.SubscriberID = apite.SubscriberID_ " +
                                          "inner join AMS_Roles rls " +
                                          "on rls.RoleID = subc.RoleID_ " +
                                          "Inner join AMS_Company  acc on acc.CompanyID=rls.CompanyID  " +
                                          "where ApplicationID ='{0}' and ApplicationItemID ='{1}' and rls.CompanyID='{2}' " +
                                          "  " +
                                          "union all " +
                                          "  " +
                                          "SELECT  api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstPerson',asub.PersonID_ , pr.UserName,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType as NotificationEvent " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_PERSON pr " +
                                            "on pr.PersonID = asub.PersonID_ AND pr.CompanyID='{2}' " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}'  and api.ApplicationID='{0}' and PersonID_ is not null " +
                                            " " +
                                            "Union all " +
                                            " select " +
                                          " ape.ApplicationID_,null, " +
                                           " asub.SubscriberID,'gstPerson', " +
                                           "aer.PersonID  ,aer.UserName,null,null,null, 0  NotificationEvent " +
                                          " from AMS_ApplicationEmails  ape " +
                                          "inner join AMS_Subscribers" +
                                           "\t\t  asub on asub.SubscriberID = ape.SubscriberID_ " +
                                          " inner join AMS_Person aer on aer.PersonID = asub.PersonID_ " +
                                          " where asub.SubscriberID not in " +
                                          "(SELECT  ae.SubscriberID_ from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_PERSON pr " +
                                            "on pr.PersonID = asub.PersonID_ AND pr.CompanyID='{2}' " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{3}'  and api.ApplicationID='{0}' and PersonID_ is not null)" +
                                            " " +
                                            " Union all " +
                                            "   " +
                                        "SELECT api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstPerson',asub.PersonID_ , aer.UserName,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType  as NotificationEvent   " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_Person aer " +
                                            "on aer.PersonID = asub.PersonID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_  " +
                                            " and api.ApplicationID='{0}' and PersonID_ is not null " +
                                            " and   ae.SubscriberID_  not in (   " +
                                            "SELECT  ae.SubscriberID_   " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_PERSON pr " +
                                            "on pr.PersonID = asub.PersonID_ AND pr.CompanyID='{2}' " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}'  and api.ApplicationID='{0}' and PersonID_ is not null) " +
                                            "  " +
                                            "union all" +
                                            " SELECT api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstExternal',asub.ExternalEmailID_ , aer.ExternalEmailAddress,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType  from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}' and api.ApplicationID='{0}' and ExternalEmailID_ is not null " +
                                            "  " +
                                            "Union all " +
                                            "   SELECT api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstExternal',asub.ExternalEmailID_ , aer.ExternalEmailAddress,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType   from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_  " +
                                            " and api.ApplicationID='{0}' and ExternalEmailID_ is not null " +
                                            " where   " +
                                            "asub.SubscriberID not in (  " +
                                            "SELECT   " +
                                            "asub.SubscriberID  " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}' and api.ApplicationID='{0}' and ExternalEmailID_ is not null) " +
                                            " Union All " +
                                            "select " +
                                           " null, null," +
                                           "asub.SubscriberID,'gstExternal'," +
                                           "asub.ExternalEmailID_ , aer.ExternalEmailAddress,null,null, " +
                                       " null, 0    from AMS_ApplicationEmails  ape inner join AMS_Subscribers              asub on asub.SubscriberID = ape.SubscriberID_ " +
                                        " inner join AMS_EmailRepository aer on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                        "where asub.SubscriberID not in (   " +
                                            "SELECT   " +
                                            "asub.SubscriberID  " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}' and api.ApplicationID='{0}' and ExternalEmailID_ is not null " +
                                        " Union all " +
                                        "SELECT ae.SubscriberID_   from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_  " +
                                            " and api.ApplicationID='{0}' and ExternalEmailID_ is not null )";
        /// <summary>
        /// Public format template: {0} is compared with ApplicationID, {1} with ApplicationItemID
        /// and {2} with a company ID. No {3} appears, so string.Format ignores the fourth argument
        /// GetObjectPhaseNotifications passes. Five branches return role subscriptions on the item,
        /// person subscriptions whose person is in the company, application-level persons not on
        /// the item, external-email subscriptions on the item, and application-level external
        /// emails not on the item. Rows for application-level subscribers have null item columns
        /// and event 0.
        /// </summary>
        public string sqlPhaseNotification = " select apit.ApplicationID ,apit.ApplicationItemID,apite.SubscriberID_ as RoleId, ac.CompanyName as CompanyName ,subc.RoleID_,rls.RoleName," +
                                             "apit.ItemID,apit.MajorMinorType,apit.ParentID,apite.EventType as NotificationEvent " +
                                             "from AMS_ApplicationItem apit " +
                                             "inner join" +
                                             "\tAMS_ApplicationItemEmails apite on apite.ApplicationItemID_ = apit.ApplicationItemID " +
                                             "inner join AMS_Subscribers subc on subc.SubscriberID = apite.SubscriberID_ " +
                                             "inner join AMS_Roles rls on rls.RoleID = subc.RoleID_ " +
                                             "Inner join AMS_Company ac on ac.CompanyID=rls.CompanyID " +
                                             "and rls.CompanyID='{2}'   " +
                                             "where ApplicationID ='{0}' and ApplicationItemID ='{1}' " +
                                            "  " +
                                            "union all " +
                                         " SELECT  api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstPerson',asub.PersonID_ , pr.UserName,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType as NotificationEvent   from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_PERSON pr " +
                                            "on pr.PersonID = asub.PersonID_ AND pr.CompanyID='{2}' " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}'  and api.ApplicationID='{0}' and PersonID_ is not null " +
                                            " Union all " +
                                            " select " +
                                          " ape.ApplicationID_,null, " +
                                           " asub.SubscriberID,'gstPerson'," +
                                           "aer.PersonID  , aer.UserName,null,null,null, 0 NotificationEvent " +
                                          " from AMS_ApplicationEmails  ape " +
                                          "inner join AMS_Subscribers" +
                                           "\t\t  asub on asub.SubscriberID = ape.SubscriberID_ " +
                                          " inner join AMS_Person aer on aer.PersonID = asub.PersonID_ " +
                                          " where asub.SubscriberID not in " +
                                          "(SELECT  ae.SubscriberID_ from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_PERSON pr " +
                                            "on pr.PersonID = asub.PersonID_ AND pr.CompanyID='{2}' " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}'  and api.ApplicationID='{0}' and PersonID_ is not null)" +
                                            "  " +
                                            "union all " +
                                            " SELECT api.ApplicationID, api.ApplicationItemID,ae.SubscriberID_,'gstExternal',asub.ExternalEmailID_ , aer.ExternalEmailAddress,api.ItemID,api.MajorMinorType, " +
                                      " api.ParentID, ae.EventType  as NotificationEvent   from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}' and api.ApplicationID='{0}' and ExternalEmailID_ is not null " +
                                            "  " +
                                            " Union all " +
                                            " select " +
                                          "  null, null," +
                                           "asub.SubscriberID,'gstExternal'," +
                                           "asub.ExternalEmailID_ , aer.ExternalEmailAddress,null,null, " +
                                       " null, 0  as NotificationEvent  from AMS_ApplicationEmails  ape " +
                                          "inner join AMS_Subscribers" +
                                           "\t\t  asub on asub.SubscriberID = ape.SubscriberID_ " +
                                        " inner join AMS_EmailRepository aer on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                        "where asub.SubscriberID not in (   " +
                                            "SELECT  " +
                                            "ae.SubscriberID_   " +
                                            "from AMS_Subscribers asub " +
                                            "Inner join " +
                                            "AMS_ApplicationItemEmails ae " +
                                            "on ae.SubscriberID_=asub.SubscriberID " +
                                            "INNER JOIN AMS_EmailRepository aer " +
                                            "on aer.ExternalEmailId = asub.ExternalEmailID_ " +
                                            "INNER JOIN AMS_ApplicationItem api on api.ApplicationItemID=ae.ApplicationItemID_ " +
                                            " AND api.ApplicationItemID = '{1}' and api.ApplicationID='{0}' and ExternalEmailID_ is not null )";
        /// <summary>
        /// Template-permission query for a phase. {0} is the template ID and {1} the template item
        /// ID. {2} is a raw SQL predicate inserted without quotes, and {3} is an item ID used by
        /// the outer join and the person filters. The branches return, in order: roles with a
        /// template-role row on {1}, plus SubCount; company roles with no row on {1}, joined
        /// loosely to {3}; persons assigned directly to {1}; and other template persons with
        /// permission 'W', event 0 and type 2. A UNION takes column names from its first select, so
        /// the later MajorMiniorType aliases still arrive as MajorMinorType.
        /// </summary>
        private string sqlTemplatePhaseObjectPermission = "SELECT  " +
                                                  "tmpl.ItemID as ItemId,  " +
                                              "cmp.CompanyID AS CompanyId,'gstRole' AS CompanyName," +
                                              "rls.RoleID AS RoleId,rls.RoleName AS RoleName," +
                                              "tmpl.Permission  AS PermissionValue, " +
                                     "tmpl.EventType as NotificationEvent,subroles.SubCount as SubCount, " +
                                     " 0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType,NULL AS PersonId " +
                                       "FROM AMS_Roles as rls   " +
                                     "INNER JOIN AMS_COMPANY cmp " +
                                     " on cmp.CompanyID = rls.CompanyID and {2}  " +
                                        "INNER JOIN AMS_TEMPLATEROLE tmpl " +
                                     "on tmpl.RoleID = rls.RoleID and " +
                                         " tmpl.ItemID ='{1}' and tmpl.TemplateID ='{0}' " +
                                       " LEFT JOIN " +
                                     " \t(SELECT  mjr.WFMajorItemID, mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount FROM AMS_WFMinorItemTpl mnr  " +
                                     "\tINNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID  " +
                                     "\tINNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID  " +
                                     "\tINNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID  " +
                                     "WHERE tr1.RoleID = tr2.RoleID  " +
                                     "GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                                     " ) as subroles on subroles.RoleID = rls.RoleID " +
                                     " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                                   " UNION ALL " +
                                   " SELECT  " +
                                               "tmpl.ItemID as ItemId,  " +
                                           "cmp.CompanyID AS CompanyId,'gstRole' AS CompanyName," +
                                           "rls.RoleID AS RoleId,rls.RoleName AS RoleName," +
                                           "tmpl.Permission  AS PermissionValue, " +
                                  "tmpl.EventType as NotificationEvent,0 as SubCount," +
                                   "0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                                    " FROM AMS_Roles as rls  " +
                                  "INNER JOIN AMS_Company cmp " +
                                  " on cmp.CompanyID = rls.CompanyID  " +
                                  " and {2} " +
                                  " AND rls.RoleID NOT IN  " +
                                  "\t(SELECT  RoleID FROM ams_templaterole " +
                                  " where ItemID ='{1}' AND RoleID IS NOT NULL ) " +
                                  " LEFT OUTER JOIN ams_templaterole tmpl" +
                                  " on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                                  " " +
                                  "UNION ALL  " +
                                 "  SELECT  " +
                                     " TMPL.PersonID_ ItemId,  pr.PersonID AS CompanyId,'gstPerson' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName AS RoleName," +
                                     "tmpl.Permission      AS PermissionValue,  " +
                                  "tmpl.EventType as NotificationEvent,0 SubCount, " +
                                  " 1 as IsPersonPermission,  tmpl.MajorMinorType     MajorMiniorType,TMPL.PersonID_     FROM AMS_TemplateRole tmpl " +
                                  " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and tmpl.TemplateID  = '{0}'   AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}' " +
                                  " Union all " +
                                  " select allrls.PersonID_  ItemId,allrls.PersonID_  AS CompanyId,'gstPerson' AS CompanyName,allrls.PersonID_ AS RoleId,allrls.UserName  AS RoleName,  'W' as PermissionValue,0 as NotificationEvent,0 SubCount,  1 as IsPersonPermission,  2 as MajorMiniorType,allrls.PersonID_ " +
                                  " from ( " +
                                  " select  tr.PersonID_  ,pr.UserName  from AMS_TemplateRole tr inner join AMS_Person pr on pr.PersonID = tr.PersonID_ and tr.TemplateID ='{0}'  group by PersonID_,pr.UserName) allrls where allrls.PersonID_ not in ( " +
                                  "  SELECT   TMPL.PersonID_   FROM AMS_TemplateRole tmpl  " +
                                  "  inner join AMS_Person pr on pr.PersonID = tmpl.PersonID_    " +
                                  " and tmpl.TemplateID  = '{0}'   AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{3}' and tmpl.PersonID_ not in " +
                                  " (select PersonID from AMS_TemplateRole where TemplateID  = '{0}' and ItemID = '{1}'   and roleid is null ) " +
                                  "  UNION ALL  " +
                                  "  SELECT   TMPL.PersonID_    FROM AMS_TemplateRole tmpl " +
                                 " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and   tmpl.TemplateID  = '{0}'  AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}') order by RoleName,CompanyName";
        /// <summary>
        /// Step version of the template-permission query with the same placeholders;
        /// GetObjectStepNotifications passes the parent's template item ID as {3}. The subroles
        /// table counts, per major template item and role, the pairs of a minor-item row and a
        /// major-item row with that role. Example: a role with one row on the major and one on each
        /// of two minors gets SubCount 2. A person whose EventType differs between {1} and {3} is
        /// reported from the {1} row, otherwise from the {3} row. Remaining template persons get
        /// 'W'.
        /// </summary>
        private string sqlTemplateStepObjectPermission = "SELECT  " +
                                                    "tmpl.ItemID as ItemId,  " +
                                                "cmp.CompanyID AS CompanyId,'gstRole' AS CompanyName," +
                                                "rls.RoleID AS RoleId,rls.RoleName AS RoleName," +
                                                "tmpl.Permission  AS PermissionValue, " +
                                       "tmpl.EventType as NotificationEvent,subroles.SubCount as SubCount, " +
                                       " 0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType,NULL AS PersonId " +
                                         "FROM AMS_Roles as rls   " +
                                       "INNER JOIN AMS_COMPANY cmp " +
                                       " on cmp.CompanyID = rls.CompanyID and {2}  " +
                                          "INNER JOIN AMS_TEMPLATEROLE tmpl " +
                                       "on tmpl.RoleID = rls.RoleID and " +
                                           " tmpl.ItemID ='{1}' and tmpl.TemplateID ='{0}' " +
                                         " LEFT JOIN " +
                                       " \t(SELECT  mjr.WFMajorItemID, mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount FROM AMS_WFMinorItemTpl mnr  " +
                                       "\tINNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID  " +
                                       "\tINNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID  " +
                                       "\tINNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID  " +
                                       "WHERE tr1.RoleID = tr2.RoleID  " +
                                       "GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                                       " ) as subroles on subroles.RoleID = rls.RoleID " +
                                       " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                                     " UNION ALL " +
                                     " SELECT  " +
                                                 "tmpl.ItemID as ItemId,  " +
                                             "cmp.CompanyID AS CompanyId,'gstRole' AS CompanyName," +
                                             "rls.RoleID AS RoleId,rls.RoleName AS RoleName," +
                                             "tmpl.Permission  AS PermissionValue, " +
                                    "tmpl.EventType as NotificationEvent,0 as SubCount," +
                                     "0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                                      " FROM AMS_Roles as rls  " +
                                    "INNER JOIN AMS_Company cmp " +
                                    " on cmp.CompanyID = rls.CompanyID  " +
                                    " and {2} " +
                                    " AND rls.RoleID NOT IN  " +
                                    "\t(SELECT  RoleID FROM ams_templaterole " +
                                    " where ItemID ='{1}' AND RoleID IS NOT NULL ) " +
                                    " LEFT OUTER JOIN ams_templaterole tmpl" +
                                    " on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                                    " " +
                                    "UNION ALL" +
                                   "  SELECT  " +
                                    " TMPL.PersonID_ ItemId,  pr.PersonID AS CompanyId,'gstPerson' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName   AS RoleName,  " +
                                    "tmpl.Permission  AS PermissionValue, " +
                                    "tmpl.EventType as NotificationEvent,0 SubCount, " +
                                    " 1 as IsPersonPermission,  tmpl.MajorMinorType MajorMiniorType,  " +
                                    "TMPL.PersonID_  " +
                                    "FROM AMS_TemplateRole tmpl " +
                                    " inner join AMS_Person pr on pr.PersonID = tmpl.PersonID_   " +
                                    "and tmpl.TemplateID  = '{0}' " +
                                    "AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{3}'  " +
                                    " and tmpl.PersonID_ not in ( " +
                                    "select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 " +
                                    " inner join  AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ = tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType  " +
                                    " where tmpl1.TemplateID= '{0}'" +
                                    " and tmpl2.TemplateID ='{0}' " +
                                    " and tmpl1.ItemID = '{1}' " +
                                    "  and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                                    " and tmpl2.ItemID = '{3}' " +
                                    " and tmpl1.RoleID is null)" +
                                 "  UNION ALL  " +
                                     "  SELECT  " +
                                     " TMPL.PersonID_ ItemId,  pr.PersonID AS CompanyId,'gstPerson' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName AS RoleName,tmpl.Permission      AS PermissionValue,  tmpl.EventType as NotificationEvent,0 SubCount,  1 as IsPersonPermission,  tmpl.MajorMinorType     MajorMiniorType,TMPL.PersonID_     FROM AMS_TemplateRole tmpl " +
                                  " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and tmpl.TemplateID  = '{0}'   AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}'" +
                                  " and tmpl.PersonID_ " +
                                  " in " +
                                  " ( select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 inner" +
                                  " join  AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ " +
                                  "= tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType " +
                                  " where tmpl1.TemplateID= '{0}'" +
                                  " and tmpl2.TemplateID ='{0}' " +
                                  " and tmpl1.ItemID = '{1}' " +
                                  "  and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                                  " and tmpl2.ItemID = '{3}' " +
                                  " and tmpl1.RoleID is null) " +
                                  "  Union all " +
                                  " select allrls.PersonID_  ItemId,allrls.PersonID_  AS CompanyId,'gstPerson' AS CompanyName,allrls.PersonID_ AS RoleId,allrls.UserName  AS RoleName,  'W' as PermissionValue,0 as NotificationEvent,0 SubCount,  1 as IsPersonPermission,  2 as MajorMiniorType,allrls.PersonID_ " +
                                  " from ( " +
                                  " select  tr.PersonID_  ,pr.UserName  from AMS_TemplateRole tr inner join AMS_Person pr on pr.PersonID = tr.PersonID_ and tr.TemplateID ='{0}'  group by PersonID_,pr.UserName) allrls where allrls.PersonID_ not in ( " +
                                  "  SELECT   TMPL.PersonID_   FROM AMS_TemplateRole tmpl  " +
                                  "  inner join AMS_Person pr on pr.PersonID = tmpl.PersonID_    " +
                                  " and tmpl.TemplateID  = '{0}'   AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{3}' and tmpl.PersonID_ not in " +
                                  " (select PersonID from AMS_TemplateRole where TemplateID  = '{0}' and ItemID = '{1}'   and roleid is null ) " +
                                  "  UNION ALL  " +
                                  "  SELECT " +
                                  "  TMPL.PersonID_    FROM AMS_TemplateRole tmpl " +
                                  " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and   tmpl.TemplateID  = '{0}'  AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}') order by RoleName,CompanyName";
        /// <summary>
        /// Stores both arguments without checking them; a null provider or user only surfaces when
        /// a later method dereferences it.
        /// </summary>
        public PersistNotifications(DBProvider provider, WFMUser currentUser)
        {
            dbProvider = provider;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Doubles every apostrophe so a value can sit inside a quoted SQL literal built by
        /// string.Format; for example a'b becomes a''b. A null value stays null, and string.Format
        /// renders a null argument as empty text, so '{0}' turns into '' in the query.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Applies each root notification in turn, using the current user's company; an empty
        /// sequence makes no calls. Nothing here catches exceptions, so the method returns true
        /// whenever the loop completes, and any failure reaches the caller as an exception rather
        /// than as false.
        /// </summary>
        public bool UpdateWorkflowRootNotifications(IEnumerable<TemplateRootNotification> notifications, string applicationId)
        {
            foreach (var notification in notifications)
            {
                // RoleId is forwarded as the subscriber ID. Rows from the override path of
                // GetWorkflowRootNotifications hold Subscriber.SubscriberID there; rows from the
                // template query hold a role or person ID.
                UpdateRootNotification(applicationId, notification.RoleId, CurrentUser.CompanyId, notification.EventType);
            }
            return true;
        }
        /// <summary>
        /// To Update Notification
        /// </summary>
        /// <param name="applicationId">Application Id</param>
        /// <param name="roleId">The id of the role.</param>
        /// <param name="notification">Notification type</param>
        /// <param name="companyID">Company.</param>
        private void UpdateRootNotification(string applicationId, string roleId, string companyID, int notification)
        {
            // A new ApplicationEmail only carries the application, subscriber and event values
            // into the update; it is not loaded from the store first. The business-layer update
            // also receives the acting person's ID.
            ApplicationEmail applicationEmail = AMSBusinessLayer.ApplicationEmail.get_New(dbProvider);
            applicationEmail.ApplicationID_ = applicationId;
            applicationEmail.SubscriberID_ = roleId;
            applicationEmail.EventType = notification;

            if (applicationEmail != null)
            {
                applicationEmail.EventType = notification;
                // set notification flags on the session record
                applicationEmail.SetNotificationFlags();
                // if the application already has an email address record, update the notification type
                AMSBusinessLayer.ApplicationEmail.UpdateApplicationNotification(dbProvider, applicationEmail, CurrentUser.PersonID);
            }
        }

        /// <summary>
        /// Update the Workflow Child Notifications
        /// </summary>
        /// <param name="notifications">Notifciations</param>
        /// <param name="applicationId">Application Id</param>
        /// <param name="itemId">Item Id</param>
        /// <param name="sourceType">The type of the phase</param>
        /// <returns>Indication success or failure</returns>
        public bool UpdateWorkflowChildNotifications(IDictionary<string, TemplateObjectPermission> notifications, string applicationId, string itemId, string sourceType)
        {
            // Only the dictionary values are read and the keys are ignored. Every entry is applied
            // to the same itemId with the current user's company, and the method returns true once
            // the loop ends, including for an empty dictionary.
            foreach (var notification in notifications)
            {
                var modeltemplatename = notification.Value;
                // RoleId is passed as the subscriber ID and NotificationEvent as the event type;
                // sourceType travels along unchanged.
                UpdateChildNotification(applicationId, itemId, modeltemplatename.RoleId, CurrentUser.CompanyId, modeltemplatename.NotificationEvent, sourceType);
            }

            return true;
        }

        /// <summary>
        /// Insert Notifications for Users.
        /// </summary>
        /// <param name="objectNotifications">Object Notification object model</param>
        /// <returns>Inicates success or failure</returns>
        public bool InsertNotificationforUser(WorkflowObjectNotification objectNotifications)
        {
            // CheckForAnySelectedUser resolves the subscriber from SubscriberType and the matching
            // person, email or role ID. It returns null when Id is null, when the subscriber
            // lookup finds nothing, or when the subscriber already has a record on the item (or on
            // the application when Id is empty).
            Subscriber subscriber = null;
            subscriber = this.CheckForAnySelectedUser(objectNotifications.ApplicationId, objectNotifications.Id, objectNotifications.SubscriberType, objectNotifications.PersonID, objectNotifications.EmailID, objectNotifications.RoleId);
            // A null subscriber ends the call with false, so no record below is written for an
            // existing or unresolvable subscriber.
            if (subscriber == null)
            {
                return false;
            }
            if (subscriber != null)
            {
                // Runs whatever text sqlWorkflowNotificaiton currently holds, formatted with the
                // request's application and company. After a non-override
                // GetWorkflowRootNotifications on this instance, that is the template-based query,
                // whose {0} is then filled with this application ID.
                string sql = string.Format(this.sqlWorkflowNotificaiton, EscapeSql(objectNotifications.ApplicationId), EscapeSql(objectNotifications.companyId));
                // GridQueryHelper maps each row onto TemplateRootNotification; only RoleId is read
                // from the results here.
                var MyResults = GridQueryHelper.GetGridResults<TemplateRootNotification>(dbProvider, sql, string.Empty);
                bool isExists = false;
                // isExists becomes true when any returned RoleId equals the subscriber's ID under
                // ordinal, case-sensitive string equality. The loop keeps running after the first
                // match, which does not change the outcome.
                foreach (var list in MyResults.AsEnumerable())
                {
                    if (list.RoleId == subscriber.SubscriberID)
                    {
                        isExists = true;
                    }
                }

                // A subscriber already listed for the application is rejected with false before
                // any record is created.
                if (isExists)
                {
                    return false;
                }
            }

            // NodeType R writes one application-level record. Id is used as the application ID,
            // and the event type is always 0 whatever Notification carries.
            if (objectNotifications.NodeType == "R")
            {
                ApplicationEmail applicationEmail = ApplicationEmail.get_New(dbProvider);
                applicationEmail.ApplicationID_ = objectNotifications.Id;
                applicationEmail.SubscriberID_ = subscriber.SubscriberID;
                applicationEmail.EventType = 0;
                applicationEmail.Insert();
                return true;
            }

            // NodeType P writes one item-level record on Id with the requested Notification; no
            // parent or child record is touched.
            if (objectNotifications.NodeType == "P")
            {
                ApplicationItemEmail applicationItemEmail = ApplicationItemEmail.get_New(dbProvider);
                applicationItemEmail.ApplicationItemID_ = objectNotifications.Id;
                applicationItemEmail.EventType = objectNotifications.Notification;
                applicationItemEmail.SubscriberID_ = subscriber.SubscriberID;
                applicationItemEmail.Insert();
                return true;
            }

            if (subscriber == null)
            {
                // just add the subscriber record to the collection. It will be
                // stored when the application email record is created.
                subscriber = Subscriber.get_New(dbProvider);
                subscriber.SubscriberID = objectNotifications.RoleId;
                subscriber.Insert();
            }
            {
                // Every other NodeType first makes sure the parent holds a record for the
                // subscriber, then creates or updates the item's own record. The existence check
                // uses ParentId from the request, while the insert uses the ParentID read from
                // AMS_ApplicationItem. Example: step S under P, subscriber X with no records and
                // Notification 4 gives (P, X, 0) and then (S, X, 4).
                ApplicationItemEmail applicationItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, objectNotifications.ParentId, subscriber.SubscriberID);
                if (applicationItemEmail == null)
                {
                    applicationItemEmail = ApplicationItemEmail.get_New(dbProvider);
                    string sql = "select ParentID from AMS_ApplicationItem where ApplicationItemID='{1}' and ApplicationID='{0}'";
                    sql = string.Format(sql, EscapeSql(objectNotifications.ApplicationId), EscapeSql(objectNotifications.Id));
                    // Convert.ToString turns a null or DBNull scalar into an empty string. A
                    // missing parent row therefore leaves ApplicationItemID_ empty instead of
                    // throwing here.
                    var objectid = System.Convert.ToString(dbProvider.ExecuteScalar(System.Data.CommandType.Text, sql));
                    applicationItemEmail.ApplicationItemID_ = objectid;
                    applicationItemEmail.EventType = 0;
                    applicationItemEmail.SubscriberID_ = subscriber.SubscriberID;
                    applicationItemEmail.Insert();

                }

                // Looked up again by the item's own Id. An existing record only has its event type
                // changed through Update; otherwise a new record is inserted, so either way the
                // item ends up with the requested event.
                applicationItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, objectNotifications.Id, subscriber.SubscriberID);
                if (applicationItemEmail == null)
                {
                    applicationItemEmail = ApplicationItemEmail.get_New(dbProvider);
                    applicationItemEmail.ApplicationItemID_ = objectNotifications.Id;
                    applicationItemEmail.EventType = objectNotifications.Notification;
                    applicationItemEmail.SubscriberID_ = subscriber.SubscriberID;
                    applicationItemEmail.Insert();
                }

                else
                {
                    applicationItemEmail.EventType = objectNotifications.Notification;
                    applicationItemEmail.Update();

                }
                return true;
            }
        }
        /// <summary>
        /// Linear, case-insensitive scan of the list for the subscriber's ID. Every element must be
        /// an ApplicationEmail or the foreach cast throws InvalidCastException. It runs once per
        /// candidate, so building a list of n entries costs on the order of n squared comparisons.
        /// </summary>
        private bool SubscriberAlreadyAddedToGeneralSessionList(ArrayList appEmailList, Subscriber subscriber, bool showMessage)
        {
            string subscriberID = subscriber.SubscriberID;
            string subscriberName = subscriber.SubscriberNameText;
            foreach (ApplicationEmail appEmail in appEmailList)
            {
                if (string.Compare(appEmail.SubscriberID_, subscriberID, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// To Get the root notification
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="companyId">Company ID</param>
        /// <param name="isOverride">The is Override</param>
        public IEnumerable<TemplateRootNotification> GetWorkflowRootNotifications(string applicationId, string companyId, bool isOverride)
        {
            string sql = string.Empty;
            IEnumerable<TemplateRootNotification> model = null;
            // With override, the list is built from business objects in a fixed order: company
            // roles, then non-role application records, then item-level subscribers not yet
            // present. The order matters because LoadApplicationItemUsers skips subscribers
            // already in the list. LoadGeneralApplicationNotificationRoles calls Insert for roles
            // that lack records, so this read also writes.
            if (isOverride)
            {
                sql = string.Format(sqlWorkflowNotificaiton, EscapeSql(applicationId), EscapeSql(companyId));
                System.Collections.ArrayList generalapplicationEmails = new System.Collections.ArrayList();
                this.LoadGeneralApplicationNotificationRoles(applicationId, companyId, generalapplicationEmails);
                this.LoadGeneralApplicationNotificationUserExternalEmails(applicationId, companyId, generalapplicationEmails);
                this.LoadApplicationItemUsers(applicationId, companyId, generalapplicationEmails);
                model = this.GetRootNotificationsModel(generalapplicationEmails);
            }
            else
            {
                // Without override, the field is replaced for the rest of the instance's life with
                // a template-based query: {0} is the template ID and {1} the company. It returns
                // company roles absent from AMS_TemplateEmails with event 0, roles present there
                // with their event, and persons on the template, with no company filter on
                // persons. Later calls on this instance, including the duplicate check in
                // InsertNotificationforUser, run this text.
                sqlWorkflowNotificaiton = "SELECT " +
                                         "  rls.RoleID AS RoleId, 'gstRole' AS CompanyName," +
                                         "rls.RoleName AS RoleName," +
                                         "0 as EventType " +
                                     "  FROM AMS_Roles as rls  " +
                                     "INNER JOIN AMS_Company cmp " +
                                     " on cmp.CompanyID = rls.CompanyID " +
                                     " " +
                                     " AND  rls.CompanyID='{1}'  " +
                                     "WHERE rls.RoleID not in ( " +
                                         "SELECT RoleID_ FROM [AMS_TemplateEmails] WITH (NOLOCK) " +
                                         "WHERE [TemplateID_]='{0}' AND RoleID_ IS NOT NULL)  " +

                                       "UNION " +
                                       "  " +
                                   "SELECT RoleID_,'gstRole' AS CompanyName," +
                                           "rls.RoleName AS RoleName " +
                                   ",te.EventType " +
                                   "FROM [AMS_TemplateEmails] te WITH (NOLOCK) " +
                                   "  INNER JOIN " +
                                         "AMS_Roles rls on rls.RoleID = te.RoleID_  " +
                                         "INNER JOIN AMS_Company cmp " +
                                         " on cmp.CompanyID = rls.CompanyID  " +
                                         " and " +
                                     "rls.CompanyID='{1}'  " +
                                    "WHERE [TemplateID_]='{0}' " +
                                   " " +
                                    "Union all " +
                                    " SELECT PersonID_,'gstPerson',pr.UserName,EventType " +
                                    "from AMS_TemplateEmails ate INNER JOIN AMS_PERSON pr " +
                                    "on pr.PersonID = ate.PersonID_ WHERE TemplateID_ = '{0}' " +
                                    "and PersonID_ is not null";

                // The template ID comes from the application record; the application ID itself is
                // not placed into this query.
                Application application = new Application(dbProvider, applicationId);

                sql = string.Format(sqlWorkflowNotificaiton, EscapeSql(application.TemplateID), EscapeSql(companyId));

                // In these rows RoleId holds rls.RoleID for roles and PersonID_ for persons, not a
                // subscriber ID.
                model = GridQueryHelper.GetGridResults<TemplateRootNotification>(dbProvider, sql, string.Empty);
            }

            // Sorts by the subscriber-type label: gstRole, gstPerson or gstExternal in SQL rows,
            // and SubscriberType.ToString() in override rows. OrderBy is stable, so entries with
            // equal labels keep their load order.
            return model.OrderBy(m => m.CompanyName);
        }
        /// <summary>
        /// Returns at most two entries: first the servicer company of the application's license
        /// company, then the license company itself. The list stays empty when no contract is
        /// found.
        /// </summary>
        public IEnumerable<SelectListItem> PopulateApplicationCompanies(string appId)
        {
            List<SelectListItem> model = new List<SelectListItem>();

            Application application = new Application(dbProvider, appId);
            if (application != null)
            {
                // The contract is looked up by the application's ProjectID, and its CompanyID
                // names the license company.
                AdminStudio.Data.RelationalObjects.Contract contract = AdminStudio.Data.RelationalObjects.Contract.get_Instance(dbProvider, application.ProjectID);
                if (contract != null)
                {
                    var licenseCompany = new Company(dbProvider, contract.CompanyID);
                    var ServicerCompany = new Company(dbProvider, licenseCompany.ServicerCompanyID);
                    if (licenseCompany != null && ServicerCompany != null)
                    {
                        model.Add(new SelectListItem { Text = ServicerCompany.CompanyName, Value = ServicerCompany.CompanyID });
                        model.Add(new SelectListItem { Text = licenseCompany.CompanyName, Value = licenseCompany.CompanyID });
                    }
                }
            }

            return model;
        }
        /// <summary>
        /// Builds the phase list either from business objects (override) or from the
        /// template-permission query. It then overlays SubCount values counted from child-item
        /// subscriptions and sorts by CompanyName.
        /// </summary>
        public IEnumerable<TemplateObjectPermission> GetObjectPhaseNotifications(string objectId, string applicationId, string parentid, string companyId, bool isOverride)
        {
            IEnumerable<TemplateObjectPermission> model = null;

            if (isOverride)
            {
                // Load order matters. The item's own role records (Insert is called for missing
                // ones) and its non-role records enter first. The two placeholder loaders that
                // follow skip subscribers already present, so they only add event-0 entries for
                // subscribers not yet covered.
                System.Collections.ArrayList notifications = new System.Collections.ArrayList();
                // Overwrites the public field with formatted text, so later reads of
                // sqlPhaseNotification on this instance see no placeholders.
                sqlPhaseNotification = string.Format(sqlPhaseNotification, EscapeSql(applicationId), EscapeSql(objectId), EscapeSql(companyId), EscapeSql(parentid));
                this.LoadWFMajorApplicationNotificationsForRoles(applicationId, objectId, companyId, notifications);
                this.LoadWFMajorApplicationNotificationsForUserExternalEmails(applicationId, objectId, companyId, notifications);
                this.LoadOtherApplicationItemUsers(applicationId, objectId, companyId, notifications);
                this.LoadUsersSelectedInGeneralApplicationItems(applicationId, objectId, companyId, notifications);
                // P selects the lock rule based on subscriptions on minor items;
                // GetobjectNotificationsModel applies it to each entry.
                model = this.GetobjectNotificationsModel(notifications, "P", objectId, applicationId);
            }
            else
            {
                // Reads the template item ID, the parent application item ID and the template ID
                // for this application item.
                string sqlPhaseID = "select ait.ItemID,ait.ParentID,app.TemplateID from AMS_ApplicationItem ait " +
                                              "Inner join ams_application app on app.ApplicationID= ait.ApplicationID " +
                                                 "and app.ApplicationID='{0}' and ait.ApplicationItemID='{1}'";
                sqlPhaseID = string.Format(sqlPhaseID, EscapeSql(applicationId), EscapeSql(objectId));

                WorkflowTemplateDetails template = AdminStudio.Data.RelationalObjects.RelationFactory.GetObjectResults<WorkflowTemplateDetails>(dbProvider, typeof(WorkflowTemplateDetails), sqlPhaseID);

                // The company filter is built as a complete predicate and dropped unquoted into
                // {2}; only the company ID inside it is escaped.
                string whereClause = string.Format("rls.CompanyID = '{0}'", EscapeSql(companyId));
                // For a phase the template ID is passed again as {3}, so the outer join and the
                // person filters compare tmpl.ItemID with the template ID.
                sqlPhaseNotification = string.Format(sqlTemplatePhaseObjectPermission, EscapeSql(template.TemplateId), EscapeSql(template.ItemId), whereClause, EscapeSql(template.TemplateId));


                // GridQueryHelper maps rows onto TemplateObjectPermission; RoleId is rls.RoleID
                // for role rows and PersonID_ for person rows.
                model = GridQueryHelper.GetGridResults<TemplateObjectPermission>(dbProvider, sqlPhaseNotification, string.Empty);
            }

            // Each row from GetSubCountForMajorItem carries a count in Text and a subscriber ID in
            // Value. Example: Text 3 with Value S1 sets SubCount 3 on the first entry whose RoleId
            // equals S1. A non-numeric Text gives 0, and entries with no matching row keep the
            // SubCount they already had.
            var subCount = GetSubCountForMajorItem(applicationId, objectId, companyId);
            foreach (var item in subCount)
            {
                // Only the first match is updated. Equals is called on RoleId, so every entry
                // checked before a match needs a non-null RoleId.
                var temp = model.Where(m => m.RoleId.Equals(item.Value)).FirstOrDefault();
                if (temp != null)
                {
                    int c = 0;
                    temp.SubCount = int.TryParse(item.Text, out c) ? c : 0;
                }
            }

            return model.OrderBy(m => m.CompanyName);
        }
        /// <summary>
        /// Step counterpart of GetObjectPhaseNotifications without the SubCount overlay. The
        /// override path reads the parent from the database, and the template path reaches the
        /// parent's template item through a self join.
        /// </summary>
        public IEnumerable<TemplateObjectPermission> GetObjectStepNotifications(string objectId, string applicationId, string parentid, string companyId, bool isOverride)
        {
            IEnumerable<TemplateObjectPermission> model = null;
            if (isOverride)
            {

                // Reads the step's ParentID within the application; a null or DBNull scalar
                // becomes an empty string through Convert.ToString.
                string parent = "select ParentID from AMS_ApplicationItem where ApplicationItemID='{1}' and ApplicationID='{0}'";
                parent = string.Format(parent, EscapeSql(applicationId), EscapeSql(objectId));
                var parentid1 = System.Convert.ToString(dbProvider.ExecuteScalar(System.Data.CommandType.Text, parent));

                System.Collections.ArrayList notifications = new System.Collections.ArrayList();
                // When the step has no record of its own, its role and non-role entries take the
                // parent's event type. The two placeholder loaders then add event-0 entries for
                // other subscribers, and S selects the parent-based lock rule.
                this.LoadWFMinorApplicationNotificationsForRoles(applicationId, objectId, parentid1, companyId, notifications);
                this.LoadWFMinorApplicationNotificationsForUserExternalEmails(applicationId, objectId, parentid1, companyId, notifications);
                this.LoadOtherApplicationItemUsers(applicationId, objectId, companyId, notifications);
                this.LoadUsersSelectedInGeneralApplicationItems(applicationId, objectId, companyId, notifications);
                model = this.GetobjectNotificationsModel(notifications, "S", objectId, applicationId);
            }
            else
            {
                // The self join on ParentID replaces the parent application item ID with the
                // parent's template ItemID, which becomes {3} below. A step without a parent row
                // yields no row at all.
                string sqlStepID = "select ait.ItemID,a2.ItemID as ParentID,app.TemplateID from AMS_ApplicationItem ait " +
                                              "Inner join ams_application app on app.ApplicationID= ait.ApplicationID " +
                                                 "and app.ApplicationID='{0}' and ait.ApplicationItemID='{1}' " +
                                                 "Inner join AMS_ApplicationItem a2 On a2.ApplicationItemID=ait.ParentID";
                sqlStepID = string.Format(sqlStepID, EscapeSql(applicationId), EscapeSql(objectId));

                WorkflowTemplateDetails template = AdminStudio.Data.RelationalObjects.RelationFactory.GetObjectResults<WorkflowTemplateDetails>(dbProvider, typeof(WorkflowTemplateDetails), sqlStepID);

                string whereClause = string.Format("rls.CompanyID = '{0}'", EscapeSql(companyId));
                // Overwrites the public sqlStepNotification field, so its original template text
                // is gone from this instance after the first non-override call.
                sqlStepNotification = string.Format(sqlTemplateStepObjectPermission, EscapeSql(template.TemplateId), EscapeSql(template.ItemId), whereClause, EscapeSql(template.ParentId));

                model = GridQueryHelper.GetGridResults<TemplateObjectPermission>(dbProvider, sqlStepNotification, string.Empty);
            }

            return model.OrderBy(m => m.CompanyName);
        }
        /// <summary>
        /// To Remove Notification
        /// </summary>
        /// <param name="applicationId">Application Id</param>
        /// <param name="subscriberId">Subscriber Id</param>
        /// <param name="itemId">Item Id</param>
        /// <param name="sourceType">Type of the source</param>
        public bool RemoveSubscriberItemNotification(string applicationId, string subscriberId, string itemId, string sourceType)
        {
            bool result = true;

            // R works on the application-level record. A missing record returns false. Otherwise
            // the record is deleted, and then the global exclusions keyed by its
            // ApplicationEmailID are removed, reading that ID from the object after Delete.
            if (sourceType == "R")
            {
                ApplicationEmail applicationEmail = AMSBusinessLayer.ApplicationEmail.get_Instance_For_Subscriber(dbProvider, applicationId, subscriberId);
                if (applicationEmail == null)
                {
                    return false;
                }
                applicationEmail.Delete();

                AdminStudio.Data.BusinessLayer.MyNotifications objMyNotifications = new AdminStudio.Data.BusinessLayer.MyNotifications(dbProvider, CurrentUser.PersonID);
                objMyNotifications.RemoveAppGlobalExclusions(applicationEmail.ApplicationEmailID);
            }
            else
            {
                result = false;
                // Any other source type hands the item-level removal to the business layer, with
                // the current user as acting person, and returns its result.
                result = AMSBusinessLayer.ApplicationItemEmail.RemoveSubscriberItemNotification(dbProvider, applicationId,
                    itemId, subscriberId, CurrentUser.PersonID);
            }

            return result;
        }
        /// <summary>
        /// Maps each item record one-to-one into a TemplateObjectPermission and sets isLocked from
        /// stored subscriptions. Every list element must be an ApplicationItemEmail, including the
        /// unsaved placeholders from the Load helpers.
        /// </summary>
        private IEnumerable<TemplateObjectPermission> GetobjectNotificationsModel(ArrayList applicationItemEmails, string sourceType, string objectId, string applicationId)
        {
            IList<TemplateObjectPermission> templateModel = new List<TemplateObjectPermission>();
            foreach (AMSBusinessLayer.ApplicationItemEmail applicationItemEmail in applicationItemEmails)
            {
                var item = new TemplateObjectPermission()
                {
                    RoleId = applicationItemEmail.Subscriber.SubscriberID,
                    RoleName = applicationItemEmail.Subscriber.SubscriberNameText,
                    MajorMinorType = applicationItemEmail.MajorMinorType,
                    NotificationEvent = applicationItemEmail.EventType,
                    CompanyName = applicationItemEmail.Subscriber.SubscriberType.ToString()
                };
                bool isLocked = false;
                // For S, the entry is unlocked when the subscriber has a stored record on
                // objectId. Otherwise it is locked only when the record's item has a parent
                // holding a record for the subscriber. Example for step S under P: X stored on S
                // is unlocked; X with only a placeholder on S and a record on P is locked; X on
                // neither is unlocked.
                if (sourceType == "S")
                {
                    AMSBusinessLayer.ApplicationItemEmail parentType = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, objectId, applicationItemEmail.Subscriber.SubscriberID);
                    if (parentType != null)
                    {
                        isLocked = false;
                    }
                    else
                    {

                        AMS_ApplicationItem objectApplicationItem = AMS_ApplicationItem.get_Instance(dbProvider, applicationItemEmail.ApplicationItemID_);
                        if (objectApplicationItem != null)
                        {
                            ApplicationItemEmail pitem = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, objectApplicationItem.ParentID, applicationItemEmail.SubscriberID_);
                            if (pitem == null)
                            {
                                isLocked = false;
                            }
                            else
                            {
                                isLocked = true;
                            }
                        }
                    }
                }
                else if (AMSBusinessLayer.ApplicationItemEmail.SubscriberNotificationExistsOnMinorItems(dbProvider, applicationId, objectId, applicationItemEmail.Subscriber.SubscriberID))
                {
                    isLocked = false;
                }
                else
                {
                    isLocked = true;
                }

                item.isLocked = isLocked;
                templateModel.Add(item);
            }

            return templateModel;
        }
        /// <summary>
        /// Maps application records one-to-one into root view models in list order. CompanyName
        /// takes the SubscriberType name, so sorting groups entries by subscriber type. Every
        /// element must be an ApplicationEmail.
        /// </summary>
        private IEnumerable<TemplateRootNotification> GetRootNotificationsModel(ArrayList applicationEmails)
        {
            IList<TemplateRootNotification> templateModel = new List<TemplateRootNotification>();
            foreach (AMSBusinessLayer.ApplicationEmail applicationEmail in applicationEmails)
            {
                var item = new TemplateRootNotification()
                {
                    RoleId = applicationEmail.Subscriber.SubscriberID,
                    RoleName = applicationEmail.Subscriber.SubscriberNameText,
                    EventType = applicationEmail.EventType,
                    CompanyName = applicationEmail.Subscriber.SubscriberType.ToString()
                };
                templateModel.Add(item);
            }

            return templateModel;
        }
        /// <summary>
        /// For each company role, adds the major item's existing record for that role. If there is
        /// none, it makes sure a role subscriber exists and inserts a new event-0 item record.
        /// Example: with roles A and B where only A has a record, the list gets A's record plus a
        /// newly inserted event-0 record for B.
        /// </summary>
        private void LoadWFMajorApplicationNotificationsForRoles(string applicationID, string wfMajorAppItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            //for each role in this company that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of roles in company
            System.Collections.IList rolesCollection = AdminStudio.Data.RelationalObjects.Roles.get_InstanceByCompany(dbProvider, companyID);

            foreach (AdminStudio.Data.RelationalObjects.Roles roleItem in rolesCollection)
            {
                string roleId = roleItem.RoleID;
                // does an item email already reference this role?
                ApplicationItemEmail applItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Role(dbProvider, wfMajorAppItemID, roleId);
                if (applItemEmail != null)
                {
                    // add item email to collection
                    applicationItemEmails.Add(applItemEmail); continue;
                }
                else
                {

                    // The role's subscriber is reused when present. Otherwise one is created and
                    // inserted first, so the item record can point at a stored SubscriberID.
                    Subscriber subscriber = Subscriber.get_Instance_For_Role(dbProvider, roleId);

                    if (subscriber == null)
                    {
                        // just add the subscriber record to the collection. It will be
                        // stored when the application email record is created.
                        subscriber = Subscriber.get_New(dbProvider);
                        subscriber.RoleID_ = roleId;
                        subscriber.Insert();
                    }

                    // create a new application item email
                    applItemEmail = ApplicationItemEmail.get_New(dbProvider);
                    applItemEmail.ApplicationItemID_ = wfMajorAppItemID;
                    applItemEmail.SubscriberID_ = subscriber.SubscriberID;
                    applItemEmail.EventType = 0;

                    // Insert runs before the record joins the list, so each entry this loader adds
                    // was stored.
                    applItemEmail.Insert();
                    applicationItemEmails.Add(applItemEmail);
                }
            }

            return;
        }

        /// <summary>
        /// Adds every non-role record stored on the major item for the company, without checking
        /// the list for duplicates.
        /// </summary>
        private void LoadWFMajorApplicationNotificationsForUserExternalEmails(string applicationID, string wfMajorAppItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            //get list of item emails in company
            IEnumerable<ApplicationItemEmail> useremailsCollection = ApplicationItemEmail.get_All_ForCompany(dbProvider, wfMajorAppItemID, companyID).Cast<ApplicationItemEmail>();

            foreach (ApplicationItemEmail itemEmail in useremailsCollection)
            {
                if (itemEmail.Subscriber.SubscriberType != GlobalSubscriberType.Role)
                {
                    applicationItemEmails.Add(itemEmail);
                }
            }

            return;
        }
        /// <summary>
        /// For each non-role subscriber found on major items of the application in the company,
        /// adds an unsaved event-0 record on appItemID unless the list already holds that
        /// subscriber (compared case-insensitively). These records are never passed to Insert, so
        /// they exist only in the returned list.
        /// </summary>
        private void LoadOtherApplicationItemUsers(string applicationID, string appItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            //for each email in this application that is referenced by a major application item & that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of emails in application
            IEnumerable<ApplicationItemEmail> applicationEmailsCollection = ApplicationItemEmail.get_All_ForMajorApplicationCompany(dbProvider, applicationID, companyID).Cast<ApplicationItemEmail>();
            foreach (ApplicationItemEmail applicationEmail in applicationEmailsCollection)
            {
                // exclude role based subscribers
                if (applicationEmail.Subscriber.SubscriberType != GlobalSubscriberType.Role)
                {
                    if (this.SubscriberAlreadyAddedToItemSessionList(applicationItemEmails, applicationEmail.Subscriber, false) == false)
                    {
                        // create an email address record for this application item and add it to the collection
                        ApplicationItemEmail applItemEmail = ApplicationItemEmail.get_New(dbProvider);
                        applItemEmail.ApplicationItemID_ = appItemID;
                        applItemEmail.SubscriberID_ = applicationEmail.Subscriber.SubscriberID;
                        applItemEmail.EventType = 0;
                        applicationItemEmails.Add(applItemEmail);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns one SelectListItem per role subscriber of the company, with the row count in
        /// Text and the subscriber ID in Value.
        /// </summary>
        private IEnumerable<SelectListItem> GetSubCountForMajorItem(string applicationId, string itemId, string companyId)
        {
            // Counts, per subscriber, the subscriptions on items whose ParentID is the given item
            // and whose MajorMinorType is 2, limited to role subscribers of the company. The
            // columns are aliased Text and Value so the rows map onto SelectListItem.
            string sql = "select count(*) as Text,subc.SubscriberID as Value from AMS_ApplicationItem apit " +
                                      "inner join" +
                                      " AMS_ApplicationItemEmails apite on apite.ApplicationItemID_ = apit.ApplicationItemID " +
                                      " inner join AMS_Subscribers subc on subc.SubscriberID = apite.SubscriberID_ " +
                                      "inner join AMS_Roles rls on rls.RoleID = subc.RoleID_ " +
                                          "Inner join AMS_Company  acc on acc.CompanyID=rls.CompanyID  " +
                                          "where ApplicationID ='{0}' and ParentID ='{1}' and MajorMinorType =2 and rls.CompanyID='{2}'  group by subc.SubscriberID";
            sql = string.Format(sql, EscapeSql(applicationId), EscapeSql(itemId), EscapeSql(companyId));
            return GridQueryHelper.GetGridResults<SelectListItem>(dbProvider, sql, string.Empty);
        }
        /// <summary>
        /// Update the Child Notification
        /// </summary>
        /// <param name="applicationId">Application Id</param>
        /// <param name="itemId">Item Id</param>
        /// <param name="roleId">Role Id</param>
        /// <param name="companyID">Comapny Id</param>
        /// <param name="notification">Event Type</param>
        /// <param name="sourceType">Type of the source</param>
        private void UpdateChildNotification(string applicationId, string itemId, string roleId, string companyID, int notification, string sourceType)
        {
            // As in UpdateRootNotification, a new unsaved ApplicationItemEmail only carries the
            // item, subscriber and event values. UpdateApplicationItemNotification receives it
            // together with the application ID and the acting person.
            ApplicationItemEmail applicationItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_New(dbProvider);
            applicationItemEmail.ApplicationItemID_ = itemId;
            applicationItemEmail.SubscriberID_ = roleId;
            applicationItemEmail.EventType = notification;

            if (applicationItemEmail != null)
            {
                applicationItemEmail.EventType = notification;
                // set notification flags on the session record
                applicationItemEmail.SetNotificationFlags();
                // if the application already has an email address record, update the notification type
                AMSBusinessLayer.ApplicationItemEmail.UpdateApplicationItemNotification(dbProvider, applicationId, applicationItemEmail, CurrentUser.PersonID);
            }
            else
            {
                WorkflowObjectNotification wfObjectNotification = new WorkflowObjectNotification();
                wfObjectNotification.Notification = notification;
                wfObjectNotification.ApplicationId = applicationId;
                wfObjectNotification.Id = itemId;
                wfObjectNotification.NodeType = sourceType;
                wfObjectNotification.SubscriberType = "1";
                wfObjectNotification.RoleId = roleId;
                InsertNotificationforUser(wfObjectNotification);

            }
        }
        /// <summary>
        /// Returns 1 when the application has a record for the subscriber ID passed as roleId, and
        /// 0 otherwise.
        /// </summary>
        private int CheckRootAvailability(string applicationId, string roleId)
        {
            if (ApplicationEmail.get_Instance_For_Subscriber(dbProvider, applicationId, roleId) == null)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Works like LoadOtherApplicationItemUsers but takes candidates from the company's
        /// application-level records. Each non-role subscriber not already in the list gets an
        /// unsaved event-0 record on appItemID.
        /// </summary>
        private void LoadUsersSelectedInGeneralApplicationItems(string applicationID, string appItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            //for each email in this application that is referenced by a general application item & that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of emails in application
            IEnumerable<ApplicationEmail> applicationEmailsCollection = ApplicationEmail.get_All_ForCompany(dbProvider, applicationID, companyID).Cast<ApplicationEmail>();
            foreach (ApplicationEmail applicationEmail in applicationEmailsCollection)
            {
                // exclude role based subscribers
                if (applicationEmail.Subscriber.SubscriberType != GlobalSubscriberType.Role)
                {
                    if (this.SubscriberAlreadyAddedToItemSessionList(applicationItemEmails, applicationEmail.Subscriber, false) == false)
                    {
                        // create an email address record for this application item and add it to the collection
                        ApplicationItemEmail applItemEmail = ApplicationItemEmail.get_New(dbProvider);
                        applItemEmail.ApplicationItemID_ = appItemID;
                        applItemEmail.SubscriberID_ = applicationEmail.Subscriber.SubscriberID;
                        applItemEmail.EventType = 0;
                        applicationItemEmails.Add(applItemEmail);
                    }
                }
            }

            return;
        }
        /// <summary>
        /// Linear, case-insensitive scan for the subscriber's ID. Every element must be an
        /// ApplicationItemEmail, or the foreach cast throws InvalidCastException.
        /// </summary>
        private bool SubscriberAlreadyAddedToItemSessionList(ArrayList appItemEmailList, Subscriber subscriber, bool showMessage)
        {
            string subscriberID = subscriber.SubscriberID;
            string subscriberName = subscriber.SubscriberNameText;

            foreach (ApplicationItemEmail appItemEmail in appItemEmailList)
            {
                if (string.Compare(appItemEmail.SubscriberID_, subscriberID, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Application-level counterpart of LoadWFMajorApplicationNotificationsForRoles. Each
        /// company role contributes its existing record or a newly inserted event-0 record, and its
        /// subscriber is created and inserted first when none exists.
        /// </summary>
        private void LoadGeneralApplicationNotificationRoles(string applicationId, string companyId, System.Collections.ArrayList applicationEmails)
        {
            //for each role in this company that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of roles in company
            System.Collections.IList rolesCollection = AdminStudio.Data.RelationalObjects.Roles.get_InstanceByCompany(dbProvider, companyId);
            foreach (AdminStudio.Data.RelationalObjects.Roles roleItem in rolesCollection)
            {
                // does an app email already reference this role?
                ApplicationEmail appEmail = AMSBusinessLayer.ApplicationEmail.get_Instance_For_Role(dbProvider, applicationId, roleItem.RoleID);
                if (appEmail != null)
                {
                    // add app email to collection
                    applicationEmails.Add(appEmail);
                }
                else
                {

                    Subscriber subscriber = Subscriber.get_Instance_For_Role(dbProvider, roleItem.RoleID);

                    if (subscriber == null)
                    {
                        // just add the subscriber record to the collection. It will be
                        // stored when the application email record is created.
                        subscriber = Subscriber.get_New(dbProvider);
                        subscriber.RoleID_ = roleItem.RoleID;
                        subscriber.Insert();
                    }

                    //create a new application email
                    appEmail = ApplicationEmail.get_New(dbProvider);
                    appEmail.ApplicationID_ = applicationId;
                    appEmail.SubscriberID_ = subscriber.SubscriberID;

                    appEmail.EventType = 0;
                    // Insert runs before the record is added, so every role entry in the list is a
                    // stored record.
                    appEmail.Insert();
                    applicationEmails.Add(appEmail);
                }

            }

            return;
        }
        /// <summary>
        /// Keeps application records whose subscriber cannot be loaded or has a null or empty
        /// RoleID_. Unlike the other loaders it tests RoleID_ instead of SubscriberType, and it
        /// does not check the list for duplicates.
        /// </summary>
        private void LoadGeneralApplicationNotificationUserExternalEmails(string applicationId, string companyId, System.Collections.ArrayList applicationEmails)
        {
            //get list of application emails in company
            IEnumerable<ApplicationEmail> userEmailsCollection = ApplicationEmail.get_All_ForCompany(dbProvider, applicationId, companyId).Cast<ApplicationEmail>();
            foreach (ApplicationEmail externalEmail in userEmailsCollection)
            {
                Subscriber test = AMSBusinessLayer.Subscriber.get_Instance(dbProvider, externalEmail.SubscriberID_);
                if (test == null || (test.RoleID_ == null || test.RoleID_.Length == 0))
                {
                    applicationEmails.Add(externalEmail);
                }
            }

            return;
        }
        /// <summary>
        /// For each non-role subscriber on major items of the application in the company that is
        /// not already in the list, adds an unsaved event-0 application record. It runs last, so
        /// records loaded earlier take precedence.
        /// </summary>
        private void LoadApplicationItemUsers(string applicationID, string companyID, System.Collections.ArrayList applicationEmails)
        {
            //for each email in this application item that references this application & that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of emails in application
            IEnumerable<ApplicationItemEmail> applicationEmailsCollection = ApplicationItemEmail.get_All_ForMajorApplicationCompany(dbProvider, applicationID, companyID).Cast<ApplicationItemEmail>();
            foreach (ApplicationItemEmail applicationItemEmail in applicationEmailsCollection)
            {
                // exclude role based subscribers
                if (applicationItemEmail.Subscriber.SubscriberType != GlobalSubscriberType.Role)
                {
                    if (this.SubscriberAlreadyAddedToGeneralSessionList(applicationEmails, applicationItemEmail.Subscriber, false) == false)
                    {
                        // create an email address record for this application item and add it to the collection
                        ApplicationEmail applEmail = ApplicationEmail.get_New(dbProvider);
                        applEmail.ApplicationID_ = applicationID;
                        applEmail.SubscriberID_ = applicationItemEmail.Subscriber.SubscriberID;
                        applEmail.EventType = 0;
                        applicationEmails.Add(applEmail);
                    }
                }
            }

            return;
        }
        /// <summary>
        /// Resolves the subscriber named by type and the matching ID, and returns null when it
        /// should not be added. A null applicationItemID returns null at once. An empty type
        /// returns the new, unpopulated Subscriber.
        /// </summary>
        private AMSBusinessLayer.Subscriber CheckForAnySelectedUser(string applicationId, string applicationItemID, string type, string personId, string emailId, string roleId)
        {
            AMSBusinessLayer.Subscriber subscriber = null;

            if (applicationItemID != null)
            {
                subscriber = new AMSBusinessLayer.Subscriber(dbProvider);

                bool canbeAdded = false;

                if (type.Length > 0)
                {
                    // type must be numeric text, or Convert.ToInt32 throws FormatException. The
                    // number is cast to the enum without a range check.
                    GlobalSubscriberType subscriberType = (GlobalSubscriberType)System.Convert.ToInt32(type);
                    string subscriberID = string.Empty;

                    // CompanyAccount and UserAccount subscribers are looked up by personId,
                    // UserEmail by emailId, and every other type by roleId.
                    if (subscriberType == GlobalSubscriberType.CompanyAccount || subscriberType == GlobalSubscriberType.UserAccount)
                    {
                        subscriberID = personId;
                    }
                    else if (subscriberType == GlobalSubscriberType.UserEmail)
                    {
                        subscriberID = emailId;
                    }
                    else
                    {
                        subscriberID = roleId;
                    }
                    // When no existing record is found, get_Subscriber's result is returned as-is,
                    // so a null from this lookup also reaches the caller as null.
                    subscriber = AMSBusinessLayer.Subscriber.get_Subscriber(dbProvider, subscriberID, subscriberType);

                    // Application Item Validation
                    if (applicationItemID != null && applicationItemID.Length > 0)
                    {
                        AMSBusinessLayer.ApplicationItemEmail appItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, applicationItemID, subscriberID);
                        if (appItemEmail != null)
                        {
                            canbeAdded = true;
                        }
                    }
                    else
                    {
                        AMSBusinessLayer.ApplicationEmail appEmail = AMSBusinessLayer.ApplicationEmail.get_Instance_For_Subscriber(dbProvider, applicationId, subscriberID);
                        if (appEmail != null)
                        {
                            canbeAdded = true;
                        }
                    }
                }
                //DB Check
                if (canbeAdded)
                {
                    return null;
                }
            }
            return subscriber;
        }
        /// <summary>
        /// For each company role, reuses the minor item's own record. Otherwise it copies the
        /// parent major item's event type into an unsaved record on the minor item, and skips roles
        /// the parent lacks. Example: the parent has role R with event 5 and the step has none, so
        /// R appears with event 5; role T, absent from both, is left out.
        /// </summary>
        private void LoadWFMinorApplicationNotificationsForRoles(string applicationID, string wfAppMinorItemID, string wfAppMajorItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            
            //for each role in this company that is not referenced already in this collection
            //	create an email item record and add it to the collection

            //get list of roles in company
            System.Collections.IList rolesCollection = AdminStudio.Data.RelationalObjects.Roles.get_InstanceByCompany(dbProvider, companyID);
            foreach (AdminStudio.Data.RelationalObjects.Roles roleItem in rolesCollection)
            {
                string roleId = roleItem.RoleID;
                // does an item email already reference this role?
                ApplicationItemEmail applItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Role(dbProvider, wfAppMinorItemID, roleId);
                if (applItemEmail != null)
                {
                    // add item email to collection
                    applicationItemEmails.Add(applItemEmail);
                }
                else
                {
                    // Get the same role email as the parent and then use the same permission for the child as parent.
                    ApplicationItemEmail applItemEmailParent = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Role(dbProvider, wfAppMajorItemID, roleId);
                    if (applItemEmailParent == null)
                    {
                        continue;
                       
                    }
                    
                    // A missing role subscriber is still created and inserted, even though the
                    // minor-item record below is not.
                    Subscriber subscriber = Subscriber.get_Instance_For_Role(dbProvider, roleId);

                    if (subscriber == null)
                    {
                        // just add the subscriber record to the collection. It will be
                        // stored when the application email record is created.
                        subscriber = Subscriber.get_New(dbProvider);
                        subscriber.RoleID_ = roleId;
                        subscriber.Insert();

                    }

                    // create a new application item email
                    applItemEmail = ApplicationItemEmail.get_New(dbProvider);
                    applItemEmail.ApplicationItemID_ = wfAppMinorItemID;
                    applItemEmail.SubscriberID_ = subscriber.SubscriberID;
                    applItemEmail.EventType = applItemEmailParent.EventType;
                    // Not passed to Insert, so the copied entry exists only in the returned list.
                    applicationItemEmails.Add(applItemEmail);
                }
            }
        }
        /// <summary>
        /// Walks the parent's non-role records in the company. The minor item's own record for the
        /// same subscriber wins; otherwise an unsaved copy carrying the parent's event type is
        /// added.
        /// </summary>
        private void LoadWFMinorApplicationNotificationsForUserExternalEmails(string applicationID, string wfAppMinorItemID, string wfAppMajorItemID, string companyID, System.Collections.ArrayList applicationItemEmails)
        {
            //get list of parent item emails in company
            IEnumerable<ApplicationItemEmail> userEmailsCollection = ApplicationItemEmail.get_All_ForCompany(dbProvider, wfAppMajorItemID, companyID).Cast<ApplicationItemEmail>();
            foreach (ApplicationItemEmail itemEmail in userEmailsCollection)
            {
                if (itemEmail.Subscriber.SubscriberType != GlobalSubscriberType.Role)
                {
                    // does an item email already reference this user?
                    ApplicationItemEmail applItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, wfAppMinorItemID, itemEmail.SubscriberID_);
                    if (applItemEmail != null)
                    {
                        // add item email to collection
                        applicationItemEmails.Add(applItemEmail);
                    }
                    else
                    {
                        applItemEmail = ApplicationItemEmail.get_New(dbProvider);
                        applItemEmail.ApplicationItemID_ = wfAppMinorItemID;
                        applItemEmail.SubscriberID_ = itemEmail.SubscriberID_;
                        applItemEmail.EventType = itemEmail.EventType;
                        applicationItemEmails.Add(applItemEmail);
                    }
                }
            }
        }
        /// <summary>
        /// Inheritance of the Emails for User.
        /// </summary>
        /// <param name="notifications">WorkflowObjectNotification object model</param>
        /// <returns>Indicates success or failure</returns>
        public bool EmailNotificationInheritance(WorkflowObjectNotification notifications)
        {
            // convert actionType into Enum and insert on that basis

            WFM.Data.WFMEnums.WorkflowEmailNotification actionType = (WFM.Data.WFMEnums.WorkflowEmailNotification)Enum.Parse(typeof(WFM.Data.WFMEnums.WorkflowEmailNotification), notifications.actionType);
            // actionType was parsed above by enum name or number; an unknown name throws
            // ArgumentException before anything changes.
            string itemId = notifications.Id;
            string subscriberId = notifications.SubscriberId;

            // SubscriberType is matched by substring and rewritten on the caller's object: text
            // containing gstPerson becomes 1, gstExternal becomes 3, and anything else 0.
            // Enum.Parse then reads that as a numeric enum value. A null SubscriberType throws
            // NullReferenceException.
            if (notifications.SubscriberType.Contains("gstPerson"))
            {
                notifications.SubscriberType = "1";
            }
            else if (notifications.SubscriberType.Contains("gstExternal"))
            {
                notifications.SubscriberType = "3";
            }
            else
            {
                notifications.SubscriberType = "0";
            }
            GlobalSubscriberType subscriberType = (GlobalSubscriberType)Enum.Parse(typeof(GlobalSubscriberType), notifications.SubscriberType);

            // Remove deletes the item's own record for the subscriber. Inherit copies the parent's
            // record onto the item. Dont_Inherit deletes the subscriber's records from the item's
            // minor children. Other values do nothing, and the method returns true whenever no
            // exception is thrown.
            switch (actionType)
            {
                case WFM.Data.WFMEnums.WorkflowEmailNotification.Remove:
                    this.InheritNotificationsFromParent(itemId, subscriberId, subscriberType);
                    break;
                case WFM.Data.WFMEnums.WorkflowEmailNotification.Inherit:
                    this.CopyNotificationsFromParent(itemId, subscriberId, subscriberType);
                    break;
                case WFM.Data.WFMEnums.WorkflowEmailNotification.Dont_Inherit:
                    this.DeleteNotificationFromChildren(itemId, subscriberId, subscriberType);
                    break;
                default:
                    break;
            }

            return true;
        }
        /// <summary>
        /// INcluding the Subscriber for the notification from Parent
        /// </summary>
        /// <param name="applicationItemID">item Id</param>
        /// <param name="subscriberID">Subscriber Id</param>
        /// <param name="subscriberType">Type of the Subscriber</param>
        private void InheritNotificationsFromParent(string applicationItemID, string subscriberID, GlobalSubscriberType subscriberType)
        {
            // 1st remove the item for the subscriber ID
            ApplicationItemEmail parentApplicationItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, applicationItemID, subscriberID);
            if (parentApplicationItemEmail != null)
            {
                parentApplicationItemEmail.Delete();
            }
        }
        /// <summary>
        /// Copy notification from parent before deletion and exclusion of the user.
        /// </summary>
        /// <param name="applicationItemID">Item Id</param>
        /// <param name="subscriberID">Subscriber Id</param>
        /// <param name="subscriberType">Type of the Subscriber</param>
        private void CopyNotificationsFromParent(string applicationItemID, string subscriberID, GlobalSubscriberType subscriberType)
        {
            // Needs both the item and its parent's record for the subscriber; if either is
            // missing, nothing is written. The new record copies the parent's EventType, so a
            // parent event of 3 gives the item event 3.
            AdminStudio.Data.RelationalObjects.AMS_ApplicationItem applicationItem = AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_Instance(dbProvider, applicationItemID);
            if (applicationItem != null)
            {
                ApplicationItemEmail parentApplicationItemEmail = ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, applicationItem.ParentID, subscriberID);
                if (parentApplicationItemEmail != null)
                {
                    ApplicationItemEmail applicationItemEmail = ApplicationItemEmail.get_New(dbProvider);
                    applicationItemEmail.ApplicationItemID_ = applicationItemID;
                    applicationItemEmail.SubscriberID_ = subscriberID;
                    applicationItemEmail.EventType = parentApplicationItemEmail.EventType;

                    applicationItemEmail.Insert();
                }
            }
        }
        /// <summary>
        /// Delete Notification of the Subscriber From the Children of the parent item
        /// </summary>
        /// <param name="applicationItemID">Item Id</param>
        /// <param name="subscriberID">Subscriber Id</param>
        /// <param name="subscriberType">Type of the Subscriber</param>
        private void DeleteNotificationFromChildren(string applicationItemID, string subscriberID, GlobalSubscriberType subscriberType)
        {
            // An unknown item ID returns without change. Otherwise the subscriber's records are
            // deleted from every minor item under this major item in the same application, and the
            // major item's own record is left in place.
            AdminStudio.Data.RelationalObjects.AMS_ApplicationItem parentObjectApplicationItem = AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_Instance(dbProvider, applicationItemID);
            if (parentObjectApplicationItem == null)
            {
                return;
            }
            IEnumerable<AdminStudio.Data.RelationalObjects.AMS_ApplicationItem> applicationItemCollection = AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_All_Minor_For_MajorApplication_Sorted(dbProvider, parentObjectApplicationItem.ApplicationID, parentObjectApplicationItem.ApplicationItemID);

            foreach (AdminStudio.Data.RelationalObjects.AMS_ApplicationItem applicationItem in applicationItemCollection)
            {
                // 1st remove the item for the subscriber ID
                AMSBusinessLayer.ApplicationItemEmail applicationItemEmail = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(dbProvider, applicationItem.ApplicationItemID, subscriberID);
                if (applicationItemEmail != null)
                {
                    applicationItemEmail.Delete();
                }
            }
        }
    }
}
