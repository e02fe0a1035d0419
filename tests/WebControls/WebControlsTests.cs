/*
 * Checks the WFM UI helpers by rendering them through ViewHarness and matching the output with
 * exact strings and regular expressions. Partial views show up in that output as their bracketed
 * names. The grid, field, tree, button, dialog and file manager tests each build a fresh harness
 * around their own model. The resource test places the resources assembly in the harness's bin
 * folder. The nav bar tests load the web application's NavBar.xml together with an extension file
 * that is validated against NavBar.xsd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using WFM.CommonHelper.Helperclasses;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using WFM.WebControls;
using Xunit;

namespace WFMWebUI
{
    /// <summary>Names the root namespace of the web UI's view resources (WfmWebViewBase's TResource).</summary>
    public sealed class TestViewResources { }
}

namespace WFM.Tests.WebControls
{
    /// <summary>
    /// Parallel runs are turned off because each harness changes HttpContext.Current, app-domain
    /// data and the global view engines, and two harnesses at once would overwrite each other.
    /// </summary>
    [CollectionDefinition("WebControls", DisableParallelization = true)]
    public class WebControlsCollection { }

    [Collection("WebControls")]
    public class WebControlsTests
    {
        /// <summary>
        /// Returns the data-field values of the header cells in document order, comma-joined. Two
        /// headers give, for example, "Subject,CreatedOn"; a page with none gives "".
        /// </summary>
        static string Headers(string html)
        {
            return string.Join(",", Regex.Matches(html, "<th data-field=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void W1_Grid_ColumnsFromModelAttributesLinkColumnAndSortAndPageLinks()
        {
            // The older row is listed first, so the order checked later can only come from the
            // grid's own sorting.
            Guid older = Guid.NewGuid(), newer = Guid.NewGuid();
            var rows = new List<UserNotificationsList>
            {
                new UserNotificationsList { MessageID = older, Subject = "old", SentBy = "ann", CreatedOn = new DateTime(2020, 1, 1) },
                new UserNotificationsList { MessageID = newer, Subject = "new", SentBy = "bob", CreatedOn = new DateTime(2021, 1, 1) },
            };
            string html;
            using (var view = new ViewHarness<List<UserNotificationsList>>(rows))
                html = view.Render(ui => ui.WFMGrid(rows, persistFilter: false));

            // Internal (PersonID...) and optional (MessageStatus) fields are hidden, the key column (MessageID) keys the rows.
            Assert.Equal("Subject,CreatedOn,Message,SentBy", Headers(html));
            Assert.Contains("<th data-field=\"CreatedOn\" data-sort=\"desc\">", html);
            // The newer row's key must come before the older one's, which is the reverse of the
            // list order.
            Assert.True(html.IndexOf("data-key=\"" + newer + "\"") < html.IndexOf("data-key=\"" + older + "\""), "sorted by CreatedOn, newest first");
            Assert.Contains("[Templates/ShowNotification]", html);
            Assert.Contains("[GridOptions]", html);

            // a link column links to its action with the row's id
            Guid id = Guid.NewGuid();
            var companies = new List<CompanyList> { new CompanyList { Company = "ACME", CompanyID = id, CRMID = "C1" } };
            using (var view = new ViewHarness<List<CompanyList>>(companies))
                html = view.Render(ui => ui.WFMBindGrid(companies, showTitlePanel: false, persistFilter: false, setExportGrid: false));

            // The link column uses the Default route: /Company/Edit/{CompanyID}, with the Company
            // text as the link.
            Assert.Contains("<a href=\"/Company/Edit/" + id + "\">ACME</a>", html);
            // The id column feeds the link, but it gets no header of its own.
            Assert.DoesNotContain("data-field=\"CompanyID\"", html);

            // the header and pager links sort and page it: 13 values named S99 (id 1) down to S87 (id 13); ten rows a page
            var statuses = Enumerable.Range(1, 13).Select(i => new WorkflowStatusList { StatusId = i, StatusName = "S" + (100 - i), Status = "Active" }).ToList();
            // Each page gets its own harness, because the query string is fixed when the request
            // is built.
            Func<string, string> page = query => { using (var view = new ViewHarness<List<WorkflowStatusList>>(statuses, query)) return view.Render(ui => ui.WFMGrid(statuses, persistFilter: false)); };
            // Returns the HTML-decoded query string of the first /Test/Index link that follows the
            // pattern, turning "&amp;" into "&". It returns "" if there is no match.
            Func<string, string, string> link = (h, pattern) => System.Web.HttpUtility.HtmlDecode(Regex.Match(h, pattern + " href=\"/Test/Index\\?([^\"]*)\"").Groups[1].Value);
            // Reads the row ids from the edit links, in the order they are rendered.
            Func<string, string> ids = h => string.Join(",", Regex.Matches(h, "/WorkflowStatus/Edit/(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));

            string first = page("");
            // With no query, the first ten rows appear in StatusId order.
            Assert.Equal("1,2,3,4,5,6,7,8,9,10", ids(first));
            string sorted = page(link(first, "<th data-field=\"StatusName\"><a"));
            // Sorting by name ascending runs S87 (id 13) up to S99 (id 1), so the first page holds
            // ids 13 down to 4.
            Assert.Equal("13,12,11,10,9,8,7,6,5,4", ids(sorted));
            // The link after the bold current page leads to page 2. Its 13 − 10 = 3 rows are S97,
            // S98 and S99, which are ids 3, 2 and 1.
            Assert.Equal("3,2,1", ids(page(link(sorted, "</b><a class=\"page\""))));   // the last page, still by name
        }

        [Fact]
        public void W3_FieldOfARequiredPropertyRendersMarkedLabelAndEditor()
        {
            var model = new CompanyEditModel { Company = "ACME", CRMID = "C1" };
            string required, optional;
            using (var view = new ViewHarness<CompanyEditModel>(model)) required = view.Render(ui => ui.Field("Company"));
            using (var view = new ViewHarness<CompanyEditModel>(model)) optional = view.Render(ui => ui.Field("CRMID"));

            // The required Company property gets the asterisk span ahead of a label that shows its
            // display name. CRMID has no asterisk.
            Assert.StartsWith("<span class='wfmmanditoryfield-symbol'>*</span><label for=\"Company\">Company/Business Unit Name</label>:", required);
            Assert.Matches("<input [^>]*name=\"Company\"[^>]*value=\"ACME\"", required);
            Assert.StartsWith("<label for=\"CRMID\">Company ID</label>:", optional);

            // WFMFieldsfor must render one FieldHelper partial for each public property of the
            // model.
            using (var view = new ViewHarness<CompanyEditModel>(model))
                Assert.Equal(typeof(CompanyEditModel).GetProperties().Length, Regex.Matches(view.Render(ui => ui.WFMFieldsfor()), "\\[FieldHelper\\]").Count);
        }

        /// <summary>
        /// Execute is left empty because the test only uses the view's resource lookup, not its
        /// rendering.
        /// </summary>
        class IssueEditView : WfmWebViewBase<object, WFMWebUI.TestViewResources>
        {
            public override void Execute() { }
        }

        [Fact]
        public void W8_ViewFindsItsStringsInWFMWebUIResourcesByItsPath()
        {
            using (var harness = new ViewHarness<object>(null))
            {
                // Copies the assembly that holds the IssueEdit resources into the harness
                // application's bin folder under the name WFMWebUI.Resources.dll, overwriting any
                // earlier copy.
                File.Copy(typeof(WFMWebUI.Resources.Issues.IssueEdit).Assembly.Location, Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "bin", "WFMWebUI.Resources.dll"), true);
                // This virtual path under Views/Issues is the path the test expects the view's
                // strings to be found by.
                var view = new IssueEditView { VirtualPath = "~/Views/Issues/IssueEdit.cshtml", ViewContext = harness.ViewContext, ViewData = new ViewDataDictionary<object>() };
                view.InitHelpers();
                view.PushContextData();

                Assert.Equal("Edit Issue", view.GetResourceString("Header_Text"));
                Assert.Equal("Actions/Notes", view.GetResourceString("Response"));       // a model property's name: "Model_Response"
                Assert.Equal("NoSuchText", view.GetResourceString("NoSuchText"));         // unlocalized: the name itself
            }
        }

        [Fact]
        public void W2_TreeListNestsNodesUnderTheirParentKey()
        {
            // The child row comes before its parent in the list, so nesting has to come from the
            // Parent key and not from list order.
            var rows = new List<RolesItemList>
            {
                new RolesItemList { ID = "2", Parent = "1", Description = "Companies", TaskName = "t2" },
                new RolesItemList { ID = "1", Parent = null, Description = "Administration", TaskName = "t1" },
            };
            string html;
            using (var view = new ViewHarness<List<RolesItemList>>(rows))
                html = view.Render(ui => ui.WFMTreeList(rows));

            // The parent's item must contain a nested list whose item carries key "2" and the text
            // "Companies".
            Assert.Matches("data-key=\"1\"[^>]*><span class=\"cell\">Administration</span><ul[^>]*><li[^>]*data-key=\"2\"[^>]*><span class=\"cell\">Companies</span>", html);
            Assert.DoesNotContain("t1", html);                                        // internal field
        }

        /// <summary>
        /// Edit requires the Administrator role. The harness request has no user, so a button that
        /// targets this action is left out.
        /// </summary>
        public class SecuredController : Controller
        {
            [Authorize(Roles = "Administrator")]
            public ActionResult Edit() { return null; }
        }

        [Fact]
        public void W4_ActionButtonNavigatesAndIsLeftOutWithoutAccess()
        {
            string open, secured, submit;
            using (var view = new ViewHarness<object>(null))
            {
                open = view.Render(ui => ui.PrimaryActionButton("open", "Open", "Edit", "Company"));
                secured = view.Render(ui => ui.PrimaryActionButton("edit", "Edit", "Edit", "Secured"));
                // the current action's controller is looked for among the loaded assemblies, System.Web.Helpers among them
                submit = view.Render(ui => new System.Web.HtmlString(ui.PrimarySubmitButton("submit", "Submit") + "" + ui.PrimarySubmitSaveButton("save", "Save") + ui.CancelButton("cancel", "Cancel", "Index")));
            }

            // The apostrophes in the onclick script are HTML-encoded as &#39;.
            Assert.Equal("<button class=\"default\" id=\"open\" name=\"open\" onclick=\"javascript: UtilCore.navigateTo(&#39;/Company/Edit&#39;);\" type=\"button\">Open</button>", open);
            Assert.Equal("", secured);                                               // no logged-in user with the role
            // Cancel is given only the "Index" action, so it resolves against the current Test
            // controller, and the Default route shortens the URL to "/Test".
            Assert.Equal("<input class=\"default\" id=\"submit\" name=\"submit\" type=\"submit\" value=\"Submit\" /><input class=\"btn md default\" id=\"save\" name=\"save\" type=\"submit\" value=\"Save\" />"
                + "<button class=\"btn md\" id=\"cancel\" name=\"cancel\" onclick=\"javascript: UtilCore.navigateTo(&#39;/Test&#39;);\" type=\"button\">Cancel</button>", submit);
        }

        [Fact]
        public void W5_ConfirmDialogIsAHiddenModalPopupAroundItsPartial()
        {
            string html;
            using (var view = new ViewHarness<object>(null))
                html = view.Render(ui => ui.ConfirmDialog("remove", "Remove", "Sure?"));

            // The popup is hidden (display:none), fixed at 300px wide, and wraps the
            // Dialogs/ConfirmDialog partial, with the id "remove_remove" for the name "remove".
            Assert.Matches("<div class=\"dialog dialog-confirm dxpc\"[^>]*data-modal=\"true\"[^>]*id=\"remove_remove\" style=\"display:none;width:300px\"><div class=\"dialog-frame\">\\[Dialogs/ConfirmDialog\\]</div></div>", html);
        }

        [Fact]
        public void W7_FileManagerListsTheFolder()
        {
            // A unique temporary folder holding one subfolder and one 5-byte file.
            string folder = Path.Combine(Path.GetTempPath(), "wfm-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Drafts"));
            File.WriteAllText(Path.Combine(folder, "setup.msi"), "12345");
            string html;
            using (var view = new ViewHarness<object>(null))
                html = view.Render(ui => ui.WFMFileManager(folder));

            // The folder comes before the file, and the file's data-size is its byte count, 5.
            Assert.Contains("<ul class=\"dxfm-files\"><li class=\"folder\">Drafts</li><li class=\"file\" data-size=\"5\">setup.msi</li></ul>", html);
            Assert.Contains("data-command=\"delete\"", html);
            Assert.Contains("<input type=\"file\" name=\"FileManager_Upload\" multiple=\"multiple\" />", html);
        }

        static readonly string Xsd = Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb", "NavExtension", "NavBar.xsd");
        static readonly string NavXml = Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb", "App_Data", "NavBar.xml");

        /// <summary>
        /// Writes the XML to a new temporary file and returns its path. The file is not deleted.
        /// </summary>
        static string TempXml(string xml) { string p = Path.GetTempFileName(); File.WriteAllText(p, xml); return p; }

        [Fact]
        public void W6_NavBarIsDrawnFromNavBarXmlWithItsValidExtension()
        {
            // The extension's "home" entry is expected to join the Home group from NavBar.xml,
            // with Docs after the existing Start item.
            string ext = TempXml("<WFM.Nav><Main><Name>home</Name><SubItem><Name>Docs</Name><Url>/docs</Url></SubItem></Main></WFM.Nav>");
            var loader = new NavExtension(NavXml, ext, Xsd);

            // On failure, the validation errors become the assertion message.
            Assert.True(loader.IsValid(), loader.ValidationErrors);
            string html = loader.GetNavBar().GetNavBar(null, new UserAccessPermissions(null)).ToHtmlString();
            Assert.Contains("<span class=\"nav-group-name\">Home</span><ul class=\"nav-sub\"><li><a href=\"/Home/Index\">Start</a></li><li><a href=\"/docs\">Docs</a></li></ul>", html);
            // This link comes from NavBar.xml itself, not from the extension.
            Assert.Contains("<a href=\"/WebControlsExample/Index\">Example</a>", html);
        }

        [Fact]
        public void NavBar_RefusesAnExtensionFailingTheSchemaAndEntriesWithoutTheirPermission()
        {
            // Title is not an element the schema allows in Main, so validation fails and the error
            // names it.
            string ext = TempXml("<WFM.Nav><Main><Title>Extra</Title></Main></WFM.Nav>");
            var loader = new NavExtension(NavXml, ext, Xsd);

            Assert.False(loader.IsValid());
            Assert.Contains("Title", loader.ValidationErrors);

            // The user holds only the Company_View permission.
            var user = new WFMUser { UserPermissions = new[] { new KeyValuePair<int, string>(101, "Company_View") } };
            var nav = new WFMNav { Main = { new WFMNavMain { Name = "Admin", SubItem = {
                new WFMNavItem { Name = "Companies", Url = "/c", Permission = "Company_View" },
                new WFMNavItem { Name = "Roles", Url = "/r", Permission = "Role_View" } } } } };

            // The Roles entry needs Role_View, which this user lacks, so only Companies is
            // rendered.
            string html = nav.GetNavBar(null, new UserAccessPermissions(user)).ToHtmlString();
            Assert.Contains(">Companies<", html);
            Assert.DoesNotContain(">Roles<", html);
        }
    }
}
