using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Xml.Linq;
using AdminStudio.Trace;
using Autofac.Integration.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Stubs.Smtp;
using Xunit;

namespace WFM.Tests.Infrastructure
{
    /// <summary>The web application as its start joins it, on the test database: the services of WFMWeb.ContainerConfig (one IBLogic per
    /// web request), web requests whose session begins with Global.asax's Session_Start, the settings of WFMWeb/Web.config, and the seeded
    /// administrator, system company and request (db/seed*.sql).</summary>
    public static class TestHost
    {
        /// <summary>
        /// These are fixed ids of rows inserted by the seed scripts.
        /// </summary>
        public const string SystemCompanyID = "00000000-0000-0000-0000-000000000001", AdminRoleID = "00000000-0000-0000-0000-000000000002",
            AdminID = "00000000-0000-0000-0000-000000000003", Customer = "00000003-0000-0000-0000-000000000001", Project = "00000003-0000-0000-0000-000000000002",
            Phase = "00000002-0000-0000-0000-000000000020", Step1 = "00000002-0000-0000-0000-000000000021", NameItem = "00000002-0000-0000-0000-000000000011";
        /// <summary>The web application's settings the services read (the test process does not read WFMWeb/Web.config): LdapUtil's
        /// display name attribute, the step mail templates (seeded by db/seed-workflow.sql).</summary>
        static readonly string[] Settings = { "GetDisplayName", "WFAdvancedTemplate", "WFRollbackTemplate", "WFCompletedTemplate", "WFStepEditTemplate" };
        /// <summary>
        /// Read once, when TestHost is first used. ToDictionary throws on a repeated key, so each
        /// appSettings key may appear only once.
        /// </summary>
        static readonly Dictionary<string, string> WebConfig = XDocument.Load(Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb", "Web.config")).Root
            .Element("appSettings").Elements("add").ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
        static DatabaseFixture s_db;

        /// <summary>Mono's HttpRuntime, first touched by WebTrace, swaps in the web configuration and so drops the connection string the
        /// fixture set in memory: touch it first, then point DefaultConnectionString again. The container is built once, as the start does.</summary>
        public static void Use(DatabaseFixture db)
        {
            WebTrace t = WebTrace.Instance;
            DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
            SetWebSettings(Settings);
            // Settings are reapplied on every call, since each test class calls Use. The container
            // is built again only for a different fixture instance.
            if (s_db == db) return;
            DependencyResolver.SetResolver(new AutofacDependencyResolver(WFMWeb.ContainerConfig.BuildContainer()));
            s_db = db;
        }

        /// <summary>The signed-in administrator of the system (service) company, holding every UI permission.</summary>
        public static WFMUser Admin => new WFMUser
        {
            PersonID = AdminID, CompanyId = SystemCompanyID, ServicerCompanyID = SystemCompanyID, CompanyName = "AMS_SYSTEM", UserName = "admin",
            IsServicerCompanyUser = true, ClientOffset = "0", UserRoles = new[] { AdminRoleID },
            UserPermissions = Enum.GetValues(typeof(WFMEnums.WFM_UI_Permission)).Cast<WFMEnums.WFM_UI_Permission>().Distinct()
                .Select(p => new KeyValuePair<int, string>((int)p, p.ToString())).ToList()
        };

        /// <summary>A new request's IBLogic.</summary>
        public static IBLogic NewRequest()
        {
            // Ending the current lifetime scope makes the next resolve open a new one, so each
            // call gets its own IBLogic and its own services.
            AutofacDependencyResolver.Current.EndRequestLifetimeScope();
            return DependencyResolver.Current.GetService<IBLogic>();
        }

        /// <summary>A service of a new request, acting for the given user (default: the administrator), as the controllers set it.</summary>
        public static T Service<T>(Func<IBLogic, T> pick, WFMUser user = null) where T : ILogicService
        {
            T svc = pick(NewRequest());
            // The user is set on every new service; none is shared between calls.
            svc.CurrentUser = user ?? Admin;
            return svc;
        }

        /// <summary>A name no other test of the shared database uses.</summary>
        public static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>A new request (default: on the seeded customer project), made by WorkFlowService.AddInternalWorkFlow.</summary>
        public static string NewApplication(string name = null, string project = Project)
        {
            string id = Service(l => l.Workflows).AddInternalWorkFlow(new WorkFlow { Name = name ?? Unique("Req"), ProjectID = project }, Admin);
            Assert.False(string.IsNullOrEmpty(id));
            return id;
        }

        /// <summary>A new template, made as the templates page makes it.</summary>
        public static string NewTemplate(string name)
        {
            ITemplate svc = Service(l => l.TemplateService);
            // Guid.Empty with Add yields the blank add form.
            TemplateMain t = svc.GetTemplateForEdit(Guid.Empty.ToString(), WFMEnums.ModelAction.Add).Template;
            t.TemplateName = Unique(name);
            return svc.InsertTemplate(t).TemplateID;
        }

        /// <summary>What a request runs on: an active template (a data group with one element; a work phase with the data entry
        /// step and one normal or approval step) and a project using it, all made through the services as the administration pages make them.</summary>
        public sealed class Flow { public string TemplateId, GroupId, ElementId, PhaseId, DataStepId, WorkStepId, ProjectId, ProjectName; }

        /// <summary>
        /// Order: template, data group, element, phase, steps. The template is set Active only once
        /// these exist, and the project is made last because it refers to the template.
        /// </summary>
        public static Flow NewFlow(string name, string approvalListId = null)
        {
            var f = new Flow();
            ITemplate t = Service(l => l.TemplateService);
            f.TemplateId = NewTemplate(name);
            TemplateDataMajorItem group = t.GetTemplateDataGroup(f.TemplateId, WFMEnums.ModelAction.Add);
            group.DataMajorItemName = "Package";
            group.DataMajorItemType = WFMEnums.TemplateDataGroupType.WFM;
            f.GroupId = t.InsertDataGroup(group).DataMajorItemID;
            TemplateDataMiniorItem element = t.GetTemplateDataElement(f.GroupId, f.TemplateId, WFMEnums.ModelAction.Add);
            element.DataMinorItemDesc = element.DataMinorItemInternalDesc = "Package Name";
            element.DataType = WFMEnums.TemplateElementType.TextEntryBox;
            f.ElementId = t.InsertDataElement(element).DataMinorItemID;

            TemplatePhase phase = t.GetTemplatePhase(f.TemplateId, WFMEnums.ModelAction.Add);
            phase.WFMajorItemName = "Packaging";
            phase.WFMajorItemType = WFMEnums.WFMajorItemType.WorkPhase;
            phase.NextItemID = phase.BranchToList.First().Value;   // the form's default: no branch
            f.PhaseId = t.InsertTemplatePhase(phase).WFMajorItemID;
            // The first step added is the data entry step. The second is a normal step, or an
            // approval step when a list id is given.
            TemplateStep step = t.GetTemplateStepItem(f.PhaseId, f.TemplateId, WFMEnums.ModelAction.Add, null);
            step.WFMinorItemDesc = "Enter package data";
            f.DataStepId = t.InsertTemplateStep(step).WFMinorItemID;
            step = t.GetTemplateStepItem(f.PhaseId, f.TemplateId, WFMEnums.ModelAction.Add, null);
            step.WFMinorItemDesc = "Build package";
            if (approvalListId != null)
            {
                step.WFMinorItemDesc = "Approve package";
                step.StepType = WFMEnums.WFMinorStepType.Approval;
                step.ApprovalListId = approvalListId;
            }
            f.WorkStepId = t.InsertTemplateStep(step).WFMinorItemID;

            TemplateMain main = t.GetTemplateForEdit(f.TemplateId, WFMEnums.ModelAction.Edit).Template;
            main.Status = WFMEnums.TemplateStatus.Active;
            t.UpdateTemplate(main);

            IProjectService p = Service(l => l.ProjectServices);
            // A null project id gives the add form for the company.
            ProjectEditModel project = p.GetProjectForEdit(null, SystemCompanyID, true);
            project.ProjectName = f.ProjectName = Unique(name + " project");
            project.CompanyId = new Guid(SystemCompanyID);
            project.TemplateId = new Guid(f.TemplateId);
            Assert.True(p.Save(project, SystemCompanyID));
            // The id is read from the model after Save has filled it in.
            f.ProjectId = project.ProjectId;
            return f;
        }

        /// <summary>Adds to the flow's template a dropdown data element "Format" (its id in element) that a branch may depend on, and a phase with one step for each of its choices.</summary>
        public static Dictionary<string, string> Choices(Flow f, out string element)
        {
            ITemplate t = Service(l => l.TemplateService);
            TemplateDataMiniorItem e = t.GetTemplateDataElement(f.GroupId, f.TemplateId, WFMEnums.ModelAction.Add);
            e.DataMinorItemDesc = e.DataMinorItemInternalDesc = "Format";
            (e.DataType, e.IsCondition, e.SelectionList) = (WFMEnums.TemplateElementType.Dropdownlistbox, 1, "AppX\nMSI\nThinApp\nScript");
            element = t.InsertDataElement(e).DataMinorItemID;
            // This maps each choice to the id of the phase made for it; e.g. "MSI" maps to the
            // "MSI work" phase.
            return new[] { "AppX", "MSI", "ThinApp", "Script" }.ToDictionary(c => c, c =>
            {
                TemplatePhase p = t.GetTemplatePhase(f.TemplateId, WFMEnums.ModelAction.Add);
                (p.WFMajorItemName, p.WFMajorItemType, p.NextItemID) = (c + " work", WFMEnums.WFMajorItemType.WorkPhase, p.BranchToList.First().Value);
                string id = t.InsertTemplatePhase(p).WFMajorItemID;
                TemplateStep s = t.GetTemplateStepItem(id, f.TemplateId, WFMEnums.ModelAction.Add, null);
                s.WFMinorItemDesc = "Package " + c;
                t.InsertTemplateStep(s);
                return id;
            });
        }

        /// <summary>Saves a phase as its form posts it: under a name, with a branch on the template's condition sending each choice given to its phase.</summary>
        public static void SaveBranch(string phaseId, string name, IDictionary<string, string> to)
        {
            TemplatePhase p = Service(l => l.TemplateService).GetTemplatePhase(phaseId, WFMEnums.ModelAction.Edit);
            (p.WFMajorItemName, p.nLinkToBranch, p.PhaseConditionId) = (name, 1, p.Conditions.Last().Value);
            // For example, {MSI: id1} is posted as {"MSI":{"WFMajorItemId":"id1"}}. Keys and ids
            // are written in unescaped.
            p.BranchConditions = "{" + string.Join(",", to.Select(c => "\"" + c.Key + "\":{\"WFMajorItemId\":\"" + c.Value + "\"}")) + "}";
            Assert.True(Service(l => l.TemplateService).UpdateTemplatePhase(p));
        }

        /// <summary>Makes the current thread look like a request of a web application in appPath (default: a temp folder): Mono's
        /// configuration then reads web settings without a hosting environment. The session begins as the web application begins
        /// each one (Global.asax Session_Start, called by name as ASP.NET calls it).</summary>
        public static void EnterRequest(string appPath = null)
        {
            // The default folder is shared by all tests and kept between them. The trailing
            // separator marks it as a directory.
            appPath = appPath ?? Path.Combine(Path.GetTempPath(), "wfm-app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(appPath);
            // These AppDomain keys give HttpRuntime the application path and virtual root, so they
            // are set before the context is made.
            AppDomain.CurrentDomain.SetData(".appPath", appPath);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // This is a new in-process session with cookies, id "s" and a 20-minute timeout.
            // Session_Start needs a session on the context.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            SetWebSettings(Settings);   // inside a request Mono reads another (the web application's) configuration
            // Session_Start is non-public, so it is called by reflection on a fresh application
            // instance.
            typeof(WFMWeb.MvcApplication).GetMethod("Session_Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new WFMWeb.MvcApplication(), null);
        }

        public static void LeaveRequest()
        {
            // This undoes only what EnterRequest set; the application folder stays.
            HttpContext.Current = null;
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
        }

        /// <summary>Runs body inside a web request, as a controller would.</summary>
        public static void InRequest(Action body, string appPath = null)
        {
            EnterRequest(appPath);
            try { body(); }
            finally { LeaveRequest(); }
        }

        /// <summary>Sets keys of the running appSettings to the given values, or to the web application's; returns the previous values.</summary>
        static string[] SetWebSettings(string[] keys, string[] values = null)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only once loaded. The flag is cleared on every call because
            // inside a request a different collection is returned.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            // A key that was absent comes back as null. Restoring it later sets it to null but
            // does not remove it.
            string[] previous = keys.Select(k => settings[k]).ToArray();
            for (int i = 0; i < keys.Length; i++)
                settings[keys[i]] = values != null ? values[i] : WebConfig.TryGetValue(keys[i], out string value) ? value : null;
            return previous;
        }

        /// <summary>Runs body with these appSettings as the web application has them.</summary>
        public static void WithWebSettings(Action body, params string[] keys)
        {
            string[] previous = SetWebSettings(keys);
            try { body(); }
            finally { SetWebSettings(keys, previous); }
        }

        /// <summary>Runs body with appSetting FileShareRoot on a fresh share made by fileshare/make-share.sh.</summary>
        public static void WithFileShare(Action<string> body)
        {
            string root = Path.Combine(Path.GetTempPath(), "wfm-share-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The share script must finish before the setting points at the folder.
            System.Diagnostics.Process.Start("sh", "\"" + Path.Combine(DatabaseFixture.RepoRoot(), "fileshare", "make-share.sh") + "\" \"" + root + "\"").WaitForExit();
            string[] keys = { "FileShareRoot" }, previous = SetWebSettings(keys, new[] { root });
            try { body(root); }
            finally
            {
                SetWebSettings(keys, previous);
                Directory.Delete(root, true);
            }
        }

        /// <summary>Runs body as the web application sends mail (its AMSSMTPServer, AMSWebServer and the given appSettings), with the
        /// mail server's stand-in on a free port; returns the mails written.</summary>
        public static string[] Mails(Action body, params string[] keys)
        {
            string pickup = Path.Combine(Path.GetTempPath(), "wfm-pickup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // Only the port is redirected. It is put back in finally, even if the server or body
            // throws.
            var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            int port = section.Network.Port;
            try
            {
                // Port 0 lets the server pick a free port, which is read back through smtp.Port.
                using (var smtp = new PickupSmtpServer(0, pickup))
                {
                    section.Network.Port = smtp.Port;
                    // AMSSMTPServer and AMSWebServer are always added to the caller's keys.
                    WithWebSettings(body, keys.Concat(new[] { "AMSSMTPServer", "AMSWebServer" }).ToArray());
                }
                // The mails are read once the server is disposed; only .eml files are returned.
                return Directory.GetFiles(pickup, "*.eml").Select(File.ReadAllText).ToArray();
            }
            finally
            {
                section.Network.Port = port;
                Directory.Delete(pickup, true);
            }
        }

        /// <summary>
        /// This requires a prior Use, which sets s_db. Each call opens and closes its own
        /// connection.
        /// </summary>
        public static object Scalar(string sql)
        {
            using (var c = s_db.Open())
            using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; return cmd.ExecuteScalar(); }
        }

        public static void Exec(string sql)
        {
            using (var c = s_db.Open())
            using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }
    }

    /// <summary>Tests each of which runs inside a web request of the web application.</summary>
    public abstract class InWebRequest : IDisposable
    {
        protected InWebRequest(DatabaseFixture db)
        {
            // Use comes first: it re-points the connection string after HttpRuntime is touched.
            // EnterRequest then reapplies the settings inside the request's configuration.
            TestHost.Use(db);
            TestHost.EnterRequest();
        }

        public void Dispose() => TestHost.LeaveRequest();
    }
}
