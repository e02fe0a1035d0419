/*
 * Decides which permissions to hide from role editing, using rules read from config/Filter.xml
 * under the web application's physical path into two static tables. LoadXmlInfo fills
 * featureClipped, which maps a permission to the licensed feature it needs, and servicerOnly,
 * which holds permissions meant only for service companies. IsFiltered triggers the load on first
 * use and then checks the rules against activation state and configuration. GetFilteredRoles
 * applies IsFiltered to a role tree and prunes group entries left without children. The tables are
 * filled once, so later edits to the file are not picked up while the process runs.
 */
namespace WFM.DataService.DomainHelper
{
    #region NameSpace
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using AdminStudio.Global;
    using WFM.Data.ViewModels;
    #endregion NameSpace

    public static class FilterLoader
    {
        #region Constructure

        private const string XML_AS_FEATURE = "AS";
        private const string XML_WFM_FEATURE = "WFM";
        private const string PERMISSION_ATTRIBUTE = "Permission";
        private const string FEATURE_ATTRIBUTE = "Feature";
        private const string SERVICER_ATTRIBUTE = "isServicer";

        private static bool loaded = false;

        private const string URL_FILTER_FILE = "config/Filter.xml";
        private static Hashtable servicerOnly = new Hashtable();
        private static Hashtable featureClipped = new Hashtable();
        #endregion

        #region Methods

        /// <summary>
        /// Load xml
        /// </summary>
        private static void LoadXmlInfo()
        {
            if (!loaded)
            {
                loaded = true;

                // Open xml File
                string sourceXml = string.Format("{0}{1}", System.Web.HttpContext.Current.Request.PhysicalApplicationPath, URL_FILTER_FILE);

                XmlDocument xDoc = new XmlDocument();
                // With the resolver disabled, the load does not fetch DTDs or other external
                // resources that the file references.
                xDoc.XmlResolver = null;
                xDoc.Load(sourceXml);

                // Each add element under the Permissions root describes one permission. Its
                // Permission attribute must be an integer, and a value listed twice makes
                // Hashtable.Add throw.
                foreach (XmlNode xNode in xDoc.DocumentElement.SelectNodes("/Permissions/add"))
                {
                    int perm = Convert.ToInt32(xNode.Attributes.GetNamedItem(PERMISSION_ATTRIBUTE).Value);
                    XmlNode feature = xNode.Attributes.GetNamedItem(FEATURE_ATTRIBUTE);
                    if (feature != null)
                    {
                        // Feature "WM" maps to WM when that feature is activated and to None when
                        // it is not, and any other Feature value maps to AS. The mapping is fixed
                        // at load time, so a later activation change does not alter it.
                        if (Activation.Instance.IsAvailable(Activation.Feature.WM))
                        {
                            featureClipped.Add(perm, feature.Value.ToString() == "WM" ? Activation.Feature.WM : Activation.Feature.AS);
                        }
                        else
                        {
                            featureClipped.Add(perm, feature.Value.ToString() == "WM" ? Activation.Feature.None : Activation.Feature.AS);
                        }
                    }

                    // The mere presence of isServicer marks the permission as servicer-only,
                    // whatever the attribute's value.
                    if (xNode.Attributes.GetNamedItem(SERVICER_ATTRIBUTE) != null)
                    {
                        servicerOnly.Add(perm, perm);
                    }
                }
            }
        }

        /// <summary>
        /// Check if permission is filtered.
        /// </summary>
        /// <param name="permId">permission identifier</param>
        /// <param name="isServicer">if servicer company</param>
        /// <returns>true if filtered, else false.</returns>
        public static bool IsFiltered(int permId, bool isServicer)
        {
            LoadXmlInfo();
            // Rules apply in order. If AlwaysShowAsPermissions is "true" in any letter case, an AS
            // permission is shown at once, skipping even the servicer check. Otherwise a
            // permission whose mapped feature is unavailable is hidden.
            if (featureClipped.ContainsKey(permId))
            {
                if (System.Configuration.ConfigurationManager.AppSettings["AlwaysShowAsPermissions"] != null &&
                    string.Compare(System.Configuration.ConfigurationManager.AppSettings["AlwaysShowAsPermissions"].ToString(), "true", true) == 0)
                {
                    if ((Activation.Feature)featureClipped[permId] == Activation.Feature.AS)
                    {
                        return false;
                    }
                }

                if (!Activation.Instance.IsAvailable((Activation.Feature)featureClipped[permId]))
                {
                    return true;
                }
            }

            // Servicer-only permissions are hidden from companies that are not service companies.
            if (!isServicer && servicerOnly.ContainsKey(permId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// To roles items list
        /// </summary>
        /// <param name="rolesList">roles</param>
        /// <param name="IsServicerCompany">If servicer</param>
        /// <returns>returns list of RolesItemList.</returns>
        public static IEnumerable<RolesItemList> GetFilteredRoles(IEnumerable<RolesItemList> rolesList, bool IsServicerCompany)
        {
            // Removals go to this copy while the loop walks the original list, so the enumeration
            // is not disturbed.
            var filteredRolesList = rolesList.ToList();

            int permissionId = 0;
            int parentId = 0;

            // filter permissions based on clips
            foreach (RolesItemList permission in rolesList)
            {
                // int.Parse throws on a non-numeric PermissionID or Parent. A PermissionID of 0
                // marks a group entry, which is never checked itself.
                permissionId = int.Parse(permission.PermissionID);

                if (permissionId != 0)
                {
                    if (FilterLoader.IsFiltered(permissionId, IsServicerCompany))
                    {
                        // After a hidden permission is removed, its parent entry is removed as
                        // well when no remaining entry names that parent.
                        parentId = int.Parse(permission.Parent);
                        filteredRolesList.Remove(permission);

                        // Check children before removing
                        if (filteredRolesList.Where(m => m.Parent == parentId.ToString()).ToList().Count == 0)
                        {
                            // Filter Parent
                            var child = filteredRolesList.Where(m => m.ID.Equals(parentId)).FirstOrDefault();
                            if (child != null)
                            {
                                filteredRolesList.Remove(child);
                            }
                        }
                    }
                }
            }

            // filter based on child count
            foreach (RolesItemList rolesePermission in filteredRolesList.Where(m => m.PermissionID.Equals("0")).ToList())
            {
                // Second pass: any group entry whose PermissionID is "0" and that has no remaining
                // children is dropped. The loop runs over a snapshot list, so removing entries
                // inside it is allowed.
                if (filteredRolesList.Where(m => m.Parent == rolesePermission.ID).ToList().Count == 0)
                {
                    filteredRolesList.Remove(filteredRolesList.Where(m => m.ID == rolesePermission.ID).FirstOrDefault());
                }
            }

            // The result keeps the input order, minus the hidden permissions and the emptied
            // groups.
            return filteredRolesList;
        }
        #endregion
    }
}
