using System;
using System.Data;
using System.Linq;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.DataLayer
{
    /// <summary>AdminStudio.Data.DBProvider over the SQL Server stand-in and the throwaway MariaDB.</summary>
    [Collection("Database")]
    public class DBProviderTests
    {
        const string SystemCompany = "00000000-0000-0000-0000-000000000001";
        readonly DBProvider db;
        public DBProviderTests(DatabaseFixture fixture) { db = DbProviderFactory.Create(WebTrace.Instance); }

        [Fact]
        public void Scalar_WithParameter_ReadsSeedRow()
        {
            object year = db.ExecuteScalar(CommandType.Text, "SELECT Enumcode FROM ams_enums WITH (NOLOCK) WHERE EnumType = @Type", db.CreateParameter("Type", "ReleaseYear"));
            Assert.Equal(2023, Convert.ToInt32(year));
            Assert.Null(db.ExecuteScalar(CommandType.Text, "SELECT Enumcode FROM ams_enums WHERE EnumType = @Type", db.CreateParameter("@Type", "none")));
        }

        [Fact]
        public void DatasetAndReader_ReturnRowsByColumnName()
        {
            DataSet ds = db.ExecuteDataset(CommandType.Text, "SELECT CompanyID, CompanyName FROM AMS_Company WHERE CompanyID = @ID", db.CreateParameter("@ID", SystemCompany));
            Assert.Equal("AMS_SYSTEM", ds.Tables[0].Rows[0]["CompanyName"]);
            using (IDataReader r = db.ExecuteDatareader(CommandType.Text, "SELECT CompanyName FROM AMS_Company WHERE CompanyID = '" + SystemCompany + "'"))
            {
                Assert.True(r.Read());
                Assert.Equal("AMS_SYSTEM", r["CompanyName"]);
            }
        }

        [Fact]
        public void Transaction_OnSharedConnection_RollsBackAndCommits()
        {
            string name = "tx-" + Guid.NewGuid().ToString("N");
            string insert = "INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES (@ID, @Name, 0)";
            string count = "SELECT COUNT(*) FROM AMS_Company WHERE CompanyName = '" + name + "'";
            DBConnection conn = db.GetConnection();
            conn.Open();
            IDbTransaction tx = conn.BeginTransaction();
            db.ExecuteNonQuery(CommandType.Text, insert, db.CreateParameter("@ID", db.GetNewID()), db.CreateParameter("@Name", name));
            Assert.Equal(1, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, count)));
            tx.Rollback();
            Assert.Null(conn.Transaction);
            Assert.Equal(0, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, count)));

            tx = conn.BeginTransaction();
            db.ExecuteNonQuery(CommandType.Text, insert, db.CreateParameter("@ID", db.GetNewID()), db.CreateParameter("@Name", name));
            tx.Commit();
            conn.Close();
            Assert.Equal(1, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, count)));
        }

        [Fact]
        public void InsertWithIdentity_ReturnsNewId()
        {
            var p = new[] { db.CreateParameter("@Name", "p1"), db.CreateParameter("@UserName", "admin") };
            string sql = "INSERT INTO wftblUserWorkflows (UserID, Name, UserName) VALUES (0, @Name, @UserName)";
            long first = Convert.ToInt64(db.InsertRowinTableWithIdentityColumn(CommandType.Text, sql, p));
            long second = Convert.ToInt64(db.InsertRowinTableWithIdentityColumn(CommandType.Text, sql, db.CreateParameter("@Name", "p2"), db.CreateParameter("@UserName", "admin")));
            Assert.Equal(first + 1, second);
        }

        [Fact]
        public void UpdateTable_WritesChangedRowsByPrimaryKey()
        {
            Guid id = db.GetNewID();
            db.ExecuteNonQuery(CommandType.Text, "INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES (@ID, 'before', 0)", db.CreateParameter("@ID", id));
            var access = new DataAccess(db);
            DataSet ds = db.FillDataSet(new DataSet(), "SELECT * FROM AMS_Company WHERE CompanyID = '" + id + "'", "AMS_Company");
            ds.Tables["AMS_Company"].Rows[0]["CompanyName"] = "after";
            access.UpdateTable(ds, "AMS_Company");
            Assert.Equal("after", db.ExecuteScalar(CommandType.Text, "SELECT CompanyName FROM AMS_Company WHERE CompanyID = @ID", db.CreateParameter("@ID", id)));
        }

        [Fact]
        public void ApplicationDataSet_JoinsItemsToTemplateAndWritesBack()
        {
            Guid app = db.GetNewID(), tpl = db.GetNewID(), major = db.GetNewID(), minor = db.GetNewID(), issue = db.GetNewID();
            Exec("INSERT INTO AMS_Application (ApplicationID, TemplateID, CompanyID, ApplicationLName) VALUES ('{0}', '{1}', '" + SystemCompany + "', 'App')", app, tpl);
            Exec("INSERT INTO AMS_DataMajorItemTpl (DataMajorItemID, TemplateID, SortOrder) VALUES ('{0}', '{1}', 1)", major, tpl);
            Exec("INSERT INTO AMS_DataMinorItemTpl (DataMinorItemID, DataMajorItemID, DataType, SortOrder) VALUES ('{0}', '{1}', 3, 1)", minor, major);
            Exec("INSERT INTO AMS_DataMinorItemTextTpl (MinorItemID, DataMinorItemID, MinorItemText, SortOrder) VALUES (UUID(), '{0}', 'Yes', 1)", minor);
            Exec("INSERT INTO AMS_ApplicationItem (ApplicationItemID, ApplicationID, ItemID, DataText, IsCondition) VALUES (UUID(), '{0}', '{1}', 'old', 0)", app, minor);
            Exec("INSERT INTO AMS_Issues (IssueID, ApplicationID, Status) VALUES ('{0}', '{1}', 0)", issue, app);

            var access = new DataAccess(db);
            DataSet ds = access.GetApplicationDataSet(app.ToString(), 1);
            DataRow minorRow = ds.Tables["AMS_DataMinorItemTpl"].Rows[0];
            Assert.Equal("Yes", minorRow.GetChildRows("DataMinorItemTpl_DataMinorItemTextTpl")[0]["MinorItemText"]);
            DataRow item = minorRow.GetParentRow("ApplicationItem_DataMinorItemTpl");
            Assert.Equal("AMS_SYSTEM", ds.Tables["AMS_Company"].Rows[0]["CompanyName"]);

            item["DataText"] = "new";
            ds.Tables["AMS_Issues"].Rows[0]["Status"] = 3;   // AMS_Issues has no declared key: written by IssueID
            access.UpdateTable(ds.GetChanges(), "AMS_ApplicationItem");
            access.UpdateTable(ds.GetChanges(), "AMS_Issues");
            Assert.Equal("new", db.ExecuteScalar(CommandType.Text, "SELECT DataText FROM AMS_ApplicationItem WHERE ApplicationID = @A", db.CreateParameter("@A", app)));
            Assert.Equal(3, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, "SELECT Status FROM AMS_Issues WHERE IssueID = @I", db.CreateParameter("@I", issue))));
        }

        void Exec(string sql, params object[] args) { db.ExecuteNonQuery(CommandType.Text, string.Format(sql, args)); }

        [Fact]
        public void NamedQueries_AllRunOnTheDatabase()
        {
            var names = new[] { "GetSLAClockCurrentStatus", "WFList_AssignedToMe", "WFList_Consumer", "UpdateMajorItems", "UpdateMinorItems",
                "Insert_ServicerPreferences", "Insert_ConsumerPreferences", "UpdateAppASUserNameAndSequenceNumber", "DashBoard_GetCompanyProjectAdmin",
                "DashBoard_GetCompanyProjectUser", "DashBoard_GetRequestDataAdmin", "DashBoard_GetRequestDataUser", "DashBoard_GetAssignment",
                "DashBoard_GetCompletedRequestAdmin", "DashBoard_GetCompletedRequestUser", "DashBoard_GetIssueAdmin", "DashBoard_GetIssueUser" };
            object[] args = { 401, 400, SystemCompany, "2024-01-01 00:00:00", "x", "y", "z", "w", "v" };
            DBConnection conn = db.GetConnection();
            conn.Open();
            IDbTransaction tx = conn.BeginTransaction();
            try
            {
                foreach (string name in names)
                {
                    string sql = db.GetQueryFromXmlFile(name);
                    Assert.False(string.IsNullOrEmpty(sql), name);
                    db.ExecuteDataset(CommandType.Text, string.Format(sql, args));
                }
                // a customer company served by the system company: its projects show on the servicer's dashboard
                Guid customer = db.GetNewID();
                Exec("INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES ('{0}', 'Dash Co', 0)", customer);
                Exec("INSERT INTO AMS_ServiceCompanyJoin (CompanyID, ServiceCompanyID) VALUES ('{0}', '{1}')", customer, SystemCompany);
                Exec("INSERT INTO AMS_Contracts (ContractID, CompanyID, ContractName, IsTestContract) VALUES (UUID(), '{0}', 'Dash project', 0)", customer);
                DataSet projects = db.ExecuteDataset(CommandType.Text, string.Format(db.GetQueryFromXmlFile("DashBoard_GetCompanyProjectAdmin"), SystemCompany));
                Assert.Contains(projects.Tables[0].Rows.Cast<DataRow>(), r => (string)r["ProjectName"] == "Dash project" && (string)r["CompanyName"] == "Dash Co");
            }
            finally
            {
                tx.Rollback();
                conn.Close();
            }
            Assert.Equal(string.Empty, db.GetQueryFromXmlFile("NoSuchQuery"));
        }

        [Fact]
        public void GetResults_MapsRowsOntoModelByDataRowKey()
        {
            var companies = RelationFactory.GetResults<CompanyEditModel>(db, typeof(CompanyEditModel),
                "SELECT CompanyID, CompanyName, IsServiceCompany FROM AMS_Company WHERE CompanyName = 'AMS_SYSTEM'").ToList();
            Assert.Equal(new Guid(SystemCompany), companies.Single().CompanyID);
            Assert.Equal("AMS_SYSTEM", companies[0].Company);
            Assert.True(companies[0].IsServiceCompany);

            Assert.Empty(RelationFactory.GetResults<CompanyEditModel>(db, typeof(CompanyEditModel), "SELECT CompanyName FROM AMS_Company", "no-such-text"));
            Assert.Null(RelationFactory.GetObjectResults<CompanyEditModel>(db, typeof(CompanyEditModel), "SELECT CompanyName FROM AMS_Company WHERE 1 = 0").Company);
        }
    }
}
