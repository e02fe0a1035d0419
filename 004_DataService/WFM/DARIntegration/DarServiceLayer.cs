/*
 * Implements IDAR through dbProvider. StoreARProject replaces a project's settings in four
 * DAR_Project tables: it deletes the project's rows, then inserts the filter type, one filter row
 * per key, and the OS and package types. ProcessFilteredApps reads those rows back, joins them to
 * DAR_FnmsApplicationBlacklistView, and adds the selected applications to
 * DAR_ProjectApplicationsState. LockDarApplication then sets or clears Locked on one of those
 * rows. The two preference getters read company preferences for the current user's PersonID.
 */
using System;
using System.Data;
using System.Linq;
using AdminStudio.Data;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.DARIntegration
{
    public class DarServiceLayer : IDAR
    {
        /// <summary>
        /// Key of the company preference read by GetFNMSUrl; the next constant is the key read by
        /// GetLastFNMSSyncDateTime.
        /// </summary>
        private const string FnmsUrlPreference = "FNMSUrl";
        private const string FnmsLastSyncPreference = "FNMSLastSync";

        private readonly WFMUser currentUser;
        private readonly DBProvider dbProvider;

        public DarServiceLayer(WFMUser user, DBProvider provider)
        {
            currentUser = user;
            dbProvider = provider;
        }

        public string GetFNMSUrl()
        {
            return GetPreference(FnmsUrlPreference);
        }

        public string GetLastFNMSSyncDateTime()
        {
            return GetPreference(FnmsLastSyncPreference);
        }

        public void StoreARProject(DarProject project)
        {
            string projectId = Convert.ToString(project.ProjectId);
            // One parameter object is passed to all four deletes.
            IDataParameter id = dbProvider.CreateParameter("@ProjectID", projectId);
            // Clearing all four tables first means that storing a project twice leaves only the
            // second set of rows.
            foreach (string table in new[] { "DAR_ProjectFilterType", "DAR_ProjectFilterID", "DAR_ProjectOSType", "DAR_ProjectPackageType" })
                dbProvider.ExecuteNonQuery(CommandType.Text, "DELETE FROM " + table + " WHERE ProjectID = @ProjectID", id);

            // The filter type is stored as its integer value in UID. ProcessFilteredApps compares
            // UID against these same integers.
            Execute("INSERT INTO DAR_ProjectFilterType (ProjectID, UID) VALUES (@ProjectID, @UID)", projectId, "@UID", (int)project.FilterType);
            foreach (string key in Split(project.SelectedFilterKeys))
            {
                // By default the whole key goes to UID1, and the other two columns stay null.
                string uid = key, evidenceId = null, groupId = null;
                if (project.FilterType == WFMEnums.DARFnmsFilterType.UniqueAppEvidence)
                {
                    // For UniqueAppEvidence the key is a group id, so it goes to GroupID only.
                    uid = null;
                    groupId = key;
                }
                else if (project.FilterType == WFMEnums.DARFnmsFilterType.Application && key.Contains("_"))
                {
                    // Application keys are split at the first underscore. Example: "123_45" gives
                    // UID1 "123" and EvidenceID "45". A key without an underscore stays whole in
                    // UID1.
                    uid = key.Substring(0, key.IndexOf('_'));
                    evidenceId = key.Substring(key.IndexOf('_') + 1);
                }
                // Null strings are sent as DBNull so that the columns receive SQL NULL.
                dbProvider.ExecuteNonQuery(CommandType.Text,
                    "INSERT INTO DAR_ProjectFilterID (ProjectID, UID1, EvidenceID, GroupID) VALUES (@ProjectID, @UID1, @EvidenceID, @GroupID)",
                    dbProvider.CreateParameter("@ProjectID", projectId), dbProvider.CreateParameter("@UID1", (object)uid ?? DBNull.Value),
                    dbProvider.CreateParameter("@EvidenceID", (object)evidenceId ?? DBNull.Value), dbProvider.CreateParameter("@GroupID", (object)groupId ?? DBNull.Value));
            }
            // Both lists are comma-separated and go through Split, so blanks, "-1" and "?" are not
            // stored.
            foreach (string osType in Split(project.TargetPlatFormId))
                Execute("INSERT INTO DAR_ProjectOSType (ProjectID, OSType) VALUES (@ProjectID, @OSType)", projectId, "@OSType", osType);
            foreach (string packageType in Split(project.PackagingFormatIds))
                Execute("INSERT INTO DAR_ProjectPackageType (ProjectID, PackageType) VALUES (@ProjectID, @PackageType)", projectId, "@PackageType", packageType);
        }

        public void ProcessFilteredApps(string projectId)
        {
            // The enum integers are formatted into the SQL so that each filter type matches on its
            // own view column: group, machine name, user name, or title plus evidence. DISTINCT
            // keeps one row when several keys select the same application. The first NOT EXISTS
            // skips applications already in the state table, so a repeat call adds only new ones.
            // The second NOT EXISTS skips applications on the project's black lists. View rows
            // with a null AppName are ignored.
            string sql = string.Format(
                "INSERT INTO DAR_ProjectApplicationsState (ProjectID, SoftwareTitleID, EvidenceID) " +
                "SELECT DISTINCT f.ProjectID, v.SoftwareTitleID, v.EvidenceID FROM DAR_ProjectFilterID f " +
                "INNER JOIN DAR_ProjectFilterType t ON t.ProjectID = f.ProjectID " +
                "INNER JOIN DAR_FnmsApplicationBlacklistView v ON (t.UID = {0} AND v.GroupID = f.GroupID) OR (t.UID = {1} AND v.MachineName = f.UID1) " +
                "OR (t.UID = {2} AND v.UserName = f.UID1) OR (t.UID = {3} AND v.SoftwareTitleID = f.UID1 AND v.EvidenceID = f.EvidenceID) " +
                "WHERE f.ProjectID = @ProjectID AND v.AppName IS NOT NULL " +
                "AND NOT EXISTS (SELECT 1 FROM DAR_ProjectApplicationsState s WHERE s.ProjectID = f.ProjectID AND s.SoftwareTitleID = v.SoftwareTitleID AND s.EvidenceID = v.EvidenceID) " +
                "AND NOT EXISTS (SELECT 1 FROM DAR_ProjectBlackListID pb INNER JOIN DAR_BlackListApps b ON b.BlackListId = pb.BlackListId " +
                "WHERE pb.ProjectID = f.ProjectID AND b.SoftwareTitleID = v.SoftwareTitleID AND b.EvidenceID = v.EvidenceID)",
                (int)WFMEnums.DARFnmsFilterType.UniqueAppEvidence, (int)WFMEnums.DARFnmsFilterType.MachineDevice,
                (int)WFMEnums.DARFnmsFilterType.User, (int)WFMEnums.DARFnmsFilterType.Application);
            dbProvider.ExecuteNonQuery(CommandType.Text, sql, dbProvider.CreateParameter("@ProjectID", projectId));
        }

        public void LockDarApplication(string projectId, string softwareTitleId, string evidenceId, bool unlock)
        {
            // Locked becomes 1 when unlock is false and 0 when it is true. The ids are converted
            // with Convert.ToInt32, which throws on non-numeric text and turns null into 0.
            dbProvider.ExecuteNonQuery(CommandType.Text,
                "UPDATE DAR_ProjectApplicationsState SET Locked = @Locked WHERE ProjectID = @ProjectID AND SoftwareTitleID = @SoftwareTitleID AND EvidenceID = @EvidenceID",
                dbProvider.CreateParameter("@Locked", unlock ? 0 : 1), dbProvider.CreateParameter("@ProjectID", projectId),
                dbProvider.CreateParameter("@SoftwareTitleID", Convert.ToInt32(softwareTitleId)), dbProvider.CreateParameter("@EvidenceID", Convert.ToInt32(evidenceId)));
        }

        private void Execute(string sql, string projectId, string name, object value)
        {
            // Runs a statement that takes @ProjectID and one further named parameter.
            dbProvider.ExecuteNonQuery(CommandType.Text, sql, dbProvider.CreateParameter("@ProjectID", projectId), dbProvider.CreateParameter(name, value));
        }

        private static string[] Split(string keys)
        {
            // Example: " 1, -1,?,,2 " gives ["1", "2"]. Trimmed blanks and the entries "-1" and
            // "?" are dropped, and a null input gives an empty array.
            return (keys ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => k.Trim()).Where(k => k.Length > 0 && k != "-1" && k != "?").ToArray();
        }

        private string GetPreference(string key)
        {
            // A new preferences object is created for each lookup and disposed as soon as the
            // value is read.
            using (var preferences = new WFMCompanyPreferences.CompanyPreferences(dbProvider, currentUser.PersonID, "", "", false))
            {
                return preferences.GetPreferenceValue(key);
            }
        }
    }
}
