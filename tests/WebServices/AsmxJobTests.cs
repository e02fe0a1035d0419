/*
 * Calls the ASMX services AdminStudioWebSvc and AttributeBridge in-process inside a test web
 * request. Each service's operations are first compared with what its WSDL description would
 * publish. Each result is then checked directly against the database through Scalar and Exec. The
 * project tests drive CreateProject through XML strings built by ProjectXml and follow a project
 * until IsProjectComplete reports it done.
 */
using System;
using System.Data;
using System.Linq;
using ASDataService;
using ASInterfaceBridge;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.WebServices
{
    /// <summary>The ASMX services AdminStudioWebSvc and AttributeBridge, called as ASP.NET calls them inside a request,
    /// over the AdminStudio catalog rows of db/seed-asmx.sql (template 1 with tasks 1..3).</summary>
    [Collection("Database")]
    public class AsmxJobTests : InWebRequest
    {
        /// <summary>
        /// The database fixture is handed to InWebRequest, which provides the request context the
        /// services run in.
        /// </summary>
        public AsmxJobTests(DatabaseFixture db) : base(db) { }

        /// <summary>The web methods a service describes, as its ?wsdl page shows them.</summary>
        static string[] Operations(Type service)
        {
            var reflector = new System.Web.Services.Description.ServiceDescriptionReflector();
            // The URL only sets the address written into the description; nothing is requested
            // from it.
            reflector.Reflect(service, "http://localhost/" + service.Name + ".asmx");
            // An operation can appear under more than one port type, so the names are
            // de-duplicated.
            return reflector.ServiceDescriptions.Cast<System.Web.Services.Description.ServiceDescription>()
                .SelectMany(d => d.PortTypes.Cast<System.Web.Services.Description.PortType>())
                .SelectMany(p => p.Operations.Cast<System.Web.Services.Description.Operation>()).Select(o => o.Name).Distinct().ToArray();
        }

        /// <summary>
        /// For example, ProjectXml("a", "b") gives
        /// "&lt;NewProject&gt;&lt;WorkflowID&gt;1&lt;/WorkflowID&gt;&lt;AppGUID&gt;a&lt;/AppGUID&gt;&lt;WFMajorItemGUID&gt;b&lt;/WFMajorItemGUID&gt;&lt;/NewProject&gt;".
        /// The extra elements go just before the closing tag.
        /// </summary>
        static string ProjectXml(string app, string major, string extra = "") =>
            "<NewProject><WorkflowID>1</WorkflowID><AppGUID>" + app + "</AppGUID><WFMajorItemGUID>" + major + "</WFMajorItemGUID>" + extra + "</NewProject>";

        [Fact]
        public void I6_AdminStudioWebSvc_CatalogQueriesAndProjectLifecycle()
        {
            string[] ops = Operations(typeof(AdminStudioWebSvc));
            // Contains allows the service to publish further operations besides these nine.
            foreach (string op in new[] { "GetEASchema", "RegisterApplicationWithAS", "GetVersion", "IsASInstalled", "GetWorkflowList", "GetProjectList", "GetWorkflowDetails", "CreateProject", "IsProjectComplete" })
                Assert.Contains(op, ops);
            var svc = new AdminStudioWebSvc();
            Assert.Equal("22.0", svc.GetVersion());
            Assert.True(svc.IsASInstalled());
            Assert.Equal(new[] { "Business Owner", "License File", "Deployment Ring" }, svc.GetEASchema().Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            Assert.Contains(svc.GetWorkflowList().Tables[0].Rows.Cast<DataRow>(), r => r["Name"].ToString() == "Standard Packaging");
            DataSet details = svc.GetWorkflowDetails(1);
            // The workflow details must come back as four tables, in this order.
            Assert.Equal(new[] { "Templates", "TemplateTasks", "CommandLines", "TemplateWorkflow" }, details.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(3, details.Tables["TemplateTasks"].Rows.Count);
            Assert.Equal("Repackager.exe \"%SourcePackage%\"", details.Tables["CommandLines"].Rows[0]["CommandLine"]);

            string app = NewApplication("AS Project App");
            Assert.True(svc.RegisterApplicationWithAS(app, "AS Project App", "1.0", "<App Owner='O''Neil'/>"));
            Assert.Equal("<App Owner='O''Neil'/>", Scalar("SELECT AMSAppOtherDetails FROM asAMSAppRegistrations WHERE AMSAppGUID = '" + app + "'"));

            string major = Guid.NewGuid().ToString();
            int project = svc.CreateProject(ProjectXml(app, major, "<UserName>packager</UserName>"));
            // A positive value is a new WorkflowID; failures return -1, as the next test checks.
            Assert.True(project > 0);
            DataRow row = svc.GetProjectList().Tables[0].Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["WorkflowID"]) == project);
            Assert.StartsWith("[", row["Name"].ToString());
            Assert.Contains("AS Project App-Standard Packaging", row["Name"].ToString());
            Assert.Equal("packager", row["UserName"]);
            // One task row is expected for each of the template's three tasks, all starting with
            // Status 0.
            Assert.Equal(3L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM wftblWorkflowTasks WHERE Status = 0 AND WorkflowID = " + project)));
            Assert.False(svc.IsProjectComplete(project));
            // Once all the project's tasks are set to Status 1, IsProjectComplete reports true.
            Exec("UPDATE wftblWorkflowTasks SET Status = 1 WHERE WorkflowID = " + project);
            Assert.True(svc.IsProjectComplete(project));
        }

        [Fact]
        public void CreateProject_RefusesMalformedOrIncompleteXmlAndReturnsTheExistingProjectOfAPhase()
        {
            var svc = new AdminStudioWebSvc();
            string app = NewApplication("AS Rules App"), major = Guid.NewGuid().ToString();
            // The first XML is malformed because NewProject is never closed; the second is
            // well-formed but lacks WFMajorItemGUID. Both return -1.
            Assert.Equal(-1, svc.CreateProject("<NewProject><WorkflowID>1</WorkflowID>"));
            Assert.Equal(-1, svc.CreateProject("<NewProject><WorkflowID>1</WorkflowID><AppGUID>" + app + "</AppGUID></NewProject>"));

            int project = svc.CreateProject(ProjectXml(app, major, "<ProjectName>Repackage it</ProjectName><ProjectDesc>By hand</ProjectDesc>"));
            // Repeating the same application and major item returns the existing project. A new
            // major item creates another project, and only one project row is ever stored per
            // major item.
            Assert.Equal(project, svc.CreateProject(ProjectXml(app, major)));
            Assert.NotEqual(project, svc.CreateProject(ProjectXml(app, Guid.NewGuid().ToString())));
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM asAMSWorkflowProjects WHERE AMSWFMjrItemGUID_ = '" + major + "'")));
            // ProjectDesc becomes the Description. With no UserName element, a default user name
            // is stored.
            Assert.Equal("By hand|admin@provider.example", Scalar("SELECT CONCAT(Description, '|', UserName) FROM wftblUserWorkflows WHERE WorkflowID = " + project));
            // A given ProjectName replaces the default text after the bracketed prefix.
            Assert.EndsWith("] Repackage it", Scalar("SELECT Name FROM wftblUserWorkflows WHERE WorkflowID = " + project).ToString());
        }

        [Fact]
        public void I7_AttributeBridge_MakesEADataGroupAndListsWorkflows()
        {
            Assert.Equal(new[] { "CreateDataFromAS", "GetASWorkflowList", "GetAdminStudioVersion", "IsAdminStudioAvailable" },
                Operations(typeof(AttributeBridge)).OrderBy(o => o, StringComparer.Ordinal).ToArray());
            var bridge = new AttributeBridge();
            Assert.Equal("22.0", bridge.GetAdminStudioVersion());
            Assert.True(bridge.IsAdminStudioAvailable());
            // Each workflow is listed as "id~name|".
            Assert.Contains("1~Standard Packaging|", bridge.GetASWorkflowList());

            // The template belongs to the contract of the shared test project.
            string template = Scalar("SELECT TemplateID FROM AMS_Contracts WHERE ContractID = '" + Project + "'").ToString();
            string major = bridge.CreateDataFromAS(template, 90);
            // "-1" is the failure result, so any other value is the new major item's id.
            Assert.NotEqual("-1", major);
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT DataMinorCnt FROM AMS_DataMajorItemTpl WHERE DataMajorItemID = '" + major + "'")));
            // The three minor items must come back in sort order with these data types, each
            // followed by its text in the next assertion.
            Assert.Equal("1,7,3", Scalar("SELECT GROUP_CONCAT(DataType ORDER BY SortOrder) FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = '" + major + "'"));
            Assert.Equal("Pilot,Broad,Critical", Scalar("SELECT GROUP_CONCAT(t.MinorItemText ORDER BY t.SortOrder) FROM AMS_DataMinorItemTextTpl t "
                + "JOIN AMS_DataMinorItemTpl m ON m.DataMinorItemID = t.DataMinorItemID WHERE m.DataMajorItemID = '" + major + "'"));
        }
    }
}
