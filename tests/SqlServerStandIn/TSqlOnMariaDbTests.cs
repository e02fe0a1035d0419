using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using WFM.Stubs.SqlServer;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.SqlServerStandIn
{
    /// <summary>The SQL Server stand-in: T-SQL statements taken from the code, rewritten for MariaDB and run on the throwaway database.</summary>
    [Collection("Database")]
    public class TSqlOnMariaDbTests
    {
        const string SystemCompany = "00000000-0000-0000-0000-000000000001", AdminRole = "00000000-0000-0000-0000-000000000002";
        readonly DatabaseFixture db;
        public TSqlOnMariaDbTests(DatabaseFixture db) { this.db = db; }

        [Theory]
        // WorkFlowService / search objects: hints, brackets, dbo., TOP in a subquery, ISNULL + '+' concatenation, DATEDIFF(DAY ...), GETUTCDATE
        [InlineData("SELECT [ContractName] FROM [dbo].[AMS_Contracts] c WITH (NOLOCK) WHERE c.ContractID = '1'", "SELECT ContractName FROM AMS_Contracts c   WHERE c.ContractID = '1'")]
        [InlineData("case when exists (select top 1 applicationid from AMS_AppAssignments t WITH (NOLOCK)) THEN 'Yes' ELSE 'No' End", "CASE  when exists (select  applicationid from AMS_AppAssignments t LIMIT 1) THEN 'Yes' ELSE 'No'  END")]
        [InlineData("SELECT (Isnull(RequestPrefix,'') + ' '+ ltrim(a.CompanyAppSeqNo)) WFNumber", "SELECT (CONCAT(IFNULL(RequestPrefix, ''), ' ', ltrim(a.CompanyAppSeqNo))) WFNumber")]
        [InlineData("SELECT DateDiff(DAY ,phst.StartTime,GETUTCDATE()) DaysInphase", "SELECT DATEDIFF(UTC_TIMESTAMP(), phst.StartTime) DaysInphase")]
        [InlineData("SELECT Convert(nvarchar(250),cp.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)", "SELECT CONCAT(CAST(cp.ProductName AS CHAR(250)), '.', CAST(spt.FileExtension AS CHAR(250)))")]
        [InlineData("INSERT INTO AMS_USERGRIDLAYOUT SELECT newid(),'a','b','c'", "INSERT INTO AMS_USERGRIDLAYOUT /*cols:AMS_USERGRIDLAYOUT:4*/ SELECT UUID(),'a','b','c'")]
        // DARIntegrationService: UPDATE alias SET ... FROM table alias JOIN ...
        [InlineData("UPDATE A set A.RationalizationStatus= 3  FROM dar_projectstatus A  INNER JOIN X ON A.ProjectID = X.ProjectID WHERE A.ProjectID='p'",
                    "UPDATE dar_projectstatus A INNER JOIN X ON A.ProjectID = X.ProjectID set A.RationalizationStatus= 3 WHERE A.ProjectID='p'")]
        // TimeOffService: a DateTime formatted into the text
        [InlineData("INSERT INTO AMS_TimeOff Values ('p','12/31/2024 5:04:03 PM')", "INSERT INTO AMS_TimeOff /*cols:AMS_TimeOff:2*/ Values ('p','2024-12-31 17:04:03')")]
        [InlineData("SELECT LEN(N'abc ')", "SELECT CHAR_LENGTH(RTRIM('abc '))")]
        // RolesHelper: alias = expression; PersistsTemplatePermission: SET column of the UPDATE's target; WFMTemplatePhase: DELETE t FROM t AS alias
        [InlineData("select t.ID, isChecked=(CASE WHEN arp.PermissionID is not null THEN 'True' ELSE 'False' END) from t",
                    "select t.ID, (CASE  WHEN arp.PermissionID is not null THEN 'True' ELSE 'False'  END)  AS isChecked from t")]
        [InlineData("update t1 set [Permission]=t2.Permission from AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID where t2.TemplateID='x'",
                    "UPDATE AMS_ItemRole t1 inner join AMS_TemplateRole t2 on t1.RoleID=t2.RoleID set t1.Permission=t2.Permission where t2.TemplateID='x'")]
        [InlineData("DELETE AMS_WFMinorItemTpl FROM AMS_WFMinorItemTpl AS tblmin inner join X AS Tbl ON tblmin.WFMinorItemID = Tbl.WFMinorItemID",
                    "DELETE tblmin FROM AMS_WFMinorItemTpl AS tblmin inner join X AS Tbl ON tblmin.WFMinorItemID = Tbl.WFMinorItemID")]
        public void Rewrite_TSqlFromTheCode(string tsql, string mariaDb)
        {
            Assert.Equal(mariaDb, TSqlRewriter.Rewrite(tsql));
        }

        [Fact]
        public void Provider_FoundByInvariantName_ReadsReleaseYear()
        {
            // AppStartDignostics.DatabaseCheck's statement, through the provider named by DefaultConnectionString
            var cs = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnectionString"];
            var f = DbProviderFactories.GetFactory(cs.ProviderName);
            using (var c = f.CreateConnection())
            {
                c.ConnectionString = cs.ConnectionString;
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "select Enumcode from ams_enums where EnumType='ReleaseYear'";
                Assert.Equal("2023", Convert.ToString(cmd.ExecuteScalar()));
            }
        }

        [Fact]
        public void DeclareTableAndIfExistsBatch_ReturnsCompanyIds()
        {
            // CompanyService: DECLARE @t TABLE + IF EXISTS ... ELSE batch
            const string sql = @"DECLARE @InputCompanyID UNIQUEIDENTIFIER = '{0}'
                DECLARE @CompanyIDs TABLE ( CompanyID UNIQUEIDENTIFIER )
                INSERT INTO @CompanyIDs(CompanyID) VALUES(@InputCompanyID)
                IF EXISTS (SELECT 1 FROM AMS_Company WHERE  CompanyID = @InputCompanyID and IsServiceCompany = 1) -- Servicer company
                    INSERT INTO @CompanyIDs SELECT CompanyID  FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = @InputCompanyID
                ELSE
                    INSERT INTO @CompanyIDs SELECT ServiceCompanyID AS CompanyID FROM AMS_ServiceCompanyJoin WHERE  CompanyID = @InputCompanyID
                Select cast(CompanyID as  varchar(100))  from @CompanyIDs";
            string servicer = Guid.NewGuid().ToString(), consumer = Guid.NewGuid().ToString();
            Exec("INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES ('" + servicer + "', 'Servicer', 1), ('" + consumer + "', 'Consumer', 0)");
            Exec("INSERT INTO AMS_ServiceCompanyJoin (ServiceCompanyID, CompanyID) VALUES ('" + servicer + "', '" + consumer + "')");
            foreach (var id in new[] { servicer, consumer })
            {
                var t = Table(string.Format(sql, id));
                Assert.Equal(new[] { consumer, servicer }, t.Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(x => x == servicer));
                Assert.Equal(id, t.Rows[0][0]);
            }
        }

        [Fact]
        public void IfElseBatchWithScopeIdentity_InsertsOnceThenFindsTheRow()
        {
            // WorkFlowService.AddWFContact: SELECT @Id = ..., IF/ELSE BEGIN INSERT ... SCOPE_IDENTITY() END
            const string sql = @"DECLARE @Id INT
                SELECT @Id = ID FROM AMS_ContactData WHERE Name = '{0}' AND CompanyID = '{1}'
                IF @Id>0
                    SELECT @Id
                ELSE
                    BEGIN
                        INSERT INTO AMS_ContactData VALUES ('{0}','e@x','1','2','u','{1}','{1}','1/2/2025 10:00:00 AM')
                        SELECT ID FROM AMS_ContactData WHERE ID = SCOPE_IDENTITY()
                    END";
            string text = string.Format(sql, "Contact " + Guid.NewGuid().ToString("N"), SystemCompany);
            object first = Scalar(text), second = Scalar(text);
            Assert.True(Convert.ToInt32(first) > 0);
            Assert.Equal(Convert.ToInt32(first), Convert.ToInt32(second));
        }

        [Fact]
        public void StoredProcedureAndForeignParameters_PassValuesInOrder()
        {
            using (var c = db.Open())
            {
                var cmd = c.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "dbo.sp_ams_GetAllPersonByRole";
                cmd.Parameters.Add(new SqlParameter("@RoleID", AdminRole)); // the code hands SqlParameter objects to the provider
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read() && (string)r["UserName"] != "admin") { }
                    Assert.Equal("admin", r["UserName"]);
                    Assert.Equal(Guid.Parse(SystemCompany), r["CompanyID"]); // uniqueidentifier reads back as Guid
                    Assert.Equal(false, r["Disabled"]);                       // bit reads back as bool
                }
            }
        }

        [Fact]
        public void Transaction_RollbackUndoesTheInsert()
        {
            string name = "Tx " + Guid.NewGuid().ToString("N");
            using (var c = db.Open())
            using (var tx = c.BeginTransaction())
            {
                var cmd = c.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = "INSERT INTO [AMS_Company] (CompanyID, CompanyName, IsServiceCompany) VALUES (NEWID(), @Name, 0)";
                var p = cmd.CreateParameter(); p.ParameterName = "@Name"; p.Value = name; cmd.Parameters.Add(p);
                Assert.Equal(1, cmd.ExecuteNonQuery());
                tx.Rollback();
            }
            Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM AMS_Company WITH (NOLOCK) WHERE CompanyName = '" + name + "'")));
        }

        [Fact]
        public void CountAndSum_ReadBackAsInt()
        {
            // DeploymentSiteService: int countDuplicate = (int)dbProvider.ExecuteScalar(CommandType.Text, checkNameQuery)
            Assert.Equal(1, (int)Scalar("SELECT COUNT(*) FROM AMS_Company WITH (NOLOCK) WHERE CompanyName = 'AMS_SYSTEM'"));
            var t = Table("SELECT SUM(SecLevel) s, COUNT(RoleID) c, MAX(RoleName) n FROM AMS_Roles");
            Assert.Equal(typeof(int), t.Columns["s"].DataType);
            Assert.Equal(typeof(int), t.Columns["c"].DataType);
            Assert.Equal(typeof(string), t.Columns["n"].DataType);
        }

        [Fact]
        public void InsertWithoutColumnList_FillsTheLeadingColumns()
        {
            // AMS_TEMPLATE.CopyTemplate copies a step with INSERT ... SELECT and no column list; the table has later columns too
            string major = Guid.NewGuid().ToString(), step = Guid.NewGuid().ToString(), copy = Guid.NewGuid().ToString();
            Exec("INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, SortOrder, DuePeriod) VALUES ('" + step + "', '" + major + "', 'Review', 3, 8)");
            Exec(@"INSERT Into AMS_WFMinorItemTpl SELECT @NewMinorItemID, @NewMajorItemID, WFMinorItemDesc, WFMinorItemType, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, Required, SortOrder, TimeSpentIncrement, SendNoticeSC, SendNoticeCustomer, WFDataMajorItem, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue, EmailStepComplete, EmailRollback ,EmailEdit, EmailStepCompleted, TrackSLA FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = @MajorItemID AND WFMinorItemID = @MinorItemID",
                new SqlParameter("@NewMinorItemID", copy), new SqlParameter("@NewMajorItemID", major), new SqlParameter("@MajorItemID", major), new SqlParameter("@MinorItemID", step));
            var t = Table("SELECT WFMinorItemDesc, SortOrder, DuePeriod FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = '" + copy + "'");
            Assert.Equal("Review", t.Rows[0][0]);
            Assert.Equal(3, t.Rows[0][1]);
            Assert.Equal(DBNull.Value, t.Rows[0][2]);
        }

        [Fact]
        public void TableValuedFunction_WorkAssignments()
        {
            // WorkAssignmentService: SELECT ... FROM fn_GetWorkAssignments('{0}','{1}') a -- a step with one role and no assignment
            string company = Guid.NewGuid().ToString(), contract = Guid.NewGuid().ToString(), app = Guid.NewGuid().ToString(), step = Guid.NewGuid().ToString();
            Exec("INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES ('" + company + "', 'Acme', 0)");
            Exec("INSERT INTO AMS_Contracts (ContractID, CompanyID, ContractName, RequestPrefix) VALUES ('" + contract + "', '" + company + "', 'Rollout', 'RQ')");
            Exec("INSERT INTO AMS_Application (ApplicationID, ApplicationLName, CompanyID, ContractID, StatusSummary, IsTestApplication, CurrentWFMinorItemID) VALUES ('"
                + app + "', 'Office', '" + company + "', '" + contract + "', 10, 0, '" + step + "')");
            Exec("INSERT INTO AMS_WfMinorStepRoles (WFMinorItemID, RoleID) VALUES ('" + step + "', '" + AdminRole + "')");
            var t = Table("SELECT a.ApplicationLName, a.ContractName, rlcnt, ascnt FROM fn_GetWorkAssignments('" + company + "','No') a WITH (NOLOCK)");
            Assert.Single(t.Rows);
            Assert.Equal("Rollout", t.Rows[0]["ContractName"]);
            Assert.Equal(1L, t.Rows[0]["rlcnt"]);
            Assert.Equal(0L, t.Rows[0]["ascnt"]);
            Assert.Empty(Table("SELECT * FROM fn_GetWorkAssignments('" + company + "','Yes') a").Rows);
        }

        void Exec(string sql, params DbParameter[] ps)
        {
            using (var c = db.Open()) { var cmd = c.CreateCommand(); cmd.CommandText = sql; foreach (var p in ps) cmd.Parameters.Add(p); cmd.ExecuteNonQuery(); }
        }

        object Scalar(string sql)
        {
            using (var c = db.Open()) { var cmd = c.CreateCommand(); cmd.CommandText = sql; return cmd.ExecuteScalar(); }
        }

        DataTable Table(string sql)
        {
            using (var c = db.Open())
            {
                var cmd = c.CreateCommand(); cmd.CommandText = sql;
                var t = new DataTable();
                using (var r = cmd.ExecuteReader()) t.Load(r);
                return t;
            }
        }
    }
}
