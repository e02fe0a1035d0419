/*
 * Builds client-side JavaScript validation for a web form, and SQL text for rows of
 * AMS_ApplicationItem. VScript gathers encoded control entries through AddControl and
 * ID-to-ValidationExpression pairs through AddValidatedControl; its Write methods then turn these
 * into script blocks added to a Panel as Literal controls, so entries must be added before a Write
 * call. AppItemInfo holds one application item's column values and renders them as INSERT or
 * UPDATE statements, doubling single quotes and mapping empty strings to NULL or defaults.
 * TemplateItemInfo only holds template item fields with empty or zero defaults.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.Configuration;

using Microsoft.Win32;

using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data;

namespace AMSWebApplication
{
	public class VScript
	{
		/// <summary>
		/// Form name prefixed to every generated element reference, so scripts read
		/// form.controlID.value.
		/// </summary>
		private String  strForm;
		/// <summary>
		/// Encoded control entries whose last two characters are stripped before use, the final
		/// character being the validate flag; entries starting with "radio|" describe a radio
		/// group.
		/// </summary>
		private ArrayList list;
		/// <summary>
		/// Maps a control ID to its ValidationExpression; Hashtable.Add throws ArgumentException if
		/// the same ID is added twice.
		/// </summary>
		private Hashtable  hash;

		public VScript( String strFormName )
		{
			list = new ArrayList();
			strForm = strFormName;
            hash = new Hashtable();
		}

		public int GetCount()
		{
			return list.Count;
		}

		public void AddControl( string strContral )
		{
			list.Add( strContral );
		}

        public void AddValidatedControl(string strCtrlID, AdminStudio.Data.RelationalObjects.ValidationExpression validationExpression)
        {
            hash.Add(strCtrlID, validationExpression);
        }

        /// <summary>
        /// Emits ValidateValidatedControls(), which checks every control with a non-null
        /// expression, shows or hides its ID_Error element and returns false if any check failed.
        /// Hashtable order is not fixed, so the order of checks in the script may vary between
        /// runs.
        /// </summary>
        public void WriteValidationScript(System.Web.UI.WebControls.Panel pPlace)
        {
            string strReturn = "\n<script language=\"Javascript\">\n";
            strReturn += "function ValidateValidatedControls() {\n";
            strReturn += "var ok = true;\n\n";
            IDictionaryEnumerator  enumer = hash.GetEnumerator();
            while(enumer.MoveNext())
            {
                String  strCtrlID = enumer.Key.ToString();
                ValidationExpression  ve = (ValidationExpression) enumer.Value;
                if(ve.Expression != null)
                {
                    String  strVE = ve.Expression;
                    Boolean  bReq = (Boolean) ve.Required;
                    // Apostrophes and backslashes are rewritten so the expression can sit inside a
                    // single-quoted JavaScript literal without ending it early.
                    strVE = strVE.Replace("'","&#27");
                    strVE = strVE.Replace("\\","\\\\");
                    
                    // Optional controls are wrapped in a length test, so an empty optional field
                    // passes and only a filled-in one is checked.
                    if(bReq == false)
                    {
                        strReturn += " if("+strForm+"."+strCtrlID+".value.length >0 ){\n";
                    }
                    strReturn += "if (!ValidateExpression("+strForm+"."+strCtrlID+".value, '"+strVE+"','"+ve.ValidationType.ToString()+"')) {\n";
                    strReturn += "ok = false;\n";
                    strReturn += strCtrlID+"_Error.style.display = \"block\";\n";
                    // The message is JavaScript-encoded because it is placed inside a
                    // double-quoted script string.
                    strReturn += "$('#" + strCtrlID + "_Error').html(\"" + HttpUtility.JavaScriptStringEncode(ve.Message) + "\");\n";
                    strReturn += "}\n\n";
                    strReturn += "else {";
                    strReturn += strCtrlID + "_Error.style.display = \"none\";\n";
                    strReturn += "}\n\n";
                    if(bReq == false)
                    {
                        strReturn += "}\n\n";
                    }
                }
            }
            
            strReturn += "return ok;\n";
            strReturn += "}\n";
            strReturn += "</script>\n";

            Literal ltlScript = new Literal();
            ltlScript.Text = strReturn;
            pPlace.Controls.Add(ltlScript);
        }

        /// <summary>
        /// Emits a ValidateForm() that only calls HideErrors() and always returns true, plus
        /// HideErrors(), which resets and hides every error element in the list.
        /// </summary>
        public void WriteScript(System.Web.UI.WebControls.Panel pPlace)
		{
			String strReturn = "\n<script language=\"Javascript\">\n";
			strReturn += "function ValidateForm() {\n";
			strReturn += "HideErrors();\n";
			strReturn += "var ok = true;\n\n";
			strReturn += "return ok;\n";
			strReturn += "}\n\n";
			strReturn += "function HideErrors() {\n";
			strReturn += "\n";
			foreach(Object oControl in list)
			{
			

				String  strControl = oControl as String;
                // Every entry needs at least eight characters: two are cut here and six are read
                // below, otherwise Substring throws.
                strControl = strControl.Substring(0, strControl.Length - 2);


				if(strControl.Substring(0,6) == "radio|")
				{
					// Substring(1) drops the leading "r", so "radio|3|rbPick" splits into "adio",
					// "3", "rbPick", and index 2 is the group ID.
					String[] strTemp = strControl.Substring(1).Split('|');
					int nButtons = Convert.ToInt32(strTemp[1]);
					String strID = strTemp[2];
					strReturn +=  strID + "_Error.style.display = \"none\";\n";
				}
				else
				{
                    // Before hiding, the error element's text is restored from its msg attribute,
                    // undoing any message written into it by a failed check.
                    strReturn += "var errCtrl = $('#" + strControl + "_Error');\n";
                    strReturn += "if (errCtrl != null && errCtrl != undefined) {\n";
                    strReturn += "if (errCtrl.attr(\"msg\")!= undefined) {\n";
                    strReturn += "errCtrl.html(errCtrl.attr(\"msg\"));\n";
                    strReturn += "}\n}";
					strReturn +=  strControl + "_Error.style.display = \"none\";\n";
				}

			}
            
			strReturn += "return;\n";
			strReturn += "}\n";
			strReturn += "</script>\n";
			Literal   ltlScript = new Literal();
			ltlScript.Text = strReturn;
			pPlace.Controls.Add(ltlScript);
		}


        /// <summary>
        /// Emits a ValidateForm() that first hides all errors and then checks only entries flagged
        /// for validation, showing each failing control's error element, together with a
        /// HideErrors() that hides every listed error element.
        /// </summary>
        public void WriteScriptForWorkflow(System.Web.UI.WebControls.Panel pPlace)
        {
            String strReturn = "\n<script language=\"Javascript\">\n";
            strReturn += "function ValidateForm() {\n";
            strReturn += "HideErrors();\n";
            strReturn += "var ok = true;\n\n";
            foreach (Object oControl in list)
            {


                String strControl = oControl as String;
                //Validated controls will have a "0" or  a "1" appended to their ID in MajorItemContainer.InitValidatedControls.
                Int32 nValidate = ((strControl.Substring(strControl.Length - 1, 1) == "1") ? 1 : 0);
                // The flag has been read from the final character, so two characters are removed
                // to leave the plain control ID or radio description.
                strControl = strControl.Substring(0, strControl.Length - 2);

                if (nValidate == 1)
                {

                    // A radio group fails only when none of its buttons is checked; buttons are
                    // expected to be named ID_0 to ID_(n-1).
                    if (strControl.Substring(0, 6) == "radio|")
                    {
                        String[] strTemp = strControl.Substring(1).Split('|');
                        int nButtons = Convert.ToInt32(strTemp[1]);
                        String strID = strTemp[2];
                        strReturn += "if( ";
                        // For "radio|3|rbPick" this builds "if( form.rbPick_0.checked == false &&
                        // form.rbPick_1.checked == false && form.rbPick_2.checked == false  ) {";
                        // the closing part is written only inside the loop, so the count must be
                        // at least 1.
                        for (int i = 0; i < nButtons; i++)
                        {
                            strReturn += strForm + "." + strID + "_" + i.ToString() + ".checked == false ";

                            if (i != nButtons - 1)
                            {
                                strReturn += "&& ";
                            }
                            else
                            {
                                strReturn += " ) {\n";
                            }
                        }

                        strReturn += "ok = false;\n";

                        strReturn += strID + "_Error.style.display = \"block\";\n";
                    }
                    else
                    {
                        // Plain controls are passed to ValidateString; on failure the error is
                        // shown and its text reset from the msg attribute.
                        strReturn += "if (!ValidateString(" + strForm + "." + strControl + ".value)) {\n";
                        strReturn += "ok = false;\n";
                        strReturn += strControl + "_Error.style.display = \"block\";\n";

                        strReturn += "var errCtrl = $('#" + strControl + "_Error');\n";
                        strReturn += "if (errCtrl != null && errCtrl != undefined) {\n";
                        strReturn += "if (errCtrl.attr(\"msg\")!= undefined) {\n";
                        strReturn += "errCtrl.html(errCtrl.attr(\"msg\"));\n";
                        strReturn += "}\n}";
                    }
                    strReturn += "}\n\n";
                }

            }

            strReturn += "return ok;\n";
            strReturn += "}\n\n";
            strReturn += "function HideErrors() {\n";
            strReturn += "\n";
            foreach (Object oControl in list)
            {


                String strControl = oControl as String;
                // Unlike the check loop, this loop hides every entry whatever its flag, and does
                // not restore message text.
                strControl = strControl.Substring(0, strControl.Length - 2);


                if (strControl.Substring(0, 6) == "radio|")
                {
                    String[] strTemp = strControl.Substring(1).Split('|');
                    int nButtons = Convert.ToInt32(strTemp[1]);
                    String strID = strTemp[2];
                    strReturn += strID + "_Error.style.display = \"none\";\n";
                }
                else
                {
                    strReturn += strControl + "_Error.style.display = \"none\";\n";
                }

            }

            strReturn += "return;\n";
            strReturn += "}\n";
            strReturn += "</script>\n";
            Literal ltlScript = new Literal();
            ltlScript.Text = strReturn;
            pPlace.Controls.Add(ltlScript);
        }


    }

	/// <summary>
	/// Holds one row of AMS_ApplicationItem as public fields that callers set directly before
	/// asking for INSERT or UPDATE text.
	/// </summary>
	public class AppItemInfo
	{
		public String strApplicationItemID;
		public String strApplicationID;
		public String strItemID;
		public String strParentID;
		public int nMajorMinorType;
		public int nDataWFType;
		public int nSortOrder;
		public String strCreateDate;
		public String strUpdatedBySubmit;
		public String strUpdatedByAccept;
		public int nSubmitBool;
		public int nAcceptBool;
		public String strDataText;
		public int nTotalTimeSpent;
		public int nMinorItemsRequired;
		public int nMinorItemsOptional;
		public int nMinorItemsRequiredDone;
		public int nMinorItemsOptionalDone;
		public String strASProjectID;
		public String strWFDataID;
		public int nIsCondition;
		public int nUseCondition;
		public String strSelectedValue;
		public int nConditionStatus;

		/// <summary>
		/// Supplies the zero GUID written when no WFDataID is set.
		/// </summary>
		AdminStudio.Data.DBProvider m_oDbProvider;

		public AppItemInfo(AdminStudio.Data.DBProvider dbProvider)
		{
			m_oDbProvider = dbProvider;

			strApplicationItemID = "";
			strApplicationID = "";
			strItemID = "";
			strParentID = "";
			nMajorMinorType = 1;
			nDataWFType = 1;
			nSortOrder = 0;
			// The creation time is captured when the object is built, not when the SQL is
			// generated.
			strCreateDate = DateTimeHelper.GetUniversalDateTime();
			strUpdatedBySubmit = "";
			strUpdatedByAccept = "";
			// -1 marks the submit and accept flags as unset; the UPDATE without DataText leaves
			// unset flags out.
			nSubmitBool = -1;
			nAcceptBool = -1;
			strDataText = "";
			nTotalTimeSpent = 0;
			nMinorItemsRequired = 0;
			nMinorItemsOptional = 0;
			nMinorItemsRequiredDone = 0;
			nMinorItemsOptionalDone = 0;
			strASProjectID = "";
			strWFDataID = "";
			nIsCondition = 0;
			nUseCondition = 0;
			strSelectedValue = "";
			nConditionStatus = 0;
		}

		/// <summary>
		/// Builds the INSERT with values inlined. Empty ParentID, UpdatedBySubmit, UpdatedByAccept
		/// and DataText become NULL; an empty ASProjectID becomes unquoted 0 and an empty WFDataID
		/// becomes the zero GUID. DataText and SelectedValue use N'' literals for Unicode text, and
		/// SelectedValue is written as a literal even when empty.
		/// </summary>
		public String GetInsertString()
		{
			
			String strZero = Convert.ToString( m_oDbProvider.GetZeroGuid() );
			String strSql = "INSERT INTO AMS_ApplicationItem (ApplicationItemID, ApplicationID, ItemID, ParentID, MajorMinorType, DataWFType, SortOrder, CreateDate, UpdatedBySubmit, UpdatedByAccept, SubmitBool, AcceptBool, DataText, TotalTimeSpent, MinorItemsRequired, MinorItemsOptional, MinorItemsRequiredDone, MinorItemsOptionalDone, ASProjectID, WFDataID, IsCondition , UseCondition, SelectedValue, ConditionStatus) VALUES ('"
			+ SqlText(strApplicationItemID) + "', '" 
			+ SqlText(strApplicationID) + "', '" 
			+ SqlText(strItemID) + "', " 
			+ (strParentID == "" ? "NULL" : "'"+SqlText(strParentID) + "'")+ ", " 
			+ nMajorMinorType + ", " 
			+ nDataWFType + ", " 
			+ nSortOrder + ", '" 
			+ SqlText(strCreateDate) + "', " 
			+ (strUpdatedBySubmit == "" ? "NULL" : "'"+SqlText(strUpdatedBySubmit) + "'")+ ", " 
			+ (strUpdatedByAccept == "" ? "NULL" : "'"+SqlText(strUpdatedByAccept) + "'")+ ", " 
			+ nSubmitBool + ", " 
			+ nAcceptBool + ", " 
			+ (strDataText == "" ? "NULL" : "N'"+SqlText(strDataText) + "'")+ ", " 
			+ nTotalTimeSpent + ", " 
			+ nMinorItemsRequired + ", " 
			+ nMinorItemsOptional + ", " 
			+ nMinorItemsRequiredDone + ", " 
			+ nMinorItemsOptionalDone + ", " 
			+ ( strASProjectID == "" ? "0" : "'" + SqlText(strASProjectID) + "'" )+ ", " 
			+ ( strWFDataID == "" ? "'"+strZero+"'" : "'" + SqlText(strWFDataID) + "'" )+ ", " 
			+ nIsCondition + ", " 
			+ nUseCondition + ", N'" 
			+ SqlText(strSelectedValue) + "', " 
			+ nConditionStatus +
			")";

			return strSql;
		}

		/// <summary>
		/// Doubles single quotes so a value fits inside a SQL string literal, e.g. O'Brien becomes
		/// O''Brien; null is returned as null.
		/// </summary>
		private static String SqlText(String strValue)
		{
			return strValue == null ? strValue : strValue.Replace("'", "''");
		}

		/// <summary>
		/// Rows are matched on ApplicationID and ItemID, not ApplicationItemID. The statement form
		/// depends on DataText: when set it is written together with both flags, and the literal
		/// text "NULL" clears the column; when empty DataText is left unchanged and flags still at
		/// -1 are skipped.
		/// </summary>
		public String GetUpdateString()
		{
			String strZero = Convert.ToString( m_oDbProvider.GetZeroGuid() );
			String strSql;
			if(strDataText != "")
			{
				strSql = "UPDATE AMS_ApplicationItem SET SortOrder = "
					+ nSortOrder + ", SubmitBool = "
					+ nSubmitBool + ", AcceptBool = "
					+ nAcceptBool + ", UpdatedBySubmit = " 
					+ (strUpdatedBySubmit == "" ? "NULL" : "'"+SqlText(strUpdatedBySubmit) + "'")+ ", UpdatedByAccept = " 
					+ (strUpdatedByAccept == "" ? "NULL" : "'"+SqlText(strUpdatedByAccept) + "'")+ ", DataText =" 
					+ (strDataText == "NULL" ? "NULL" : "N'"+SqlText(strDataText) + "'")+ ", WFDataID = "
					+ ( strWFDataID == "" ? "'"+strZero+"'" : "'" + SqlText(strWFDataID) + "'" )
					+ " WHERE ApplicationID = '" + SqlText(strApplicationID) + "' AND ItemID = '" + SqlText(strItemID) + "'";
			}
			else
			{
				// Example: with nSubmitBool = 1 and nAcceptBool = -1 this yields "SET SortOrder =
				// 0, SubmitBool = 1, UpdatedBySubmit = ..." with AcceptBool untouched.
				strSql = "UPDATE AMS_ApplicationItem SET SortOrder = "
					+  nSortOrder + ", "
					+ (nSubmitBool == -1 ? "" :  "SubmitBool = " + nSubmitBool + ", ")
                    + (nAcceptBool == -1 ? "" :  "AcceptBool = " + nAcceptBool + ", ")
                    + "UpdatedBySubmit = "
					+ (strUpdatedBySubmit == "" ? "NULL" : "'"+SqlText(strUpdatedBySubmit) + "'")+ ", UpdatedByAccept = " 
					+ (strUpdatedByAccept == "" ? "NULL" : "'"+SqlText(strUpdatedByAccept) + "'")+ ", WFDataID = "
					+ ( strWFDataID == "" ? "'"+strZero+"'" : "'" + SqlText(strWFDataID) + "'" )
					+ " WHERE ApplicationID = '" + SqlText(strApplicationID) + "' AND ItemID = '" + SqlText(strItemID) + "'";
			}

			return strSql;
		}
	}

	/// <summary>
	/// Plain holder for a template item's fields; every string starts empty, every number zero and
	/// the options list empty but not null.
	/// </summary>
	public class TemplateItemInfo
	{
		public String strTemplateID;
		public String strTemplateName;
		public int nTemplateType;
		public String strMajorItemID;
		public String strMinorItemID;
		public int nDataWFType;
		public int nMajorMinorType;
		public String strMajorItemName;
		public String strMinorItemName;
		public int nSortOrder;
		public int nRequired;
		public String strWFDataMajorItem;
		public String strDefaultValue;
		public ArrayList listOptions;

		public TemplateItemInfo()
		{
			strTemplateID = "";
			strTemplateName = "";
			nTemplateType = 0;
			strMajorItemID = "";
			strMinorItemID = "";
			nDataWFType = 0;
			nMajorMinorType = 0;
			strMajorItemName = "";
			strMinorItemName = "";
			nSortOrder = 0;
			nRequired = 0;
			strWFDataMajorItem = "";
			strDefaultValue = "";
			listOptions = new ArrayList();
		}
	}
}
