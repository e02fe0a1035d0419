/*
 * Builds a principal whose roles come from the caller and whose permissions are read from the
 * database once, during construction. The constructor stores the provider and identity and keeps a
 * sorted copy of the roles. InitData then quotes those roles into a SQL IN list, joins permissions
 * to roles, and fills a table keyed by each permission's PermissionValue. Afterwards IsInRole does
 * a binary search on the sorted roles and HasPermission checks the table's keys. Any exception
 * during construction is swallowed, leaving whatever state was set up to that point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
    [Serializable]
    public class AMSSitePrincipal : IPrincipal
    {
        private IIdentity m_oIdentity = null;
        /// <summary>
        /// Sorted copy of the roles passed in. It stays null when the constructor receives null
        /// roles; then IsInRole always returns false and InitData loads no permissions.
        /// </summary>
        private string[] m_RoleList;
        /// <summary>
        /// Maps a permission's PermissionValue (boxed int) to its Permission object. It is filled
        /// only by InitData.
        /// </summary>
        private Hashtable m_PermList;

        private DBProvider m_oDbProvider;

        public Hashtable PermList { get { return this.m_PermList; } }

        public AMSSitePrincipal(DBProvider dbProvider, IIdentity identity, string[] roles)
        {
            try
            {
                this.m_oDbProvider = dbProvider;
                this.m_oIdentity = identity;

                if (roles != null)
                {
                    this.m_RoleList = new string[roles.Length];
                    roles.CopyTo(this.m_RoleList, 0);
                    // The sort is required because IsInRole uses Array.BinarySearch with the same
                    // default comparer. For example, {"B","A"} becomes {"A","B"}.
                    System.Array.Sort(this.m_RoleList);
                }
                this.m_PermList = new Hashtable();

                this.InitData();
            }
            catch
            {
            }
        }



        #region IPrincipal Members
        public System.Security.Principal.IIdentity Identity
        {
            get
            {
                return m_oIdentity;
            }
            set { m_oIdentity = value; }
        }

        public bool IsInRole(string RoleID)
        {
            // BinarySearch returns a negative index when RoleID is absent, so any negative result
            // means the user is not in that role.
            if (m_RoleList == null || Array.BinarySearch(m_RoleList, RoleID) < 0)
                return false;

            return true;
        }

        public bool HasPermission(int PermissionID)
        {
            return m_PermList.ContainsKey(PermissionID);
        }
        public bool HasPermission(AdminStudio.Global.AMS_ENUM.Permission permission)
        {
            return m_PermList.ContainsKey((int)permission);
        }

        public string[] UserRoles
        {
            get { return m_RoleList; }
        }
        #endregion

        private void InitData()
        {
            try
            {
                if (this.m_RoleList != null)
                {
                    List<string> roleIDs = new List<string>();
                    foreach (string role in this.m_RoleList)
                    {
                        roleIDs.Add(role);
                    }

                    // Each role is wrapped in single quotes with embedded quotes doubled, and null
                    // becomes empty. For example, {"A","O'K"} yields 'A','O''K', which is placed
                    // in the IN clause below.
                    string roleString = string.Join(",", roleIDs.Select(g => string.Format("'{0}'", (g ?? string.Empty).Replace("'", "''"))).ToArray());
                    AdminStudio.Trace.WebTrace.Instance.LogVerbose(string.Format("User {0} has {1} role(s)", this.m_oIdentity.Name, this.m_RoleList.Length));
                    AdminStudio.Trace.WebTrace.Instance.LogVerbose(string.Format("Role List: {0}", roleString));
                    AdminStudio.Trace.WebTrace.Instance.LogVerbose(string.Format("Reading permissions for user {0}", this.m_oIdentity.Name));

                    //Get the list of permission for the user
                    StringBuilder sSql = new StringBuilder();
                    sSql.Append("select distinct p.* ");
                    sSql.Append("from AMS_Permission p ");
                    sSql.Append("inner join AMS_RolePermission rp on rp.PermissionID = p.PermissionID ");
                    sSql.Append("inner join AMS_Roles r on r.RoleID = rp.RoleID ");
                    // DISTINCT removes identical permission rows reached through several of the
                    // user's roles.
                    sSql.AppendFormat("where r.RoleID in ({0}) ", roleString);

                    // Only the first table of the returned DataSet is read below.
                    DataSet oDS = this.m_oDbProvider.ExecuteDataset(CommandType.Text, sSql.ToString());

                    List<string> permissions = new List<string>();
                    foreach (DataRow dr in oDS.Tables[0].Rows)
                    {
                        int PermissionID = Convert.ToInt32(dr["PermissionID"]);
                        string Description = string.Empty;
                        if (dr["Description"] != null)
                            Description = dr["Description"].ToString();
                        int PermissionValue = Convert.ToInt32(dr["PermissionValue"]);
                        int TaskID = Convert.ToInt32(dr["TaskID"]);

                        Permission oPermission = new Permission(this.m_oDbProvider);
                        oPermission.PermissionID = PermissionID;
                        oPermission.Description = Description;
                        oPermission.PermissionValue = PermissionValue;
                        oPermission.TaskID = TaskID;

                        //Do not add if permission already exists
                        if (!m_PermList.ContainsKey(oPermission.PermissionValue))
                        {
                            // The key is PermissionValue rather than PermissionID. Both
                            // HasPermission overloads look up their int argument against these
                            // keys.
                            m_PermList.Add(oPermission.PermissionValue, oPermission);
                            permissions.Add(oPermission.PermissionValue.ToString());
                        }
                    }

                    AdminStudio.Trace.WebTrace.Instance.LogVerbose(string.Format("User {0} as {1} permissions", this.m_oIdentity.Name, this.m_PermList.Count));
                    string pl = string.Join(",", permissions.Select(g => string.Format("{0}", g)).ToArray());
                    AdminStudio.Trace.WebTrace.Instance.LogVerbose(string.Format("Permission List: {0}", pl));
                }

            }
            catch
            {
            }

        }

    }
}
