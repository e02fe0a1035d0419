/*
 * Builds the input controls for one application's data-entry form, one control per template item,
 * and writes the user's changes back to storage. BuildEditControl reads a template row and its
 * parent application item, and picks a control by the template's DataType. It fills the control
 * from the stored answer, or on a first build of an unsubmitted, unaccepted record from the
 * template defaults, and stores a ViewState baseline under the control's ID. The change handlers
 * later compare each posted value with that baseline and call UpdateRecord, which passes the value
 * to DataSubmission together with dsApp. Web-service items resolve their method parameters through
 * ResolveWebMethodParameterValue and cache call results in ViewState, and external-database items
 * are checked through CheckExternalDataSource. OnLoad has to run before these paths, since they
 * use the provider and submission helper it creates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using UIFramework;
using AdminStudio;
using AdminStudio.Trace;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using AdminStudio.Workflow;
using AdminStudio.Global;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data;
using AMSBusinessLayer;
using LDAPDirectoryServices;
using System.Collections.Generic;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Globalization;

namespace AMSWebApplication
{
	/// <summary>
	/// Page base that also observes workflow state. This class assigns dsApp only in Update and
	/// never assigns strAppID or dvDataMinorAppItemsByID, so their values come from outside this
	/// class.
	/// </summary>
	public class DataEntryPage : System.Web.UI.Page, IWorkflowObserver
	{
        #region members
        /// <summary>
        /// Application ID that goes into SQL literals, picker-page query strings and upload-button
        /// script arguments, and is passed to DataSubmission in OnLoad.
        /// </summary>
        protected string strAppID;
        /// <summary>
        /// Holds the return value of the last DataSubmission.UpdateRecord call; each call
        /// overwrites it rather than accumulating.
        /// </summary>
        protected bool bIsDirty;
        /// <summary>
        /// Application DataSet handed to DataSubmission and to the permission checks; replaced
        /// whenever the workflow calls Update.
        /// </summary>
        protected DataSet dsApp;

        /// <summary>
        /// Set to true if any of the conditions are changed.
        /// </summary>
        protected bool bIsConditionChanged = false;
        /// <summary>
        /// View searched by UpdateRecord with DataView.Find, which needs the view's Sort set to the
        /// application item ID column so that Find can match sGuid.
        /// </summary>
        protected DataView dvDataMinorAppItemsByID;
        /// <summary>
        /// HTML-encoded less-than sign; EditControlChanged turns each occurrence in posted text
        /// back into "&lt;" before saving, so "a &amp;lt; b" is stored as "a &lt; b".
        /// </summary>
        private string strCustomChar = "&lt;";

        /// <summary>
        /// Provider built in OnLoad; used for configuration queries, the LDAP attribute lookup,
        /// web-service metadata, external-source checks and as the base of DataSubmission.
        /// </summary>
        protected DBProvider m_oDbProvider;
        /// <summary>
        /// Writes single answers into dsApp and storage; created in OnLoad from the provider and
        /// the application ID.
        /// </summary>
        protected DataSubmission dataSubmission;
        #endregion
        /// <summary>
        /// Creates the provider and the submission helper before base.OnLoad raises the Load event,
        /// so Load handlers that build or update controls find both ready. DataSubmission receives
        /// whatever strAppID holds at this moment.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            m_oDbProvider = DbProviderFactory.Create(WebTrace.Instance);
            dataSubmission = new DataSubmission(m_oDbProvider,strAppID);
            base.OnLoad(e);
        }
        /// <summary>
        /// Builds one edit control for template row rv and returns it. sortOrder, n1 and n2 only
        /// shape the control name, e.g. sortOrder "3", n1 2, n2 0 give "EditControl3_2_0", and that
        /// name also keys the ViewState baseline read by the change handlers. bDisabled disables
        /// the control or makes it read-only, and bCancel true leaves change handlers unattached.
        /// The two flags bAppSubmitted and bAppAccepted, together with ViewState, decide whether
        /// defaults are applied and saved. An unknown type, or a failure in the web-service case,
        /// yields a literal text control.
        /// </summary>
        protected Control BuildEditControl(DataRowView rv, int n1, int n2, bool bDisabled, bool bCancel, string strAppItemID, string fieldLabelText, string sortOrder, bool bAppSubmitted, bool bAppAccepted)
        {

            string sValue = "";
            TextBox oTextBox;
            int nCondition;
            Control ctrl = null;
            DataView minorItems;
            // Spliced into the raw HTML of the upload buttons; the surrounding spaces keep the
            // markup valid, giving "<button style=... Disabled onclick=...>" when disabled and a
            // plain space otherwise.
            string strDisabled = " ";

            string controlName = "EditControl" + sortOrder + "_" + n1 + "_" + n2;

            if (bDisabled)
                strDisabled = " Disabled ";

            TraceLog dlog = WebTrace.Instance;
            // DataType is converted from its text form and selects the switch case below; a DBNull
            // becomes "" and Convert.ToInt32 throws a FormatException on it.
            int nDType = Convert.ToInt32("" + rv["DataType"]);
            // Child rows through DataMinorItemTpl_DataMinorItemTextTpl are the option texts;
            // sorting by SortOrder makes index 0 the first option, which text and date types use
            // as their default.
            minorItems = rv.CreateChildView("DataMinorItemTpl_DataMinorItemTextTpl");
            minorItems.Sort = "SortOrder ASC";

            // The parent application item row holds the stored answer (DataText), the ID used as
            // key in every UpdateRecord call, and IsCondition; a value of 1 there turns on
            // postback for the list types.
            DataRow rvAppItem = rv.Row.GetParentRow("ApplicationItem_DataMinorItemTpl");
            nCondition = Convert.ToInt32(rvAppItem["IsCondition"].ToString());

            //Default is the first item in drop down selection...
            string sAppValue = "";
            // DBNull leaves sAppValue empty, and an empty answer is what lets the default logic
            // below run.
            if (!Convert.IsDBNull(rvAppItem["DataText"]))
                sAppValue = Convert.ToString(rvAppItem["DataText"]);

            switch (nDType)
            {
                // Single-line text box. Only when the record is unanswered, unsubmitted and
                // unaccepted and this control has no ViewState baseline yet is the first option
                // text shown and saved as the answer. Defaults are therefore applied on the first
                // build only, and a cleared value is not refilled on a later postback, because the
                // baseline is stored at the end of this method.
                case 1:
                    oTextBox = new TextBox();
                    if (bDisabled)
                        oTextBox.Enabled = false;
                    oTextBox.Columns = 50;
                    oTextBox.MaxLength = 256;
                    // if sAppValue is nothing the tell the control to set itself up with the first default thing found...
                    if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null && minorItems.Count > 0)
                    {
                        sAppValue = minorItems[0]["MinorItemText"].ToString();
                        UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), sAppValue);
                    }
                    // Whitespace-only answers are shown as an empty box.
                    if (sAppValue.Trim().Length <= 0)
                    {
                        oTextBox.Text = "";
                    }
                    else
                    {
                        oTextBox.Text = sAppValue;
                    }
                    // The custom attribute carries the application item ID to EditControlChanged,
                    // which reads it back as the UpdateRecord key.
                    oTextBox.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    // With bCancel set, no handler is attached and edits in this control are never
                    // saved.
                    if (bCancel == false)
                        oTextBox.TextChanged += new EventHandler(EditControlChanged);

                    ctrl = oTextBox;
                    sValue = oTextBox.Text;
                    break;
                // Multi-line variant with the same default rule; unlike the single-line box,
                // disabling makes it read-only instead of disabled.
                case 2:
                    oTextBox = new TextBox();
                    if (bDisabled)
                        oTextBox.ReadOnly = true;
                    else
                        oTextBox.ReadOnly = false;

                    oTextBox.TextMode = TextBoxMode.MultiLine;
                    oTextBox.Columns = 50;
                    oTextBox.Rows = 6;
                    oTextBox.MaxLength = 100;

                    // if sAppValue is nothing the tell the control to set itself up with the first default thing found...
                    if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false && this.ViewState[controlName] == null && minorItems.Count > 0)
                    {
                        sAppValue = minorItems[0]["MinorItemText"].ToString();
                        UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), sAppValue);
                    }
                    if (sAppValue.Trim().Length <= 0)
                    {
                        oTextBox.Text = "";
                    }
                    else
                    {
                        oTextBox.Text = sAppValue;
                    }
                    oTextBox.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        oTextBox.TextChanged += new EventHandler(EditControlChanged);

                    ctrl = oTextBox;
                    sValue = oTextBox.Text;
                    break;
                // Drop-down list. On a first build, the option flagged DefaultItem "1" is selected
                // and saved; otherwise the option whose text equals the stored answer is selected.
                // With IsCondition 1 it posts back on change and also calls the client function
                // ReplaceText.
                case 3:
                    bool bDefaultFound;
                    bDefaultFound = false;
                    DropDownList ddList = new DropDownList();
                    if (bDisabled)
                        ddList.Enabled = false;
                    if (nCondition == 1)
                    {
                        ddList.AutoPostBack = true;
                        ddList.Attributes.Add("OnChange", "ReplaceText();");
                    }
                    // If several options carry the default flag, each one is saved in turn and the
                    // last one stays selected.
                    for (int n=0; n< minorItems.Count; n++)
                    {
                        ListItem li = new ListItem();
                        li.Text = minorItems[n]["MinorItemText"].ToString();
                        ddList.Items.Add(li);
                        if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                        {
                            if (minorItems[n]["DefaultItem"] != null && minorItems[n]["DefaultItem"].ToString() == "1")
                            {
                                ddList.SelectedIndex = n;
                                bDefaultFound = true;
                                UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), minorItems[n]["MinorItemText"].ToString());
                            }
                        }
                        else
                        {
                            if (li.Text == sAppValue)
                            {
                                ddList.SelectedIndex = n;
                                bDefaultFound = true;
                            }
                        }
                   }
                    // Without a match, a blank entry is put at index 0 and the real options shift
                    // down by one; the list then starts on that blank entry, so sValue becomes ""
                    // below.
                    if (bDefaultFound == false)
                    {
                        ddList.Items.Insert(0,"");
                    }
                    ddList.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        ddList.SelectedIndexChanged += new EventHandler(EditControlChanged);

                    ctrl = ddList;
                    if(ddList.SelectedItem != null)
                    {
                        sValue = ddList.SelectedItem.Text;
                    }
                    else
                    {
                        sValue = "";
                    }
                    break;
                // Multi-select list box. The answer is stored as one pipe-separated slot per
                // option, and each slot holds the option text when that option is chosen and is
                // empty otherwise.
                case 4:
                    string[] splitter = { "|" };
                    ListBox dList = new ListBox();
                    if (bDisabled)
                        dList.Enabled = false;
                    dList.SelectionMode = ListSelectionMode.Multiple;
                    dList.Rows = 6;

                    // Handles the situation where there are no '|' at all
                    string[] sVals = sAppValue.Split(splitter, StringSplitOptions.None);
                    // If the stored answer does not have exactly one slot per option, it is
                    // replaced with empty slots. For example, 3 options give "||", which splits
                    // into three empty strings, so no option matches.
                    if (sVals.Length != minorItems.Count)
                    {
                        string sEmpty = "";
                        for (int n = 0; n < minorItems.Count - 1; n++)
                            sEmpty += "|";
                        sVals = sEmpty.Split(splitter, StringSplitOptions.None);
                    }

                    // On a first build, flagged defaults are selected here and saved once after
                    // the loop; otherwise slot n selects option n when it equals that option's
                    // text.
                    for (int n = 0; n < minorItems.Count; n++)
                    {
                        ListItem li = new ListItem();
                        li.Text = minorItems[n]["MinorItemText"].ToString();
                        dList.Items.Add(li);
                        if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                        {
                            if (minorItems[n]["DefaultItem"] != null && minorItems[n]["DefaultItem"].ToString() == "1")
                            {
                                li.Selected = true;
                            }
                        }
                        else
                        {
                            if (li.Text == sVals[n])
                            {
                                li.Selected = true;
                            }
                        }
                    }
                    dList.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        dList.SelectedIndexChanged += new EventHandler(EditControlChanged);

                    ctrl = dList;
                    bool bSelected;
                    bSelected = false;
                    ListItemCollection liCol = dList.Items;
                    // Rebuilds the slot string from the selections, with ListItem.Value falling
                    // back to Text. For options A, B and C with A and C chosen, the string grows
                    // "A|", "A||", "A||C|" and, after the last pipe is cut, becomes "A||C".
                    for (int n = 0; n < liCol.Count; n++)
                    {
                        if (liCol[n].Selected)
                        {
                            sValue += liCol[n].Value + "|";
                            bSelected = true;
                        }
                        else
                        {
                            sValue += "|";
                        }
                    }
                    sValue = sValue.Substring(0, sValue.Length - 1);
                    // On a first build, the default selection is saved as the answer, or "" when
                    // no option is flagged.
                    if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                    {
                        if (bSelected)
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), sValue);
                        else
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), "");
                    }

                    break;
                // Check-box list using the same slot encoding, matching and default saving as the
                // list box; IsCondition 1 makes it post back on each click.
                case 5:
                    CheckBoxList cbList = new CheckBoxList();
                    if (bDisabled)
                        cbList.Enabled = false;
                    cbList.RepeatLayout = RepeatLayout.Table;
                    cbList.RepeatDirection = RepeatDirection.Vertical;
                    if (nCondition == 1)
                        cbList.AutoPostBack = true;

                    string[] boxSplitter = { "|" };
                    string[] sBoxVals = sAppValue.Split(boxSplitter, StringSplitOptions.None);
                    // Same slot-count reset as the list box; for example, 2 options give "|",
                    // which splits into two empty slots.
                    if (sBoxVals.Length != minorItems.Count)
                    {
                        string sEmpty = "";
                        for (int n = 0; n < minorItems.Count - 1; n++)
                            sEmpty += "|";
                        sBoxVals = sEmpty.Split(boxSplitter, StringSplitOptions.None);
                    }
                    for (int n = 0; n < minorItems.Count; n++)
                    {
                        ListItem li = new ListItem();
                        li.Text = minorItems[n]["MinorItemText"].ToString();

                        if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                        {
                            if (minorItems[n]["DefaultItem"] != null && minorItems[n]["DefaultItem"].ToString() == "1")
                            {
                                li.Selected = true;
                            }
                        }
                        else
                        {
                            if (li.Text == sBoxVals[n])
                            {
                                li.Selected = true;
                            }
                        }
                        // Items are added after their Selected flag is set, unlike the list box,
                        // with the same result.
                        cbList.Items.Add(li);
                     }
                    cbList.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        cbList.SelectedIndexChanged += new EventHandler(EditControlChanged);

                    ctrl = cbList;
                    bool bCBSelected;
                    bCBSelected= false;
                    ListItemCollection cbCol = cbList.Items;
                    // Same slot string as the list box, e.g. "A||C"; this value becomes the
                    // baseline that EditControlChanged compares against.
                    for (int n = 0; n < cbCol.Count; n++)
                    {
                        if (cbCol[n].Selected)
                        {
                            sValue += cbCol[n].Value + "|";
                            bCBSelected = true;
                        }
                        else
                        {
                            sValue += "|";
                        }
                    }
                    sValue = sValue.Substring(0, sValue.Length - 1);

                    if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false && this.ViewState[controlName] == null)
                    {
                        if (bCBSelected)
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), sValue);
                        else
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), "");
                    }

                    break;
                // Radio choice. With IsCondition 1 it is built from separate RadioButton controls
                // in a Panel, so each button can post back and call ReplaceText; otherwise a
                // RadioButtonList is used.
                case 6:
                    if (nCondition == 1)
                    {
                        Panel pnl = new Panel();

                        for (int n = 0; n < minorItems.Count; n++)
                        {
                            RadioButton rdItem = new RadioButton();
                            // Each button ID is the control name plus its option index, while the
                            // Panel later takes the plain control name; EditControlChanged
                            // therefore reads and writes the baseline through the button's Parent
                            // ID.
                            rdItem.ID = "EditControl" + sortOrder + "_" + n1 + "_" + n2 + "_" + n;
                            // A shared GroupName makes the buttons mutually exclusive in the
                            // browser.
                            rdItem.GroupName = "EditControlGroup" + sortOrder;
                            rdItem.EnableViewState = true;
                            if (bDisabled)
                                rdItem.Enabled = false;
                            rdItem.AutoPostBack = true;
                            rdItem.Attributes.Add("OnClick", "ReplaceText();");
                            rdItem.Text = minorItems[n]["MinorItemText"].ToString();

                            if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                            {
                                if (minorItems[n]["DefaultItem"] != null && minorItems[n]["DefaultItem"].ToString() == "1")
                                {
                                    rdItem.Checked = true;

                                    UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), rdItem.Text);
                                }
                            }
                            else
                            {
                                if (rdItem.Text == sAppValue)
                                    rdItem.Checked = true;
                            }
                            rdItem.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                            if (bCancel == false)
                                rdItem.CheckedChanged += new EventHandler(EditControlChanged);

                            pnl.Controls.Add(rdItem);
                        }
                        ctrl = pnl;
                        for (int n = 0; n < pnl.Controls.Count; n++)
                        {
                            if (((RadioButton)pnl.Controls[n]).Checked)
                            {
                                sValue = ((RadioButton)pnl.Controls[n]).Text;
                            }
                            else
                            {
                                sValue = "";
                            }
                        }
                    }
                    else
                    {
                        // RadioButtonList path. On a first build, the flagged default is saved
                        // after the loop, or "" when no option is flagged.
                        RadioButtonList radList = new RadioButtonList();
                        if (bDisabled)
                            radList.Enabled = false;
                        radList.RepeatLayout = RepeatLayout.Table;
                        radList.RepeatDirection = RepeatDirection.Vertical;

                        for (int n = 0; n < minorItems.Count; n++)
                        {
                            ListItem li = new ListItem();
                            li.Text = minorItems[n]["MinorItemText"].ToString();
                            radList.Items.Add(li);
                            if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                            {
                                if (minorItems[n]["DefaultItem"] != null && minorItems[n]["DefaultItem"].ToString() == "1")
                                {
                                    radList.SelectedIndex = n;
                                }
                            }
                            else
                            {
                                if (li.Text == sAppValue)
                                    radList.SelectedIndex = n;
                            }
                        }
                        radList.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                        if (bCancel == false)
                            radList.SelectedIndexChanged += new EventHandler(EditControlChanged);

                        ctrl = radList;
                        if(radList.SelectedItem != null)
                        {
                            sValue = radList.SelectedItem.Text;
                        }
                        else
                        {
                            sValue = "";
                        }
                        if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(),sValue);
                    }
                    break;
                case 7:
                    // Upload buttons are raw HTML that call the client function ShowUpload with a
                    // kind string, the item ID and the application ID. Types 7, 8, 9 and 11 pass
                    // 'Doc', 'App', 'Dep' and 'CustDownload', and the label comes from the
                    // localized string table. No value is produced, so sValue stays "".
                    ctrl = new LiteralControl("<button style='width: 13em;' " + strDisabled + "onclick=\"ShowUpload('Doc', '" + strAppItemID + "','" + strAppID + "');\">"
                        + Language.GetString("Upload_document_files___") + "</button>");
                    break;
                case 8:
                    ctrl = new LiteralControl("<button style='width: 13em;' " + strDisabled + "onclick=\"ShowUpload('App', '" + strAppItemID + "','" + strAppID + "');\">"
                        + Language.GetString("Upload_application_files___") + "</button>");
                    break;
                case 9:
                    ctrl = new LiteralControl("<button style='width: 13em;' " + strDisabled + "onclick=\"ShowUpload('Dep', '" + strAppItemID + "','" + strAppID + "');\">"
                        + Language.GetString("Upload_dependency_files___") + "</button>");
                    break;
                // Date control. On a first build, the first option text is shown and saved. With
                // no options, minorItems[0] throws and the empty catch leaves the control blank
                // and unsaved.
                case 10:
                    CalendarControl ctrlCal = new CalendarControl();

                    ctrlCal.windowTitle = fieldLabelText;
                    if (bDisabled)
                        ctrlCal.Enabled = false;

                    try
                    {
                        if (sAppValue.Length <= 0 && bAppSubmitted == false && bAppAccepted == false  && this.ViewState[controlName] == null)
                        {
                            ctrlCal.Text = minorItems[0]["MinorItemText"].ToString();
                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), minorItems[0]["MinorItemText"].ToString());
                        }
                        else
                        {
                            ctrlCal.Text = sAppValue;
                        }
                    }
                    catch (Exception exp)
                    {
                    }
                    if (bCancel == false)
                        ctrlCal.TextChanged += new EventHandler(EditControlChanged);
                    ctrlCal.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    ctrl = ctrlCal;
                    sValue = ctrlCal.Text;
                    break;
                case 11:
                    ctrl = new LiteralControl("<button style='width: 13em;' " + strDisabled + "onclick=\"ShowUpload('CustDownload', '" + strAppItemID + "','" + strAppID + "');\">"
                        + Language.GetString("Upload_downloadable_files___") + "</button>");
                    break;
                // Text box filled from the signed-in user's directory entry. When the stored
                // answer is empty, the LDAP attribute mapped to this template item is read for the
                // entry at Session["DistinguishedName"] on the directory service in
                // Session["DirectoryServiceID"], then shown and saved. Any non-empty result
                // disables the box.
                case 12:
                    TextBox oTextBox1 = new TextBox();
                    if (bDisabled)
                        oTextBox1.Enabled = false;

                    oTextBox1.Columns = 50;
                    oTextBox1.MaxLength = 256;

                    if (sAppValue.Trim().Length <= 0)
                    {
                        oTextBox1.Text = "";
                    }
                    else
                    {
                        oTextBox1.Text = sAppValue;
                    }
                    oTextBox1.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        oTextBox1.TextChanged += new EventHandler(EditControlChanged);

                    // Only an empty box queries the directory, so a stored answer is never
                    // replaced by directory data.
                    if (oTextBox1.Text.Length == 0)
                    {
                        // An empty name from GetLdapAttrib means the item has no mapping, and the
                        // lookup is skipped.
                        string ldapAttribName = this.GetLdapAttrib(rv["DataMinorItemID"].ToString());
                        dlog.LogInfo($"Got LDAP Attribute {ldapAttribName} for DataMinorItem");
                        if (ldapAttribName != null && ldapAttribName.Length > 0)
                        {
                            Object loginObj = this.Session["DirectoryServiceID"];

                            if (loginObj != null)
                            {
                                string loginServiceID = loginObj.ToString();
                                dlog.LogInfo($"Got DirectoryServiceID {loginServiceID} for AD type DataMinorItem");
                                if (loginServiceID != null && loginServiceID.Length > 0)
                                {

                                    DirectoryServiceConnection loginDSConn = new DirectoryServiceConnection(this.m_oDbProvider, loginServiceID);


                                    string strDN = this.Session["DistinguishedName"].ToString();

                                    dlog.LogInfo($"Got Logged in DN {strDN} for AD type DataMinorItem");
                                    if (strDN != null && strDN.Length > 0)
                                    {
                                        // The entry is disposed at the end of the using block; a
                                        // null entry is only logged and leaves the box empty.
                                        using (LdapEntry loginUserEntry = new LdapUtil(loginDSConn).GetUserObject(strDN))
                                        {
                                            if (loginUserEntry != null)
                                            {
                                                dlog.LogInfo($"Got LDAPEntry {loginUserEntry.Name} for AD type DataMinorItem");
                                                dlog.LogInfo($"Querying the entry for {ldapAttribName} attribute");
                                                string ldapAttribValue = loginUserEntry[ldapAttribName];
                                                dlog.LogInfo($"LDAPEntry for {ldapAttribName} attribute has value '{ldapAttribValue}'");
                                                oTextBox1.Text = ldapAttribValue;
                                                UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), ldapAttribValue);
                                            }
                                            else
                                                dlog.LogInfo($"LDAPEntry is NULL for DN '{strDN}'");
                                        }
                                    }

                                }
                            }
                        }
                    }
                    if (oTextBox1.Text.Length > 0)
                        oTextBox1.Enabled = false;
                    ctrl = oTextBox1;
                    sValue = oTextBox1.Text;
                    break;
                // Multi-line link box that opens the DynamicPickList page for this template item.
                // Its text is the stored answer as is, with no default logic.
                case 13:
                    string strDataMinorItemID = "";
                    if (rv["DataMinorItemID"] != null)
                        strDataMinorItemID = rv["DataMinorItemID"].ToString();
                    TextBoxLink txtLink = new TextBoxLink("/AMSCustomerCompany/DynamicPickList.aspx?DataMinorItemID=" + strDataMinorItemID, Language.GetString("Click_To_Select"));
                    if (bDisabled)
                        txtLink.Enabled = false;
                    txtLink.BackColor = Color.WhiteSmoke;
                    txtLink.BorderColor = ColorTranslator.FromHtml("#7F9DB9");
                    txtLink.BorderWidth = Unit.Pixel(1);
                    txtLink.windowTitle = fieldLabelText;
                    txtLink.Columns = 50;
                    txtLink.Rows = 6;
                    txtLink.TextMode = TextBoxMode.MultiLine;
                    txtLink.Text = sAppValue;
                    txtLink.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        txtLink.TextChanged += new EventHandler(EditControlChanged);
                    ctrl = txtLink;
                    sValue = txtLink.Text;
                    break;
                case 14:
                    strDataMinorItemID = "";
                    string strDataMinorItemDesc = string.Empty;
                    if (rv["DataMinorItemID"] != null)
                        strDataMinorItemID = rv["DataMinorItemID"].ToString();
                    if (rv["DataMinorItemDesc"] != null)
                        strDataMinorItemDesc = rv["DataMinorItemDesc"].ToString();

                    // Link box that opens DBDrivenResults with the template ID, its description,
                    // the application ID and the data type in the query string; the parameter
                    // names DataMiorItemName and ApplicaitonID are passed as written.
                    TextBoxLink txtDBLink = new TextBoxLink(String.Format("/AMSCustomerCompany/DBDrivenResults.aspx?DataMinorItemID={0}&DataMiorItemName={1}&ApplicaitonID={2}&DataType={3}", strDataMinorItemID, strDataMinorItemDesc, strAppID, nDType), Language.GetString("Click_To_Select"));
                    txtDBLink.windowTitle = "DB Driven Results";
                    if (bDisabled)
                        txtDBLink.Enabled = false;
                    txtDBLink.Text = sAppValue;
                    txtDBLink.TextMode = TextBoxMode.MultiLine;
                    txtDBLink.Width = new Unit("275px");
                    txtDBLink.Height = new Unit("60px");
                    txtDBLink.Wrap = true;
                    txtDBLink.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                    if (bCancel == false)
                        txtDBLink.TextChanged += new EventHandler(EditControlChanged);
                    ctrl = txtDBLink;
                    // The box is disabled right after this when CheckExternalDataSource reports
                    // that the configured query cannot run or returns no table, even when
                    // bDisabled is false.
                    sValue = txtDBLink.Text;

                    //Code for disabling DBDrivenResulttype for local sqlserver database
                    if (CheckExternalDataSource(strDataMinorItemID) == false)
                        txtDBLink.Enabled = false;
                    break;
                // Web-service item. The metadata for this template item supplies the URL, method,
                // credentials and a UIType, which selects a drop-down ("1"), a read-only result
                // box ("2") or a link to WebServiceResults ("3"). Missing metadata, a failed
                // connection, null or unsupported results, an unknown UIType and any exception all
                // produce the unknown-type literal.
                case 15:
                    try
                    {
                        strDataMinorItemID = "";
                        string strDataMinorItemDesc_ = string.Empty;
                        string strPersistedColumn = string.Empty;
                        if (rv["DataMinorItemID"] != null)
                            strDataMinorItemID = rv["DataMinorItemID"].ToString();
                        if (rv["DataMinorItemDesc"] != null)
                            strDataMinorItemDesc_ = rv["DataMinorItemDesc"].ToString();

                        string currURI = Request.UrlReferrer != null ? Request.UrlReferrer.Segments[Request.UrlReferrer.Segments.Length - 1].ToLower() : string.Empty;

                        // get the WebService attributes
                        ExternalWebService_DataItem instWSDataItem = ExternalWebService_DataItem.get_Instance_By_MinorID(m_oDbProvider, strDataMinorItemID);
                        if (instWSDataItem == null)
                        {
                            ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                            break;
                        }

                        string credsUserName = instWSDataItem.SOURCE_DATA.UserName;
                        string credsPassword = instWSDataItem.SOURCE_DATA.Password;
                        string credsDomain = instWSDataItem.SOURCE_DATA.Domain;

                        // check if we have to override the connection creds
                        if (ImpersonateUser.GetImpersonationType(instWSDataItem.SOURCE_DATA.AuthenticationType) == ImpersonationType.USE_SYSTEM_ACCOUNT)
                        {
                            // When the source is set to use the system account, its credentials
                            // replace the configured ones, with single quotes doubled, e.g. a'b
                            // becomes a''b.
                            SystemUser systemUser = new SystemUser(m_oDbProvider);
                            credsUserName = systemUser.UserName.Replace("'", "''");
                            credsPassword = systemUser.Password.Replace("'", "''");
                            credsDomain = systemUser.Domain.Replace("'", "''");
                        }
                        // Base of the cache key: URL + method + user name. Parameter values are
                        // appended later, so calls made with other users or other parameters get
                        // separate cache entries.
                        string wsUniqueID = instWSDataItem.SOURCE_DATA.URL + instWSDataItem.WebMethod + credsUserName;
                        Dictionary<string, object> wsCachedData;

                        // Results survive postbacks in ViewState under "WebServiceData"; a new
                        // dictionary starts with capacity 10.
                        if (ViewState["WebServiceData"] != null)
                        {
                            wsCachedData = ViewState["WebServiceData"] as Dictionary<string, object>;
                        }
                        else
                        {
                            wsCachedData = new Dictionary<string, object>(10);
                        }

                        // let's create a drop-down for simple enumerations
                        if (instWSDataItem.UIType == "1")
                        {
                            bool bWsDefaultFound = false;
                            DropDownList wsDdList = new DropDownList();
                            if (bDisabled)
                                wsDdList.Enabled = false;

                            object wsReturnValue;
                            // Lookup key: the base key plus the resolved parameter values from
                            // GetWebMethodParametersKey, e.g. URL+method+user+"42".
                            string wsCachedKey = wsUniqueID + GetWebMethodParametersKey(instWSDataItem);

                            if (wsCachedData.ContainsKey(wsCachedKey))
                            {
                                wsReturnValue = wsCachedData[wsCachedKey];
                            }
                            else
                            {
                                // get a default instance of WebServiceInvoker
                                WebServiceInvoker invoker = new WebServiceInvoker(instWSDataItem.SOURCE_DATA.URL,
                                                                credsUserName,
                                                                credsPassword,
                                                                credsDomain,
                                                                ImpersonateUser.GetImpersonationType(instWSDataItem.SOURCE_DATA.AuthenticationType));

                                // could not connect
                                if (!invoker.Connect())
                                {
                                    ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                    break;
                                }

                                // With no configured parameters, the method is invoked with null
                                // arguments.
                                object[] parameters = null;

                                // check if there are any parameters that we need to resolve
                                IList parametersList = ExternalWebServiceParameters.get_Instances_By_WebService_Data_Item(m_oDbProvider, instWSDataItem.ID);

                                if (parametersList.Count > 0)
                                {
                                    parameters = new object[parametersList.Count];
                                    int iParametersIndex = 0;

                                    foreach (ExternalWebServiceParameters wsParameter in parametersList)
                                    {
                                        // Each parameter is resolved for the person in
                                        // Session["PersonID"], in the order the metadata list
                                        // returns them.
                                        parameters[iParametersIndex] = ResolveWebMethodParameterValue((this.Session["PersonID"].ToString()), wsParameter);
                                        wsUniqueID += parameters[iParametersIndex];
                                        iParametersIndex++;
                                    }

                                }

                                wsReturnValue = invoker.InvokeMethodAndReturnData(instWSDataItem.WebMethod, parameters); // invoke app-specific logic
                                // wsUniqueID now holds the base key plus every parameter value,
                                // the same string as wsCachedKey when resolution gives the same
                                // values, so a later postback finds this entry.
                                wsCachedData.Add(wsUniqueID, wsReturnValue);
                            }

                            if (wsReturnValue == null)
                            {
                                ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                break;
                            }

                            wsDdList.AutoPostBack = true;
                            wsDdList.Items.Clear();
                            // A DataSet result fills the list from its first table, with column 0
                            // as value and column 1 as text. Rows with empty text, or with a value
                            // already listed, are skipped, so only the first row for each value is
                            // kept.
                            if (wsReturnValue.GetType() == typeof(DataSet)) // the object is a dataset, better cast it as such
                            {

                                foreach (DataRow dr in (wsReturnValue as DataSet).Tables[0].Rows)
                                {
                                    ListItem li = new ListItem();
                                    li.Value = dr[0].ToString();
                                    li.Text = dr[1].ToString();
                                    if (!wsDdList.Items.Contains(wsDdList.Items.FindByValue(li.Value)) && string.IsNullOrEmpty(li.Text) == false)
                                    {
                                        wsDdList.Items.Add(li);
                                    }
                                }
                            }
                            else if (wsReturnValue.GetType().IsArray) // we will now use reflection here to handle generics & enumerations
                            {
                                // Arrays are accepted only when their element type's base class is
                                // named DropDownListDataSourceBase. Each element's Id and
                                // DisplayName properties are read by reflection as value and text,
                                // with the same skipping rules.
                                if (AMS_FUNCTION.GetEncompassedReferredOrCollectedType(wsReturnValue.GetType()).BaseType.Name == "DropDownListDataSourceBase")
                                {
                                    object[] tListOfClassAttributes = wsReturnValue as object[];

                                    for (int tAttributeListIdx = 0; tAttributeListIdx < tListOfClassAttributes.Length; tAttributeListIdx++)
                                    {
                                        PropertyInfo prop_id = tListOfClassAttributes[tAttributeListIdx].GetType().GetProperty("Id");
                                        PropertyInfo prop_displayName = tListOfClassAttributes[tAttributeListIdx].GetType().GetProperty("DisplayName");

                                        object idValue = prop_id.GetValue(tListOfClassAttributes[tAttributeListIdx], null);
                                        object displayNameValue = prop_displayName.GetValue(tListOfClassAttributes[tAttributeListIdx], null);

                                        ListItem li = new ListItem();
                                        li.Value = idValue.ToString();
                                        li.Text = displayNameValue.ToString();
                                        if (!wsDdList.Items.Contains(wsDdList.Items.FindByValue(li.Value)) && string.IsNullOrEmpty(li.Text) == false)
                                        {
                                            wsDdList.Items.Add(li);
                                        }
                                    }

                                }
                                else
                                {
                                    ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                    break;
                                }
                            }
                            else
                            {
                                ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                break;
                            }

                            // The stored answer has the form "value|text" as written by
                            // EditWebServiceControlChange, and the part before the first pipe
                            // selects the option by value, e.g. "42|North" selects value 42. Empty
                            // segments are dropped first, so "|North" would select by "North".
                            String[] regionSplitter = sAppValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            if (regionSplitter.Length > 0)
                            {
                                String key = regionSplitter[0];
                                ListItem li = wsDdList.Items.FindByValue(key);
                                if (li != null)
                                {
                                    li.Selected = true;
                                    bWsDefaultFound = true;
                                }
                            }

                            // With no match, a blank first entry is inserted, as in the plain
                            // drop-down.
                            if (bWsDefaultFound == false)
                                wsDdList.Items.Insert(0, "");

                            wsDdList.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                            // This list saves through EditWebServiceControlChange, which stores
                            // both the value and the text of the chosen option.
                            if (bCancel == false)
                                wsDdList.SelectedIndexChanged += new EventHandler(EditWebServiceControlChange);

                            ctrl = wsDdList;
                            if (wsDdList.SelectedItem != null)
                            {
                                sValue = wsDdList.SelectedItem.Value;
                            }
                            else
                            {
                                sValue = "";
                            }
                        }

                            // let's create a textbox for one shot invokes and overwrite the current existing datavalue
                        else if (instWSDataItem.UIType == "2")
                        {
                            // Result box. It shows the call result as read-only text and writes
                            // the record twice, first with the existing answer and then with the
                            // displayed result, so each build that reaches here stores the latest
                            // service value unless UpdateRecord skips the write.
                            oTextBox = new TextBox();
                            if (bDisabled)
                                oTextBox.Enabled = false;

                            oTextBox.Columns = 50;
                            oTextBox.MaxLength = 256;

                            object wsReturnValue;
                            string wsCachedKey = wsUniqueID + GetWebMethodParametersKey(instWSDataItem);

                            if (wsCachedData.ContainsKey(wsCachedKey))
                            {
                                wsReturnValue = wsCachedData[wsCachedKey];
                            }
                            else
                            {                    // get a default instance of WebServiceInvoker
                                WebServiceInvoker invoker = new WebServiceInvoker(instWSDataItem.SOURCE_DATA.URL,
                                                                        credsUserName,
                                                                        credsPassword,
                                                                        credsDomain,
                                                                        ImpersonateUser.GetImpersonationType(instWSDataItem.SOURCE_DATA.AuthenticationType));

                                // could not connect
                                if (!invoker.Connect())
                                {
                                    ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                    break;
                                }

                                object[] parameters = null;

                                // check if there are any parameters that we need to resolve
                                IList parametersList = ExternalWebServiceParameters.get_Instances_By_WebService_Data_Item(m_oDbProvider, instWSDataItem.ID);

                                if (parametersList.Count > 0)
                                {
                                    parameters = new object[parametersList.Count];
                                    int iParametersIndex = 0;

                                    foreach (ExternalWebServiceParameters wsParameter in parametersList)
                                    {
                                        parameters[iParametersIndex] = ResolveWebMethodParameterValue((this.Session["PersonID"].ToString()), wsParameter);
                                        wsUniqueID += parameters[iParametersIndex];
                                        iParametersIndex++;
                                    }
                                }

                                wsReturnValue = invoker.InvokeMethodAndReturnData(instWSDataItem.WebMethod, parameters); // invoke app-specific logic
                                wsCachedData.Add(wsUniqueID, wsReturnValue);
                            }

                            if (wsReturnValue == null)
                            {
                                ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                                break;
                            }

                            oTextBox.Text = wsReturnValue.ToString();
                            oTextBox.ReadOnly = true;

                            UpdateRecord(rvAppItem["ApplicationItemID"].ToString(), sAppValue);

                            oTextBox.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);

                            ctrl = oTextBox;
                            sValue = oTextBox.Text;
                            UpdateRecord(oTextBox.Attributes["MinorAppItemID"], oTextBox.Text);

                        }
                            // let's create a link and message box than results in a comma-delimited arguemnt overwriting the current selection
                        else if (instWSDataItem.UIType == "3")
                        {
                            // Link box that opens WebServiceResults with the template ID,
                            // description, application ID, data type and item ID.
                            TextBoxLink txtWebLink = new TextBoxLink(String.Format("/AMSCustomerCompany/WebServiceResults.aspx?DataMinorItemID={0}&DataMiorItemName={1}&ApplicaitonID={2}&DataType={3}&ApplicationItemID={4}", strDataMinorItemID, strDataMinorItemDesc_, strAppID, nDType, strAppItemID), Language.GetString("Click_To_Select"));
                            if (bDisabled)
                                txtWebLink.Enabled = false;
                            txtWebLink.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                            if (bCancel == false)
                                txtWebLink.TextChanged += new EventHandler(EditControlChanged);
                            bool hasValues = false;

                            // Display text: the first pipe segment is skipped, and each later
                            // "key~value" segment becomes a "key: value" line, or "key:" when it
                            // has no value; e.g. "x|Color~Red|Size" shows "Color: Red" and
                            // "Size:". The answer is saved back unchanged only when at least one
                            // line was produced.
                            if (!String.IsNullOrEmpty(sAppValue))
                            {
                                StringBuilder strResult = new StringBuilder();
                                string[] appValueSplitter = sAppValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                bool skip = true;
                                foreach (string s in appValueSplitter)
                                {
                                    if (skip == true)
                                        skip = false;
                                    else
                                    {
                                        string[] splitter2 = s.Split("~".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                        if (splitter2.Length == 2)
                                        {
                                            strResult.AppendFormat("{0}: {1}\r\n", splitter2[0], splitter2[1]);
                                            hasValues = true;
                                        }
                                        else if (splitter2.Length == 1)
                                        {
                                            strResult.AppendFormat("{0}:\r\n", splitter2[0]);
                                            hasValues = true;
                                        }
                                    }
                                }
                                txtWebLink.Text = strResult.ToString();
                                txtWebLink.Attributes.Add("MinorAppItemID", "" + rvAppItem["ApplicationItemID"]);
                                if (hasValues)
                                    UpdateRecord(txtWebLink.Attributes["MinorAppItemID"], sAppValue);
                            }
                            else
                            {
                                txtWebLink.Text = sAppValue;
                            }

                            txtWebLink.TextMode = TextBoxMode.MultiLine;
                            txtWebLink.Width = new Unit("275px");
                            txtWebLink.Height = new Unit("60px");
                            txtWebLink.Wrap = true;
                            ctrl = txtWebLink;
                            sValue = txtWebLink.Text;

                        }
                        else
                        {
                            ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                        }

                        // The cache dictionary is written back to ViewState so later postbacks can
                        // reuse the results.
                        if (this.ViewState["WebServiceData"] == null)
                            this.ViewState.Add("WebServiceData", wsCachedData);
                        else
                            this.ViewState["WebServiceData"] = wsCachedData;
                    }
                    catch (Exception exp)
                    {
                        ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                    }
                    break;
                default:
                    ctrl = new LiteralControl(Language.GetString("Unknown_DataMinorItem_type_"));
                    break;
            }

            // Every returned control gets the shared name, including Panels and literals. The
            // baseline is stored only when none exists yet, or when the value is the text "None",
            // so later builds do not overwrite what the change handlers recorded.
            ctrl.ID = controlName;
            if (this.ViewState[ctrl.ID] == null || sValue == "None")
                this.ViewState[ctrl.ID] = sValue;

            return ctrl;
        }

        /// <summary>
        /// Concatenates the resolved values of the item's parameters in list order with no
        /// separator, e.g. "42" and "abc" give "42abc". BuildEditControl appends this to the cache
        /// key, matching how it builds the stored key.
        /// </summary>
        private string GetWebMethodParametersKey(ExternalWebService_DataItem instWSDataItem)
        {
            StringBuilder sbKey = new StringBuilder();
            IList parametersList = ExternalWebServiceParameters.get_Instances_By_WebService_Data_Item(m_oDbProvider, instWSDataItem.ID);
            foreach (ExternalWebServiceParameters wsParameter in parametersList)
                sbKey.Append(ResolveWebMethodParameterValue((this.Session["PersonID"].ToString()), wsParameter));
            return sbKey.ToString();
        }

        protected object ResolveWebMethodParameterValue(String loggedInPersonId, ExternalWebServiceParameters wsParameter)
        {
            object wsParameterValue = null;

            if (wsParameter.ParameterType == "1000")
            {
                // For this type, ParameterValue is a template item ID, and the answer this
                // application stored for that item is used.
                string dataMinorItemId = wsParameter.ParameterValue;

                DataMinorItemTpl dataMinorItemTpl = DataMinorItemTpl.get_Instance(m_oDbProvider, dataMinorItemId);

                if (dataMinorItemTpl != null)
                {
                    AMS_ApplicationItem applicationDataValue = AMS_ApplicationItem.get_DataMinor_For_Application(m_oDbProvider, strAppID, dataMinorItemId);

                    if (applicationDataValue != null)
                    {
                        String applicationItemValue = applicationDataValue.DataText;

                        // For web-service answers (DataType 15), only the first pipe segment is
                        // used, and of a "key~value" segment only the value; e.g. "42|North" gives
                        // "42" and "7~Red|x" gives "Red". An answer with no non-empty segment is
                        // passed unchanged.
                        if (dataMinorItemTpl.DataType == 15)
                        {
                            String[] regionSplitter = applicationItemValue.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            if (regionSplitter.Length > 0)
                            {
                                String[] sValueSplitter = regionSplitter[0].Split("~".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                if (sValueSplitter.Length == 2) // this means we have both key TEXT and VALUE (K~V)
                                {
                                    wsParameterValue = sValueSplitter[1];
                                }
                                else // this means we have only the VALUE (V)
                                {
                                    wsParameterValue = regionSplitter[0];
                                }
                            }
                            else
                            {
                                wsParameterValue = applicationItemValue;
                            }
                        }
                        else
                        {
                            wsParameterValue = applicationItemValue;
                        }
                    }
                }
            }
            else if (wsParameter.ParameterType == "1")
            {
                wsParameterValue = wsParameter.ParameterValue; // use parameter directly
            }
            else if (wsParameter.ParameterType == "101")
            {
                AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.get_Instance(m_oDbProvider, loggedInPersonId);
                if (person != null)
                {
                    wsParameterValue = person.UserName;
                }
            }
            else if (wsParameter.ParameterType == "102")
            {
                AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.get_Instance(m_oDbProvider, loggedInPersonId);
                if (person != null)
                {
                    DirectoryServices ds = DirectoryServices.get_Instance(m_oDbProvider, person.DirectoryServiceID);
                    if (ds != null)
                    {
                        wsParameterValue = ds.DomainName;
                    }
                }
            }
            else if (wsParameter.ParameterType == "103")
            {
                AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.get_Instance(m_oDbProvider, loggedInPersonId);
                if (person != null)
                {
                    wsParameterValue = String.Empty;
                    if (!String.IsNullOrEmpty(person.DirectoryServiceID))
                    {
                        DirectoryServices ds = DirectoryServices.get_Instance(m_oDbProvider, person.DirectoryServiceID);
                        if (ds != null)
                        {
                            wsParameterValue = String.Format("{0}\\{1}", ds.DomainName, person.UserName);
                        }
                    }
                }
            }

            return wsParameterValue;
        }
      
        /// <summary>
        /// Reports whether the external query configured for a template item can run. It reads
        /// SOURCEID and SQLQuery from AMS_ExternalSources_DataItem, opens a provider for that
        /// source, runs the query and returns true when the query yields at least one table. A
        /// missing m_oDbProvider, a null external provider, no table, or any exception returns
        /// false.
        /// </summary>
        private bool CheckExternalDataSource(string sDataMinorItemID)
        {
            string sSQL = string.Empty;
            string sSourceID = string.Empty;

            if (m_oDbProvider != null)
            {
                // The item ID is embedded as a quoted literal after EscapeSqlLiteral doubles its
                // single quotes.
                string strQuery = @"SELECT SOURCEID,SQLQuery,PersistedColumn FROM AMS_ExternalSources_DataItem WHERE DATAMINORITEMID ='" + EscapeSqlLiteral(sDataMinorItemID) + "'";
                DataSet dsExecute = m_oDbProvider.ExecuteDataset(CommandType.Text, strQuery);
                // With no matching row, sSourceID and sSQL stay empty and ExternalDataSource is
                // built with an empty ID.
                if (dsExecute.Tables.Count > 0 && dsExecute.Tables[0].Rows.Count > 0)
                {
                    sSourceID = dsExecute.Tables[0].Rows[0][0].ToString();
                    sSQL = dsExecute.Tables[0].Rows[0][1].ToString();
                }

                ExternalDataSource extSrc = new ExternalDataSource(m_oDbProvider, sSourceID);
                DBProvider sqlNwProvider = null;
                try
                {
                    sqlNwProvider = GetExternalProvider(extSrc);
                    if (sqlNwProvider == null)
                    {
                        return false;
                    }
                    // The stored query uses {0} for the application ID, e.g. "... WHERE AppID =
                    // '{0}'" receives the ID with its quotes doubled. Literal braces in the query
                    // must be doubled, or string.Format throws and the catch turns that into
                    // false.
                    sSQL = string.Format(sSQL, EscapeSqlLiteral(strAppID));
                    DataSet dsResults = sqlNwProvider.ExecuteDataset(CommandType.Text, sSQL);
                    if (dsResults.Tables.Count == 0)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Doubles every single quote, e.g. it's becomes it''s; null gives "".
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
         
        /// <summary>
        /// Builds a provider for an external database. Oracle and SQL Server sources initialise the
        /// connection helper and pick the matching ADO.NET provider name. Any other SourceType
        /// reaches the factory with an uninitialised helper and an empty provider name.
        /// </summary>
        private DBProvider GetExternalProvider(ExternalDataSource dataSource)
        {
            string cnStr = string.Empty;
            string cnProvider = string.Empty;
            CxnStringHelper cxHelper = new CxnStringHelper();
            TraceLog tLog = WebTrace.Instance;

            switch (dataSource.SourceType)
            {
                case ExternalDataSource.eExternalDBType.dbTypeOracle:
                    cxHelper.InitOracle(dataSource.SourceServer, dataSource.SourceUserName, dataSource.SourceUserName, dataSource.SourcePassword, "1");
                    cnProvider = "System.Data.OracleClient";
                    break;
                case ExternalDataSource.eExternalDBType.dbTypeSQLServer:
                    cxHelper.InitSqlServer(dataSource.SourceServer, dataSource.SourceDBName, dataSource.SourceUserName, dataSource.SourcePassword, "1");
                    cnProvider = "System.Data.SqlClient";
                    break;
            }
            // The connection string and the provider name go to the factory separately, together
            // with the page trace log.
            return DbProviderFactory.Create(cxHelper.ConnectionWithoutProvider(), cnProvider, tLog);
        }

        #region LDAP
        /// <summary>
        /// Looks up the LDAP attribute name linked to a template item through
        /// AMS_LDAPAttributes_DataItem and AMS_LDAP_Attributes. Returns "" when there is no link or
        /// no provider, which BuildEditControl treats as no mapping.
        /// </summary>
        public string GetLdapAttrib(string sDataMinorItemID)
        {
            TraceLog mlog = WebTrace.Instance;
            string sAttribName = "";
            if (m_oDbProvider != null)
            {
                string strQuery = @"SELECT AttributeName FROM AMS_LDAP_Attributes WHERE AttributeID = (SELECT AttributeID FROM AMS_LDAPAttributes_DataItem WHERE DataMinorItemID = '" + EscapeSqlLiteral(sDataMinorItemID) + "')";
                DataSet dsExecute = m_oDbProvider.ExecuteDataset(CommandType.Text, strQuery);
                if (dsExecute.Tables.Count > 0 && dsExecute.Tables[0].Rows.Count > 0)
                {
                    sAttribName = dsExecute.Tables[0].Rows[0][0].ToString();
                }
            }
            return sAttribName;
        }
        #endregion

        /// <summary>
        /// Handler for the standard edit controls. It computes the posted value in the same form
        /// BuildEditControl stored, compares it with the ViewState baseline under the control's ID,
        /// and only when they differ saves it with UpdateRecord and refreshes the baseline, so
        /// unchanged controls cause no writes. The MinorAppItemID attribute supplies the record
        /// key.
        /// </summary>
        protected void EditControlChanged(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            string strdatamiorItemID = string.Empty;
            string strapplicationID = this.strAppID;
            if (sender is RadioButtonList)
            {
                // Compares and saves the selected item's text, matching what BuildEditControl
                // stored for this control.
                if (this.ViewState[ctrl.ID].ToString() != ((RadioButtonList)sender).SelectedItem.Text)
                {
                    UpdateRecord(((RadioButtonList)sender).Attributes["MinorAppItemID"], ((RadioButtonList)sender).SelectedItem.Text);
                    this.ViewState[ctrl.ID] = ((RadioButtonList)sender).SelectedItem.Text;
                }
            }
            else if (sender is System.Web.UI.WebControls.RadioButton)
            {
                // Individual radio buttons share their Panel's baseline, so it is read and written
                // through the parent ID.
                if (this.ViewState[ctrl.Parent.ID].ToString() != ((RadioButton)sender).Text)
                {
                    UpdateRecord(((RadioButton)sender).Attributes["MinorAppItemID"], ((RadioButton)sender).Text);
                    this.ViewState[ctrl.Parent.ID] = ((RadioButton)sender).Text;
                }
            }
            else if (sender is System.Web.UI.WebControls.DropDownList)
            {
                // Compared and saved by option text; web-service drop-downs use
                // EditWebServiceControlChange instead.
                if (this.ViewState[ctrl.ID].ToString() != ((DropDownList)sender).SelectedItem.Text)
                {
                    UpdateRecord(((DropDownList)sender).Attributes["MinorAppItemID"], ((DropDownList)sender).SelectedItem.Text);
                    this.ViewState[ctrl.ID] = ((DropDownList)sender).SelectedItem.Text;
                }
            }
            else if (sender is System.Web.UI.WebControls.TextBox)
            {
                // The comparison uses the raw posted text, while the saved text and the new
                // baseline have strCustomChar replaced, e.g. "a &lt; b" is saved as "a < b".
                if (this.ViewState[ctrl.ID].ToString() != ((TextBox)sender).Text)
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Replace(strCustomChar, "<");
                    UpdateRecord(((TextBox)sender).Attributes["MinorAppItemID"], ((TextBox)sender).Text);
                    this.ViewState[ctrl.ID] = ((TextBox)sender).Text;
                    Trace.Warn("----- Write To DB! " + this.ViewState[ctrl.ID].ToString());
                }
            }
            else if (sender is System.Web.UI.WebControls.CheckBoxList)
            {

                // A disabled check-box list is ignored, so its stored answer is not changed here.
                if (((CheckBoxList)sender).Enabled == true)
                {
                    ListItemCollection liCol = ((CheckBoxList)sender).Items;
                    string sSelected = "";
                    for (int n = 0; n < liCol.Count; n++)
                    {
                        if (liCol[n].Selected == true)
                            sSelected += liCol[n].Value + "|";
                        else
                            sSelected += "|";
                    }
                    // Cutting the final pipe gives one slot per option; three options with only A
                    // checked go "A|", "A||", "A|||" and end as "A||".
                    sSelected = sSelected.Substring(0, sSelected.Length - 1);
                    Trace.Warn("----- Control = " + sSelected);
                    Trace.Warn("----- ViewState = " + this.ViewState[ctrl.ID].ToString());

                    if (this.ViewState[ctrl.ID].ToString() != sSelected)
                    {
                        UpdateRecord(((CheckBoxList)sender).Attributes["MinorAppItemID"], sSelected);
                        this.ViewState[ctrl.ID] = sSelected;
                    }
                }
            }
            else if (sender is System.Web.UI.WebControls.ListBox)
            {
                // List box uses the same slot string as BuildEditControl, e.g. "A||C", without the
                // enabled check used for check-box lists.
                ListItemCollection liCol = ((ListBox)sender).Items;
                string sSelected = "";
                for (int n = 0; n < liCol.Count; n++)
                {
                    if (liCol[n].Selected == true)
                        sSelected += liCol[n].Value + "|";
                    else
                        sSelected += "|";
                }
                sSelected = sSelected.Substring(0, sSelected.Length - 1);
                if (this.ViewState[ctrl.ID].ToString() != sSelected)
                {
                    UpdateRecord(((ListBox)sender).Attributes["MinorAppItemID"], sSelected);
                    this.ViewState[ctrl.ID] = sSelected;
                }
            }

        }

        /// <summary>
        /// Saves one answer through DataSubmission unless a condition change has already been
        /// reported on this page instance. DataSubmission receives bIsConditionChanged by reference
        /// and may set it, after which every later call here does nothing. bIsDirty takes the
        /// return value of the last call.
        /// </summary>
        protected void UpdateRecord(string sGuid, string sValue)
        {
            if (bIsConditionChanged == false)
            {
                // Find locates the row whose sort key equals sGuid in dvDataMinorAppItemsByID
                // before the write goes ahead.
                if (dvDataMinorAppItemsByID[dvDataMinorAppItemsByID.Find(sGuid)] != null)
                {
                    // The editing person's ID comes from Session["PersonID"].
                    string userID = Session["PersonID"].ToString();
                    bIsDirty = dataSubmission.UpdateRecord(dsApp, sGuid, userID, sValue, ref bIsConditionChanged);
                }
            }
        }

        /// <summary>
        /// Write check delegated to AMS_APP.NewTestPermission with true; HasReadPermission below
        /// makes the same call with false.
        /// </summary>
        protected bool HasWritePermission(string sAppItemID, DataSet dsApp, string[] roles)
        {
            return AMS_APP.NewTestPermission(dsApp, sAppItemID, true, roles);
        }

        protected bool HasReadPermission(string sAppItemID, DataSet dsApp, string[] roles)
        {
            return AMS_APP.NewTestPermission(dsApp, sAppItemID, false, roles);
        }

        #region IWorkflowObserver Members

        /// <summary>
        /// Workflow callback: the application DataSet of the new state replaces dsApp, so later
        /// UpdateRecord calls write into it.
        /// </summary>
        public void Update(WorkflowSubject workflow, WokflowState State)
        {
            dsApp = State.ApplicationDataSet;
        }

        #endregion


        /// <summary>
        /// This will take any control and check to see if it has changed and update the ds 
        /// and also the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void EditWebServiceControlChange(object sender, EventArgs e)
        {
            // Only drop-downs are handled here. The answer is stored as "value|text", e.g. value
            // 42 and text North give "42|North", which BuildEditControl and
            // ResolveWebMethodParameterValue later split at the first pipe. The baseline is then
            // set to the option text.
            Control ctrl = sender as Control;
            if (sender is System.Web.UI.WebControls.DropDownList)
            {
                //Web Service
                if (this.ViewState[ctrl.ID].ToString() != ((DropDownList)sender).SelectedItem.Text)
                {
                    string value = String.Format("{0}|{1}", ((DropDownList)sender).SelectedItem.Value, ((DropDownList)sender).SelectedItem.Text);
                    UpdateRecord(((DropDownList)sender).Attributes["MinorAppItemID"], value);
                    this.ViewState[ctrl.ID] = ((DropDownList)sender).SelectedItem.Text;
                }
            }
        }
   
    }
}
