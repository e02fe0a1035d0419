/*
 * Runs domain rules against the test database. Due dates are counted in working days, skipping
 * weekends and a contract's holidays, and a company preference row beats the global one. Item
 * permissions are checked without a database: a step takes its role permission from its parent
 * phase.
 */
using System;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSWebApplication;
using WFM.Tests.Infrastructure;
using WFMCompanyPreferences;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Domain
{
    /// <summary>Rules the domain jobs rest on: SLA due dates, item permissions, company preferences.</summary>
    [Collection("Database")]
    public class DomainRuleTests
    {
        readonly DBProvider db;
        public DomainRuleTests(DatabaseFixture fixture) { Use(fixture); db = DbProviderFactory.Create(WebTrace.Instance); }

        [Fact]
        public void GetDueDate_SkipsWeekendsAndProjectHolidays()
        {
            // A fresh id serves as the contract, so it starts with no holidays of its own.
            string contract = Convert.ToString(db.GetNewID());
            DateTime friday = new DateTime(2026, 12, 4, 9, 0, 0);
            // From Friday 9:00, two days land on Tuesday 9:00, with Saturday and Sunday skipped.
            // With the first flag true, the same two days give Sunday. One day with the second
            // flag true gives the Thursday before.
            Assert.Equal(new DateTime(2026, 12, 8, 9, 0, 0), AMS_APP.GetDueDate(db, friday, contract, 2, false, false));
            Assert.Equal(new DateTime(2026, 12, 6, 9, 0, 0), AMS_APP.GetDueDate(db, friday, contract, 2, true, false));
            Assert.Equal(new DateTime(2026, 12, 3, 9, 0, 0), AMS_APP.GetDueDate(db, friday, contract, 1, false, true));

            Exec("INSERT INTO AMS_Holidays (ContractID, HolidayName, HolidayDate) VALUES ('" + contract + "', 'Closed', '2026-12-07')");
            // The Monday holiday pushes the two days on to Wednesday.
            Assert.Equal(new DateTime(2026, 12, 9, 9, 0, 0), AMS_APP.GetDueDate(db, friday, contract, 2, false, false));
        }

        [Fact]
        public void CompanyPreferences_CompanyValueOverridesGlobal()
        {
            // A unique name keeps these preference rows apart from any left in the shared
            // database.
            string name = "Pref" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Exec("INSERT INTO AMS_GlobalCompanyPreferences (PreferenceName, PreferenceValue) VALUES ('" + name + "', 'global')");
            using (CompanyPreferences prefs = new CompanyPreferences(db, AdminID, "", "", false))
                Assert.Equal("global", prefs.GetPreferenceValue(name));

            Exec("INSERT INTO AMS_CompanyPreferences (CompanyID, PreferenceName, PreferenceValue) VALUES ('" + SystemCompanyID + "', '" + name + "', 'company')");
            using (CompanyPreferences prefs = new CompanyPreferences(db, AdminID, "", "", false))
            {
                Assert.Equal("company", prefs.GetPreferenceValue(name));
                Assert.Equal(string.Empty, prefs.GetPreferenceValue(name + "-none"));
            }
        }
    }

    public class DomainRuleTestsNoDb
    {
        /// <summary>
        /// Builds the two tables NewTestPermission reads: a phase item with no parent and a step
        /// under it. Unless permission is null, it adds one role row giving the packager role that
        /// permission on the phase's item.
        /// </summary>
        static DataSet RequestData(string permission)
        {
            DataSet ds = new DataSet();
            DataTable items = ds.Tables.Add("AMS_ApplicationItem");
            items.Columns.Add("ApplicationItemID"); items.Columns.Add("ItemID"); items.Columns.Add("ParentID");
            items.Rows.Add("phase", "tplPhase", DBNull.Value);
            items.Rows.Add("step", "tplStep", "phase");
            DataTable roles = ds.Tables.Add("AMS_ItemRole");
            roles.Columns.Add("ItemID"); roles.Columns.Add("RoleID"); roles.Columns.Add("Permission");
            if (permission != null) roles.Rows.Add("tplPhase", "packager", permission);
            return ds;
        }

        [Fact]
        public void NewTestPermission_StepInheritsItsPhasesRolePermission()
        {
            string[] packager = { "packager" }, other = { "tester" };
            // The step has no role row, so the phase's row decides. W allows both values of the
            // flag, and R only allows false. A role without a row gets nothing, and with no role
            // rows at all any role passes.
            Assert.True(AMS_APP.NewTestPermission(RequestData("W"), "step", true, packager));
            Assert.True(AMS_APP.NewTestPermission(RequestData("R"), "step", false, packager));
            Assert.False(AMS_APP.NewTestPermission(RequestData("R"), "step", true, packager));
            Assert.False(AMS_APP.NewTestPermission(RequestData("W"), "step", false, other));
            Assert.True(AMS_APP.NewTestPermission(RequestData(null), "step", true, other));
        }
    }
}
