using System;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSWebApplication;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.DataLayer
{
    [Collection("Database")]
    public class CopyTemplateTests
    {
        const string Admin = "00000000-0000-0000-0000-000000000003";
        readonly DBProvider db;
        public CopyTemplateTests(DatabaseFixture fixture) { db = DbProviderFactory.Create(WebTrace.Instance); }

        [Fact]
        public void T5_CopyTemplate_GivesNewIdsAndKeepsLinks()
        {
            string tpl = Guid.NewGuid().ToString(), p1 = Guid.NewGuid().ToString(), p2 = Guid.NewGuid().ToString(), step = Guid.NewGuid().ToString();
            Exec("INSERT INTO AMS_Templates (TemplateID, TemplateName, SCompanyID, IsGlobal) VALUES ('{0}', 'Source', '00000000-0000-0000-0000-000000000001', 1)", tpl);
            Exec("INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, SortOrder, NextItemID) VALUES ('{0}', '{1}', 'Phase 1', 1, '{2}')", p1, tpl, p2);
            Exec("INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, SortOrder, PreviousItemID) VALUES ('{0}', '{1}', 'Phase 2', 2, '{2}')", p2, tpl, p1);
            Exec("INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, SortOrder) VALUES ('{0}', '{1}', 'Step', 1)", step, p2);

            string copy = AMS_TEMPLATE.CopyTemplate(tpl, "Copy of 'Source'", db, Admin);

            Assert.NotEqual(tpl, copy, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("Copy of 'Source'", Scalar("SELECT TemplateName FROM AMS_Templates WHERE TemplateID = '{0}'", copy));
            string newP1 = Scalar("SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = '{0}' AND SortOrder = 1", copy);
            string newP2 = Scalar("SELECT NextItemID FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '{0}'", newP1);
            Assert.NotEqual(p2, newP2, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(newP1, Scalar("SELECT PreviousItemID FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '{0}'", newP2), StringComparer.OrdinalIgnoreCase);
            Assert.Equal("Step", Scalar("SELECT WFMinorItemDesc FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '{0}'", newP2));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '{0}'", p2));

            Assert.Equal(Guid.Empty.ToString(), AMS_TEMPLATE.CopyTemplate(Guid.NewGuid().ToString(), "none", db, Admin));
        }

        void Exec(string sql, params object[] args) { db.ExecuteNonQuery(CommandType.Text, string.Format(sql, args)); }
        string Scalar(string sql, params object[] args) { return Convert.ToString(db.ExecuteScalar(CommandType.Text, string.Format(sql, args))); }
    }
}
