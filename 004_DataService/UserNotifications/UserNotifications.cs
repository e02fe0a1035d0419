/*
 * Reads and changes the current user's rows in AMS_Messages, where MessageStatus 0 is counted as
 * new, 1 is set on read and 2 keeps a message out of the panel list. Every statement is SQL text
 * built with string.Format, with the user taken from CurrentUser.PersonID and passed-in ids run
 * through SqlText. Updates report success as at least one affected row.
 */
using AdminStudio.Data;
using AdminStudio.Trace;
using Autofac;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WFM.DataService;
using System.Linq;
using System.Collections;
using System.Linq.Expressions;
using static WFM.DataService.PersistenceHelper.GridQueryHelper;
using WFM.Data.ViewModels;
using AdminStudio.Data.RelationalObjects;

namespace WFM.DataService.UserNotifications
{
    public class UserNotifications : LogicServiceBase<IUserNotifications>, IUserNotifications
    {
        public IEnumerable<UserNotificationsList> GetPanelNotificationItems(bool isCountSet)
        {
            // {0} takes an optional TOP clause and {1} the person id; SentBy resolves to 'System'
            // for one fixed sender value, otherwise to the sender's first and last name looked up
            // in AMS_Person.
            string strSQL = "SELECT {0} MessageID, MessageType, MessagePriority, MessageStatus, Subject, Message, PersonId, CreatedOn, UpdatedBy, UpdatedOn, MessageFrom,CASE WHEN MessageFrom = '00000000-0000-0000-0000-000000000000' THEN 'System'" +
                "ELSE(SELECT(FName + ' ' + Lname) AS SentBy FROM AMS_Person WITH (NOLOCK) WHERE PersonID = MessageFrom) END AS SentBy FROM dbo.AMS_Messages  with (nolock) WHERE PersonId = '{1}' AND MessageStatus <> 2  ";
            string personId = CurrentUser.PersonID;
            string count = string.Empty;
            // With isCountSet the row limit comes from the SidePanelNotificationCount setting,
            // falling back to 10 when unset, so {0} becomes for example "Top 10"; otherwise {0}
            // stays empty and every visible message is returned.
            if (isCountSet)
            {
                count = GetConfigurationValue("SidePanelNotificationCount");
                if (string.IsNullOrEmpty(count))
                {
                    count = "10";
                }
                count = "Top " + count;
            }
            string sql = string.Format(strSQL, count, personId);
            return GetGridResults<UserNotificationsList>(sql);
        }

        public bool UpdateReadStatus(string messageId)
        {
            string sql = string.Format(@"UPDATE AMS_Messages SET MessageStatus = 1 WHERE MessageID ='{0}'", SqlText(messageId));
            if (dbProvider.ExecuteNonQuery(CommandType.Text, sql) > 0)
            {
                return true;
            }
            return false;
        }

        public int GetNewNotificationCount()
        {
            string sql = string.Format(@"SELECT COUNT(MessageID) FROM AMS_Messages with (nolock) WHERE MessageStatus = 0  AND PersonId = '{0}'", CurrentUser.PersonID);
            return Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sql));
        }

        public bool DeleteNotifications(string messageIds)
        {
            string sql;
            string personId = CurrentUser.PersonID;

            // messageIds takes three forms: "*" sets status 2 on all of the user's visible
            // messages, "*," followed by ids does so for all but those ids, and any other value is
            // a comma-separated list of ids to mark.
            if (messageIds == "*")
            {
                sql = @"SELECT MessageID FROM AMS_Messages with (nolock) WHERE PersonId = '{0}' AND MessageStatus <> 2";
                sql = string.Format(sql, personId);
                sql = string.Format(@"UPDATE AMS_Messages SET MessageStatus = 2 WHERE MessageID IN ({0})", sql);
            }
            else if (messageIds.Length > 1 && messageIds.Contains("*"))
            {
                sql = @"SELECT MessageID FROM AMS_Messages with (nolock) WHERE PersonId = '{0}' AND MessageStatus <> 2 AND MessageID NOT IN ({1})";
                // For "*,A,B" the first two characters are removed to leave "A,B", and the quoting
                // plus the comma Replace turn it into 'A','B' inside NOT IN.
                messageIds = messageIds.Remove(0, 2);
                sql = string.Format(sql, personId, ("'" + SqlText(messageIds) + "'"));
                sql = string.Format(@"UPDATE AMS_Messages SET MessageStatus = 2 WHERE MessageID IN ({0})", sql).Replace(",", "','");

            }
            else
            {
                sql = string.Format(@"UPDATE AMS_Messages SET MessageStatus = 2 WHERE MessageID IN ({0}) AND PersonId = '{1}'", ("'" + SqlText(messageIds) + "'"), personId);
                sql = sql.Replace(",", "','");
            }

            if (dbProvider.ExecuteNonQuery(CommandType.Text, sql) > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Doubles single quotes so a value like O'Neil stays one SQL string literal; a null value
        /// becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }




}
