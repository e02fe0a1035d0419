using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Trace;
using Autofac.Integration.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.Workflow
{
    /// <summary>Services as the web application's start joins them (ContainerConfig), one IBLogic per request, acting as the seeded administrator.</summary>
    public abstract class WorkflowTestBase : IDisposable
    {
        protected const string SystemCompanyID = "00000000-0000-0000-0000-000000000001", AdminRoleID = "00000000-0000-0000-0000-000000000002",
            AdminID = "00000000-0000-0000-0000-000000000003";
        protected readonly DatabaseFixture Db;

        protected WorkflowTestBase(DatabaseFixture db)
        {
            Db = db;
            WebTrace t = WebTrace.Instance;   // Mono's HttpRuntime re-reads the configuration on first use
            DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
            DependencyResolver.SetResolver(new AutofacDependencyResolver(WFMWeb.ContainerConfig.BuildContainer()));
            WFM.Tests.SignIn.TestHost.EnterRequest();   // the services run inside a web request (HttpContext: cache, session)
            // the web application's <appSettings> naming the step mail templates (seeded by db/seed-workflow.sql)
            var settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["WFAdvancedTemplate"] = "Workflow Step Advanced";
            settings["WFRollbackTemplate"] = "Workflow Step Rolled Back";
            settings["WFCompletedTemplate"] = "Workflow Step Completed";
            settings["WFStepEditTemplate"] = "Workflow Step Edited";
        }

        public void Dispose() => WFM.Tests.SignIn.TestHost.LeaveRequest();

        protected static WFMUser Admin() => new WFMUser
        {
            PersonID = AdminID, CompanyId = SystemCompanyID, ServicerCompanyID = SystemCompanyID, UserName = "admin", CompanyName = "AMS_SYSTEM",
            IsServicerCompanyUser = true, UserRoles = new[] { AdminRoleID },
            UserPermissions = Enum.GetValues(typeof(WFM.Data.WFMEnums.WFM_UI_Permission)).Cast<int>().Select(p => new System.Collections.Generic.KeyValuePair<int, string>(p, p.ToString())).ToList()
        };

        /// <summary>A new request's IBLogic.</summary>
        protected static IBLogic NewRequest()
        {
            AutofacDependencyResolver.Current.EndRequestLifetimeScope();
            return DependencyResolver.Current.GetService<IBLogic>();
        }

        /// <summary>A service of a new request with the administrator as its current user (as the controllers set it).</summary>
        protected static T Service<T>(Func<IBLogic, T> pick) where T : ILogicService
        {
            T svc = pick(NewRequest());
            svc.CurrentUser = Admin();
            return svc;
        }

        protected static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
    
        /// <summary>What a request runs on: an active template (a data group with one element; a work phase with the data entry
        /// step and one normal or approval step) and a project using it, all made through the services as the administration pages make them.</summary>
        public sealed class Flow { public string TemplateId, GroupId, ElementId, PhaseId, DataStepId, WorkStepId, ProjectId, ProjectName; }

        protected static Flow NewFlow(string name, string approvalListId = null)
        {
            var f = new Flow();
            ITemplate t = Service(l => l.TemplateService);
            f.TemplateId = TemplateTests.NewTemplate(t, name);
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
            ProjectEditModel project = p.GetProjectForEdit(null, SystemCompanyID, true);
            project.ProjectName = f.ProjectName = Unique(name + " project");
            project.CompanyId = new Guid(SystemCompanyID);
            project.TemplateId = new Guid(f.TemplateId);
            Assert.True(p.Save(project, SystemCompanyID));
            f.ProjectId = project.ProjectId;
            return f;
        }
    }
}
