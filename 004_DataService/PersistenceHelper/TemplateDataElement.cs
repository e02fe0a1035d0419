/*
 * Stores a template's data elements (minor items) and keeps the rows that depend on them in step,
 * using a mix of hand-built SQL and relational objects that all share one DBProvider. Insert,
 * update and delete each begin by resetting the template's update time and handling its completed
 * applications. They then write or remove the item row, its option rows and any condition built on
 * it, plus a side record for a database, web service or directory source. Update clears every side
 * record and then writes them again, so a change of element type removes the old one. When the
 * template already has applications, the change is passed on through AMS_APP.HandleAppItem with a
 * TemplateItemInfo built by InitializeTemplateData.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.DirectoryServices;
using System.Data;
using AdminStudio.Data;
using static WFM.Data.WFMEnums;
using WFM.Data.ViewModels;
using AMSBusinessLayer;
using AMSWebApplication;
using AdminStudio.Data.RelationalObjects;
using Template = AdminStudio.Data.RelationalObjects.Template;
using AdminStudio.Data.Model.RelationalObjects;


namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Persists the data elements of a template; the provider and user given to the base class are
    /// also kept here for the data-element writes.
    /// </summary>
    public class TemplateDataElement : PersistsTemplatePermission
    {
        /// <summary>
        /// Provider for every query and relational object in this class; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private DBProvider  dbProvider;

        /// <summary>
        /// Only its PersonID is used, to stamp the template's update time and to attribute changes
        /// made to completed applications.
        /// </summary>
        private WFMUser CurrentUser;
        /// <summary>
        /// The same provider and user are passed to the base class and kept in the fields above.
        /// </summary>
        public TemplateDataElement(DBProvider provider, WFMUser currentUser):base(provider, currentUser)
        {
            dbProvider = provider;
            this.CurrentUser = currentUser;

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s. A null input returns null, which string concatenation then turns
        /// into an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

      
        /// <summary>
        /// Returns the same element it was given; when the item row is written, its DataMinorItemID
        /// carries the new key, and when the write fails the element comes back with that ID
        /// unchanged.
        /// </summary>
        public TemplateDataMiniorItem InsertDataElement(TemplateDataMiniorItem DataMiniotElement)
        {

            // Runs before anything is written, so the template's update time is reset and
            // completed applications are handled even if the insert later fails.
            UpdateTemplateChangesForCompletedApplications(DataMiniotElement);
            // Holds a provisional ID from the provider, which is replaced by the key the inserted
            // row receives.
            string strResult = dbProvider.GetNewID().ToString();
            string DataMinorItemDesc = DataMiniotElement.DataMinorItemDesc;

          
            string strHelpText = DataMiniotElement.HelpText;
            // A null or empty help text is stored as a single space rather than as an empty value.
            if ((strHelpText == null) || (strHelpText.Length == 0))
                strHelpText = " ";


            bool boolHasValidation = false;
            // Only TextBlock elements can carry a validation record, and only when their
            // validation type is anything other than None.
            if (DataMiniotElement.DataType == TemplateElementType.TextBlock) //textbox
            {
                boolHasValidation = DataMiniotElement.ValidationType == DataElementValidationType.None ? false :  true;
            }

            int nIsCondition = 0;

            // The condition flag from the caller is honoured only for dropdown and radio-button
            // lists; every other type is stored with IsCondition 0.
            if (DataMiniotElement.DataType == TemplateElementType.Dropdownlistbox || DataMiniotElement.DataType == TemplateElementType.RadioButtonList)
            {
                nIsCondition = DataMiniotElement.IsCondition;
            }

            int nConditionStatus = 1;

            string strConditionItemID = DataMiniotElement.ConditionItemID;
            // A missing controlling item, given as null or as the empty-GUID string, is stored as
            // null with ConditionStatus 0; any other ID keeps status 1.
            if (strConditionItemID == Guid.Empty.ToString() || strConditionItemID == null)
            {
                strConditionItemID = null;
                nConditionStatus = 0;
            }

            string PickListFilesId = null;
            string PickListColumnsId = null;
            // The picklist file and column IDs stay null for every other type, so the assignments
            // further down are skipped.
            if (DataMiniotElement.DataType == TemplateElementType.PickList)
            {
                PickListFilesId = DataMiniotElement.PickListFilesId;
                PickListColumnsId = DataMiniotElement.PickListColumnsId;
            }

            string validationid = null;
            if (boolHasValidation)
            {
                // The validation record is inserted first so that its key can be linked on the
                // item row. The message has its quotes doubled here, but the expression is stored
                // as given.
                var valobj = new ValidationExpression(dbProvider);
                valobj.Message = string.IsNullOrEmpty(DataMiniotElement.ValidationMessage) ? string.Empty : DataMiniotElement.ValidationMessage.Replace("'", "''");
                valobj.ValidationType = (int)DataMiniotElement.ValidationType;
                valobj.Expression = string.IsNullOrEmpty(DataMiniotElement.ValidationExpression) ? string.Empty : DataMiniotElement.ValidationExpression;
                // If this insert fails, validationid stays null and the item is saved without a
                // Validation link.
                if (valobj.Insert())
                {
                  validationid = valobj.ValidationKey;
                }

            }




            DataMinorItemTpl   itemtemplate = new DataMinorItemTpl(dbProvider);
            itemtemplate.DataMajorItemID = DataMiniotElement.DataMajorItemID;
            // DataMinorItemDesc and DataMinorItemInternalDesc must not be null, because Trim is
            // called on both.
            itemtemplate.DataMinorItemDesc = DataMiniotElement.DataMinorItemDesc.Trim();
            itemtemplate.DataMinorItemInternalDesc = DataMiniotElement.DataMinorItemInternalDesc.Trim();
            itemtemplate.DataType = (int)DataMiniotElement.DataType;
            itemtemplate.Required = DataMiniotElement.Required;
            itemtemplate.SortOrder = DataMiniotElement.SortOrder;
            itemtemplate.IsCondition = nIsCondition;
            itemtemplate.ConditionStatus = nConditionStatus;
            itemtemplate.ConditionItemID = strConditionItemID;
            itemtemplate.SelectionValue = string.IsNullOrEmpty(DataMiniotElement.SelectionText) ? string.Empty : DataMiniotElement.SelectionText;


            // Validate holds the numeric value of the validation type, which is 0 for None only if
            // the enum's first member keeps its default value.
            itemtemplate.Validate = (int)DataMiniotElement.ValidationType;
            // DataProcedures and CommonUsed elements overwrite the selection text set above with
            // ASPropertiesId; CommonUsed also clears the column name.
            if (DataMiniotElement.DataType == TemplateElementType.DataProcedures)
            {
                itemtemplate.SelectionValue = DataMiniotElement.ASPropertiesId;
                itemtemplate.ColumnValueName = DataMiniotElement.AsPropertyValue;
            }

            if (DataMiniotElement.DataType == TemplateElementType.CommonUsed)
            {
                itemtemplate.SelectionValue = DataMiniotElement.ASPropertiesId;
                itemtemplate.ColumnValueName = string.Empty;
            }

            if (PickListFilesId != null)
            {
                itemtemplate.InputFileName = PickListFilesId;
            }

            // For a PickList this overrides any ColumnValueName set by the type branches above.
            if (PickListColumnsId != null)
            {
                itemtemplate.ColumnValueName = PickListColumnsId;
            }

            itemtemplate.HelpText = strHelpText;

            if (validationid != null)
            {
                itemtemplate.Validation = validationid;

            }
           
         
            // Every step inside this block needs the new item ID, so nothing here runs when the
            // item row cannot be written.
            if (itemtemplate.InsertMinorItem())
            {
                //report success
                strResult = itemtemplate.DataMinorItemID;


                // The new key is written back so that the helpers below, and the caller, see the
                // stored ID.
                DataMiniotElement.DataMinorItemID = strResult;
                DataMiniotElement.DataMinorItemID = strResult;

                // Option rows are keyed by DataMinorItemID, so they can only be written after the
                // ID has been copied back.
                InsertDataMinorOptions(DataMiniotElement);

                if (nIsCondition == 1)
                    InsertCondition(DataMiniotElement);

                Template objTemplate = Template.get_Instance(dbProvider, DataMiniotElement.TemplateID);

                // Applications already built from this template receive the new item through an
                // "Add" action.
                if (objTemplate.ApplicationCount > 0)
                {
                    AMS_APP.HandleAppItem(InitializeTemplateData(objTemplate, DataMiniotElement), dbProvider, "Add");
                }

                // Each Commit helper checks the element type itself, so at most the one matching
                // the type writes a side record.
                CommitDBSourceChanges(DataMiniotElement);
                CommitWebServiceChanges(DataMiniotElement);
                CommitDirectoryServiceChanges(DataMiniotElement);
             
                

            }

            return DataMiniotElement;

        }




        /// <summary>
        /// Deletes an element in a fixed order: its condition, then its source side records, then
        /// its option rows, role rows and item row; after that it lowers the major item's minor
        /// count and informs existing applications.
        /// </summary>
        public void DeleteDataMiniorItem(TemplateDataMiniorItem DataMiniotElement)

        {
            string strSQL = "";
            // The stored row is loaded before anything is deleted, because its IsCondition flag
            // and ID drive the steps below.
            DataMinorItemTpl oDataMinor = DataMinorItemTpl.get_Instance(dbProvider, DataMiniotElement.DataMinorItemID);
            UpdateTemplateChangesForCompletedApplications(DataMiniotElement);
           
            // The stored flag is used here, not the caller's, so a condition recorded in the
            // database is always removed.
            if (oDataMinor.IsCondition == 1)
            {
                DeleteCondition(DataMiniotElement.DataMinorItemID);
            }

            // Side records are removed before the item row, while the item's ID still resolves
            // them.
            ClearDirectorySourceChanges(DataMiniotElement);
            ClearDBSourceChanges(DataMiniotElement);
            ClearWebServiceChanges(DataMiniotElement);
            strSQL = "DELETE FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID = '" + EscapeSql(oDataMinor.DataMinorItemID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

            strSQL = "DELETE FROM AMS_TemplateRole WHERE ItemID = '" + EscapeSql(oDataMinor.DataMinorItemID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);



            //Delete the item from template
            strSQL = "DELETE FROM AMS_DataMinorItemTpl WHERE DataMinorItemID = '" + EscapeSql(oDataMinor.DataMinorItemID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);


            strSQL = "DELETE FROM AMS_TemplateRole WHERE ItemID = '" + EscapeSql(oDataMinor.DataMinorItemID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

            //Update Major Item minorcount
            DataMajorItemTpl oDataMajor = DataMajorItemTpl.get_Instance(dbProvider, DataMiniotElement.DataMajorItemID);
            // The count is read and then written back minus one, for example a stored DataMinorCnt
            // of 5 is set to 4.
            strSQL = "UPDATE AMS_DataMajorItemTpl SET DataMinorCnt = " + (oDataMajor.DataMinorCnt - 1) + " WHERE DataMajorItemID = '" + EscapeSql(DataMiniotElement.DataMajorItemID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);


            Template objTemplate = Template.get_Instance(dbProvider, DataMiniotElement.TemplateID);


            // Applications already built from this template have the item removed through a
            // "Delete" action.
            if (objTemplate.ApplicationCount > 0)
            {
                AMS_APP.HandleAppItem(InitializeTemplateData(objTemplate, DataMiniotElement), dbProvider, "Delete");
            }
        }

        /// <summary>
        /// Looks up the condition raised by the given minor item and does nothing if there is none.
        /// Otherwise it detaches every item that depends on that condition, removes the workflow
        /// branch points built on it, and deletes the condition's options before the condition
        /// itself.
        /// </summary>
        private void DeleteCondition(string minoritemid)
        {
            IDataReader dataReader = null;
            string strConditionID;
            string strSQL = "SELECT ConditionID FROM AMS_Condition WHERE MinorItemID = '" + EscapeSql(minoritemid) + "'";

            object objConditionID = dbProvider.ExecuteScalar(CommandType.Text, strSQL);

            if (objConditionID != null)
            {
                // The scalar result is converted and escaped once, and the escaped value is reused
                // in every statement below.
                strConditionID = EscapeSql(objConditionID.ToString());
                string strEmpty = "NULL";
                // Dependent items are reset to the unconditioned state: ConditionStatus 0, no
                // controlling item and an empty selection value.
                strSQL = "UPDATE AMS_DataMajorItemTpl SET ConditionStatus = 0, ConditionItemID = " + strEmpty + ", SelectionValue = '' WHERE ConditionItemID = '" + strConditionID + "'";

                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                strSQL = "UPDATE AMS_DataMinorItemTpl SET ConditionStatus = 0,  ConditionItemID = " + strEmpty + ", SelectionValue = '' WHERE ConditionItemID = '" + strConditionID + "'";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                // Workflow minor items of types 4 and 5 are left untouched here; the type 4 rows
                // are handled as branch points below.
                strSQL = "UPDATE AMS_WFMinorItemTpl SET ConditionStatus = 0, ConditionItemID = " + strEmpty + ", SelectionValue = '' WHERE ConditionItemID = '" + strConditionID + "' AND WFMinorItemType <> 4 AND WFMinorItemType <> 5";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                // The array holds at most 100 workflow major item IDs; a 101st distinct row would
                // throw IndexOutOfRangeException in the read loop.
                string[] strMajorItemArray = new string[100];
                int nItemCnt = 0;

                // All IDs are collected and the reader is closed in finally before any branch
                // point is deleted, so the deletes never run while the reader is still open.
                try

                {
                    //Get all the Branch points
                    strSQL = "SELECT DISTINCT WFMajorItemID FROM AMS_WFMinorItemTpl WHERE ConditionItemID = '" + strConditionID + "' AND WFMinorItemType = 4";
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
                    nItemCnt = 0;
                    while (dataReader.Read())
                    {
                        strMajorItemArray[nItemCnt] = dataReader.GetValue(dataReader.GetOrdinal("WFMajorItemID")).ToString();
                        nItemCnt++;

                    }
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
                // Each collected workflow major item is passed to DeleteBranchPoint one at a time.
                for (int i = 0; i < nItemCnt; i++)
                {
                    AMS_WORKFLOW.DeleteBranchPoint(strMajorItemArray[i], dbProvider);
                }

                // Options are deleted before the condition row they point to.
                strSQL = "DELETE FROM AMS_ConditionOption WHERE ConditionID = '" + strConditionID + "'";

                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                strSQL = "DELETE FROM AMS_Condition WHERE ConditionID = '" + strConditionID + "'";

                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
            }
           
        }
      


        /// <summary>
        /// Returns true only when the item row's Update succeeds. The validation record is changed
        /// before that call, so it can already be updated, deleted or inserted even when false is
        /// returned.
        /// </summary>
        public bool   UpdateDataElement(TemplateDataMiniorItem DataMiniotElement)
        {
            bool   boolResult = false;
            // Runs first, for the same reason as in InsertDataElement.
            UpdateTemplateChangesForCompletedApplications(DataMiniotElement);
            string strSQL = "";
            DBProvider dbprovider = dbProvider;

              string DataMinorItemDesc = DataMiniotElement.DataMinorItemDesc;

            string strHelpText = DataMiniotElement.HelpText;
            // A null or empty help text is stored as a single space, as on insert.
            if ((strHelpText == null) || (strHelpText.Length == 0))
                strHelpText = " ";


            if (DataMiniotElement.DataType == TemplateElementType.TextBlock) //textbox
            {
                var validationtype = DataMiniotElement.ValidationType;
            }

            int nIsCondition = 0;

            // As on insert, only dropdown and radio-button lists keep the condition flag.
            if (DataMiniotElement.DataType == TemplateElementType.Dropdownlistbox || DataMiniotElement.DataType == TemplateElementType.RadioButtonList)
            {
                nIsCondition = DataMiniotElement.IsCondition;
            }

            string PickListFilesId = null;
            string PickListColumnsId = null;
            // Picklist IDs are taken only for PickList elements.
            if (DataMiniotElement.DataType == TemplateElementType.PickList)
            {
                PickListFilesId = DataMiniotElement.PickListFilesId;
                PickListColumnsId = DataMiniotElement.PickListColumnsId;
            }

            int nConditionStatus = 1;

           

            string strConditionItemID = DataMiniotElement.ConditionItemID;
            // A null or empty-GUID controlling item becomes null with ConditionStatus 0.
            if (strConditionItemID == Guid.Empty.ToString() || strConditionItemID == null)
            {
                strConditionItemID = null;
                nConditionStatus = 0;
            }

            //Validations
            DataMinorItemTpl itemTemplate = DataMinorItemTpl.get_Instance(dbprovider, DataMiniotElement.DataMinorItemID);
            string validationId = null;
            // There are three cases. If a linked validation record exists, it is updated, or
            // deleted when the new type is None. If the item has a link but the record is not
            // found, a new record is inserted whatever the type. If there is no link and the type
            // is not None, a new record is created.
            if (itemTemplate != null && !string.IsNullOrEmpty(itemTemplate.Validation))
            {
                ValidationExpression valExpression = ValidationExpression.get_Instance(dbprovider, itemTemplate.Validation);
                if (valExpression != null)
                {
                    valExpression.Message = string.IsNullOrEmpty(DataMiniotElement.ValidationMessage) ? string.Empty : DataMiniotElement.ValidationMessage;
                    valExpression.ValidationType = (int)DataMiniotElement.ValidationType;
                    valExpression.Expression = string.IsNullOrEmpty(DataMiniotElement.ValidationExpression) ? string.Empty : DataMiniotElement.ValidationExpression;
                    // When the existing record is kept, the item is relinked to the caller's
                    // Validation value rather than to the loaded key.
                    validationId = DataMiniotElement.Validation;
                    if (DataMiniotElement.ValidationType == DataElementValidationType.None)
                    {
                        valExpression.Delete();
                        validationId = null;
                    }
                    else
                    {
                        valExpression.Update();
                    }
                }
                else
                {
                    valExpression = new ValidationExpression(dbProvider);
                    valExpression.Message = string.IsNullOrEmpty(DataMiniotElement.ValidationMessage) ? string.Empty : DataMiniotElement.ValidationMessage;
                    valExpression.ValidationType = (int)DataMiniotElement.ValidationType;
                    valExpression.Expression = string.IsNullOrEmpty(DataMiniotElement.ValidationExpression) ? string.Empty : DataMiniotElement.ValidationExpression;
                    validationId = DataMiniotElement.Validation;
                    valExpression.Insert();
                    // The freshly inserted record's key replaces the value assigned two lines
                    // above.
                    validationId = valExpression.ValidationKey;

                }

            }
            else if (DataMiniotElement.ValidationType != DataElementValidationType.None)
            {
                ValidationExpression valObj = ValidationExpression.get_New(dbProvider);
                valObj.Message = string.IsNullOrEmpty(DataMiniotElement.ValidationMessage) ? string.Empty : DataMiniotElement.ValidationMessage;
                valObj.ValidationType = (int)DataMiniotElement.ValidationType;
                valObj.Expression = string.IsNullOrEmpty(DataMiniotElement.ValidationExpression) ? string.Empty : DataMiniotElement.ValidationExpression;
                if (valObj.Insert())
                {
                    validationId = valObj.ValidationKey;

                }

            }

            // The major item is loaded here and reused below for the rollback rule and the
            // condition's display name.
            DataMajorItemTpl oDataTemplate = DataMajorItemTpl.get_Instance(dbprovider, DataMiniotElement.DataMajorItemID);
            //if usedbyWF, the default value is false
            int supportautorollback = 0;

            // Auto-rollback is kept only when the major item is used by a workflow (UsedByWF 1)
            // and this element is a condition; otherwise it is stored as 0.
            if ( oDataTemplate.UsedByWF ==  1 && nIsCondition == 1)
            {
                supportautorollback = DataMiniotElement.SupportAutoRollback;
            }




            itemTemplate.DataMinorItemDesc = DataMiniotElement.DataMinorItemDesc.Trim();
            itemTemplate.DataMinorItemInternalDesc = DataMiniotElement.DataMinorItemInternalDesc.Trim();
            itemTemplate.DataType = (int)DataMiniotElement.DataType;
            itemTemplate.Required = DataMiniotElement.Required;
            itemTemplate.SortOrder = DataMiniotElement.SortOrder;
            itemTemplate.IsCondition = nIsCondition;
            itemTemplate.ConditionStatus = nConditionStatus;


            itemTemplate.ConditionItemID = string.IsNullOrEmpty(strConditionItemID)
                ? null : strConditionItemID;

            itemTemplate.SelectionValue = string.IsNullOrEmpty(DataMiniotElement.SelectionText) ? string.Empty : DataMiniotElement.SelectionText;


            // Unlike insert, Validate is copied from the element's own Validate value rather than
            // from its validation type, and the expression is also stored on the item with its
            // quotes doubled.
            itemTemplate.Validate = DataMiniotElement.Validate;
            itemTemplate.ValidationExpression = string.IsNullOrEmpty(DataMiniotElement.ValidationExpression) ? string.Empty : DataMiniotElement.ValidationExpression.Replace("'", "''");
            itemTemplate.SupportAutoRollback = supportautorollback;

            // Same type-specific overrides as on insert: ASPropertiesId replaces the selection
            // text, and CommonUsed clears the column name.
            if (DataMiniotElement.DataType == TemplateElementType.DataProcedures)
            {
                itemTemplate.SelectionValue = DataMiniotElement.ASPropertiesId;
                itemTemplate.ColumnValueName = DataMiniotElement.AsPropertyValue;
            }

            if (DataMiniotElement.DataType == TemplateElementType.CommonUsed)
            {
                itemTemplate.SelectionValue = DataMiniotElement.ASPropertiesId;
                itemTemplate.ColumnValueName = string.Empty;
            }

            if (PickListFilesId != null)
            {
                itemTemplate.InputFileName = PickListFilesId;
            }

            if (PickListColumnsId != null)
            {
                itemTemplate.ColumnValueName = PickListColumnsId;
            }

            itemTemplate.HelpText = strHelpText;

            if (validationId != null)
            {
                itemTemplate.Validation = validationId;

            }

            // Option rows are replaced wholesale: all existing rows for the item are deleted, then
            // rebuilt from the element.
            if (itemTemplate.Update())
            {

                //Delete the old options and insert the new ones

                strSQL = "DELETE FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID = '" + EscapeSql(DataMiniotElement.DataMinorItemID) + "'";

                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);




                InsertDataMinorOptions(DataMiniotElement);

                // A condition element renames its existing condition and replaces that condition's
                // options, or creates a new condition if none exists. A non-condition element has
                // any existing condition removed, and the items depending on it are detached.
                if (nIsCondition == 1)

                {
                    object objConditionID = dbProvider.ExecuteScalar(CommandType.Text, "SELECT ConditionID FROM AMS_Condition WHERE MinorItemID = '" + EscapeSql(DataMiniotElement.DataMinorItemID) + "'");
                    if (objConditionID != null)
                    {
                        Condition oCondition = Condition.get_Instance(dbProvider, objConditionID.ToString());
                        // The name is the major item's name, then " - ", then the element
                        // description with quotes doubled, for example "Hardware - Model".
                        oCondition.ItemName = oDataTemplate.DataMajorItemName + " - " + DataMiniotElement.DataMinorItemDesc.Replace("'", "''");
                        oCondition.Update();
                        dbProvider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_ConditionOption WHERE ConditionID = '" + EscapeSql(objConditionID.ToString()) + "'");
                        InsertConditionOptions(objConditionID.ToString(), DataMiniotElement);
                    }
                    else
                    {
                        InsertCondition(DataMiniotElement);
                    }

                }
                else
                {
                    DeleteCondition(DataMiniotElement.DataMinorItemID);
                }

                Template objTemplate = Template.get_Instance(dbprovider, DataMiniotElement.TemplateID);

                // Applications already built from this template receive the change through an
                // "Update" action.
                if (objTemplate.ApplicationCount > 0)
                {
                    AMS_APP.HandleAppItem(InitializeTemplateData(objTemplate, DataMiniotElement), dbprovider, "Update");
                }

                // All three side records are cleared and then committed again, so an element whose
                // type changed loses the old source record and an unchanged type gets a fresh one.
                ClearDirectorySourceChanges(DataMiniotElement);
                ClearDBSourceChanges(DataMiniotElement);
                ClearWebServiceChanges(DataMiniotElement);

                CommitDBSourceChanges(DataMiniotElement);
                CommitWebServiceChanges(DataMiniotElement);
                CommitDirectoryServiceChanges(DataMiniotElement);

                boolResult = true;

            }



            return boolResult;
        }
      

        /// <summary>
        /// Clear the webParams 
        /// </summary>
        /// <returns></returns>
        private void ClearWebApiParams(TemplateDataMiniorItem DataMiniotElement)
        {
            // Removes the API association row for this major and minor item pair, then its
            // parameter rows, both matched on the same two IDs.
            var strsql = string.Format("delete from AMS_ASINTEGRATIONMETHOD_DATAITEM  where DataMajorId = '{0}' and DataItemId = '{1}'", EscapeSql(DataMiniotElement.DataMajorItemID), EscapeSql(DataMiniotElement.DataMinorItemID));
            dbProvider.ExecuteScalar(CommandType.Text, strsql);
            /* Also Delete from Parameters tables */
            var strsql1 = string.Format("delete from AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS where DataMajorId ='{0}' and DataItemId ='{1}'", EscapeSql(DataMiniotElement.DataMajorItemID), EscapeSql(DataMiniotElement.DataMinorItemID));

            dbProvider.ExecuteScalar(CommandType.Text, strsql1);
        }

        private void AssociateAPiMethodToElement(TemplateDataMiniorItem dmElmnt)
        {
            // Nothing is written unless an API method is selected; each association row gets a new
            // random GUID as its key.
            if (!string.IsNullOrEmpty(dmElmnt.SelectedApiMethodId))
            {
                var strSql = string.Format("INSERT INTO dbo.AMS_ASINTEGRATIONMETHOD_DATAITEM  (ItemID,DataMajorId, DataItemId, WebAPIId, APIURL)  VALUES('{0}','{1}','{2}','{3}','{4}')", new object[] { Guid.NewGuid(), EscapeSql(dmElmnt.DataMajorItemID), EscapeSql(dmElmnt.DataMinorItemID), EscapeSql(dmElmnt.SelectedApiMethodId), EscapeSql(dmElmnt.ApIURl) });
                dbProvider.ExecuteScalar(CommandType.Text, strSql);
            }
        }

        /// <summary>
        /// Saves the Api connections Incase of list from API methods
        /// </summary>
        /// <returns></returns>
        private void CommitWebApiParams(TemplateDataMiniorItem DataMiniotElement)
        {
            // Links the selected API method to the element, then stores one parameter row for each
            // option whose name contains an underscore. The index is parsed from the second
            // underscore segment, so "param_2" gives 2 and "a_3_x" gives 3. Names without an
            // underscore are skipped, and a second segment that is not a number makes int.Parse
            // throw FormatException.
            string sql = string.Empty;
            AssociateAPiMethodToElement(DataMiniotElement);
            var paramOptions = DataMiniotElement.ServiceParamOptions;

            if (paramOptions != null && paramOptions.Any())
            {
                foreach (var op in paramOptions)
                {
                    var parmIndx = 0;
                    var isName = op.ParameterName.Split('_');
                    if (isName.Length > 1)
                    {
                        parmIndx = int.Parse(isName[1].ToString());
                        // ParameterType is formatted straight into the statement with ToString,
                        // without EscapeSql.
                        sql = string.Format("INSERT INTO [dbo].[AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS]  (DataPramId, DataMajorId, DataItemId, WebAPIId, ParameterName, ParameterIndex, parameterType, ParamValue) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')", new object[] { Guid.NewGuid() ,EscapeSql(DataMiniotElement.DataMajorItemID), EscapeSql(DataMiniotElement.DataMinorItemID), EscapeSql(DataMiniotElement.SelectedApiMethodId), EscapeSql(op.ParameterName), parmIndx, op.ParameterType, EscapeSql(op.ParameterValue) });
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }
                }
            }
        }

        

        /// <summary>
        /// Stamps the template's update time with the current user's PersonID. When the template
        /// has completed applications, it hands them to HandleCompletedApp with the template's ID
        /// and name and an empty string argument.
        /// </summary>
        private void UpdateTemplateChangesForCompletedApplications(TemplateDataMiniorItem DataMiniotElement)
        {

            
            Template objTemplate = Template.get_Instance(dbProvider, DataMiniotElement.TemplateID);
            AMS_TEMPLATE.ResetTemplateUpdateTime(DataMiniotElement.TemplateID, dbProvider,CurrentUser.PersonID);

            if (objTemplate.CompletedApplicationCount > 0)
            {
               
                AMS_APP.HandleCompletedApp(new TemplateItemInfo() { strTemplateID = objTemplate.TemplateID, strTemplateName = objTemplate.TemplateName }, dbProvider,"",CurrentUser.PersonID );

            }
        }

        /// <summary>
        /// Acts only for a WebServiceList element that has an item ID and a list ID other than "".
        /// It stores the link to the web service, connects to it, and then stores one parameter row
        /// for each parameter of the chosen web method that has a matching option.
        /// </summary>
        private void CommitWebServiceChanges(TemplateDataMiniorItem DataMiniotElement)
        {
            if (!string.IsNullOrEmpty(DataMiniotElement.DataMinorItemID))
            {

                DBProvider dbp = dbProvider;

                if (DataMiniotElement.DataType == TemplateElementType.WebServiceList && DataMiniotElement.WebServiceListId != "")
                {
                    ExternalWebServiceSources websource = ExternalWebServiceSources.get_Instance(dbp, DataMiniotElement.WebServiceListId);
                    if (websource != null)
                    {

                        ExternalWebService_DataItem item = ExternalWebService_DataItem.get_New(dbp);
                        item.ExternalWebServiceID_ = websource.ID;
                        item.DataMinorItemID_ = DataMiniotElement.DataMinorItemID;
                        item.WebMethod = DataMiniotElement.WebServiceMethodId;
                        item.UIType = DataMiniotElement.UiType.ToString();
                        item.SearchParameterName = DataMiniotElement.SearchParamListId;
                        item.DetailsURL = DataMiniotElement.DetailsURL;
                        // The link row is inserted before connecting, so if Connect fails the
                        // method returns leaving the link without parameter rows.
                        item.Insert();

                        string username = websource.UserName;
                        string password = websource.Password;
                        string domain = websource.Domain;
                        // With system-defined impersonation, the source's own credentials are
                        // replaced by the system user's, with their quotes doubled.
                        if (ImpersonateUser.GetImpersonationType(websource.AuthenticationType) == ImpersonationType.ImpersonateSystemDefined)
                        {
                            SystemUser systemUser = new SystemUser(dbp);

                            username = systemUser.UserName.Replace("'", "''");
                            password = systemUser.Password.Replace("'", "''");
                            domain = systemUser.Domain.Replace("'", "''");

                        }

                        WebServiceInvoker invoker = null;


                        invoker = new WebServiceInvoker(websource.URL, username, password, domain,
                            ImpersonateUser.GetImpersonationType(websource.AuthenticationType));



                        if (!invoker.Connect()) return;


                        var psetting = DataMiniotElement.ServiceParamOptions;




                        // Only the first method whose name matches, ignoring case, is used; the
                        // return after its parameters skips any later overloads.
                        foreach (MethodInfo method in invoker.WebMethods)
                        {
                            if (method.Name.Equals(item.WebMethod, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The index counts stored parameters only. For example, method
                                // parameters (a, b, c) with options for a and c are stored with
                                // indexes 1 and 2, and b is skipped.
                                int parameterIndex = 1;
                                ParameterInfo[] parameters = method.GetParameters();
                                foreach (ParameterInfo pi in parameters)
                                {
                                    ExternalWebServiceParameters parameter = ExternalWebServiceParameters.get_New(dbp);
                                    parameter.ExternalWebService_DataItem_ID_ = item.ID;
                                    parameter.ParameterIndex = parameterIndex;
                                    parameter.ParameterName = pi.Name;

                                    if (psetting != null)
                                    {
                                        // Options are matched to method parameters by name,
                                        // ignoring case under the current culture; the first match
                                        // wins.
                                        var param = psetting.Where(m => m.ParameterName.Equals(pi.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                                        if (param != null)
                                        {
                                            parameter.ParameterType = param.ParameterType.ToString();
                                            parameter.ParameterValue = param.ParameterValue;
                                            parameter.Insert();
                                            parameterIndex++;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }

                }
             

            }
        }

        private void ClearWebServiceChanges(TemplateDataMiniorItem DataMiniotElement)
        {
            // Deletes the web service link found by the item ID, if there is one.
            var ewsi = ExternalWebService_DataItem.get_Instance_By_MinorID(dbProvider, DataMiniotElement.DataMinorItemID);
            if (ewsi != null)
            {
                ewsi.Delete();

            }
        }

        public void ClearDirectorySourceChanges(TemplateDataMiniorItem DataMiniotElement)
        {
            // Deletes the directory attribute link for the item, if there is one.
            LDAPAttributes_DataItem item = LDAPAttributes_DataItem.get_Instance(dbProvider, DataMiniotElement.DataMinorItemID);
            if (item != null)
            {
                item.Delete();
            }
        }

        public void ClearDBSourceChanges(TemplateDataMiniorItem DataMiniotElement)
        {
            // Deletes the external database source link for the item, if there is one.
            ExternalSources_DataItem item = ExternalSources_DataItem.get_Instance(dbProvider, DataMiniotElement.DataMinorItemID);
            if (item != null)
            {
                item.Delete();

            }
        }



        public void CommitDBSourceChanges(TemplateDataMiniorItem DataMiniotElement)
        {

            // Only DropdownlistDBSource elements get a source record, holding the source ID, the
            // query and the column whose value is persisted.
            if (DataMiniotElement.DataType == TemplateElementType.DropdownlistDBSource)
            {

                ExternalSources_DataItem item = ExternalSources_DataItem.get_New(dbProvider);
                item.DataMinorItemID = DataMiniotElement.DataMinorItemID;
                item.SourceID = DataMiniotElement.SQLDataSourceID;
                // The query is stored with every single quote turned into a double quote.
                item.SQLQuery = ReplaceSingleQuotestoDouble(DataMiniotElement.SqlQuery);
                item.PersistedColumn = DataMiniotElement.PersisteColumnName;

                item.Insert();

            }

        }

        public void CommitDirectoryServiceChanges(TemplateDataMiniorItem DataMiniotElement)
        {


            // Only ActiveDirectorySource elements get a directory attribute link.
            if (DataMiniotElement.DataType == TemplateElementType.ActiveDirectorySource)
            {

                LDAPAttributes_DataItem item = LDAPAttributes_DataItem.get_New(dbProvider);
                item.AttributeID = DataMiniotElement.DirectoryDataElementId;
                item.DataMinorItemID = DataMiniotElement.DataMinorItemID;
                item.Insert();

            }
        }

        private string ReplaceSingleQuotestoDouble(string SQLQuery)
        {
            // Each ' becomes ", so name = 'x' is stored as name = "x"; a null or empty query is
            // returned unchanged.
            if (!string.IsNullOrEmpty(SQLQuery))
            {
                SQLQuery = SQLQuery.Replace("'", "\"");
            }
            return SQLQuery;
        }
        /// <summary>
        /// Writes the option rows for an element. Dropdown, radio, checkbox-list and checkbox
        /// elements split SelectionList on newline characters; environment, package-format,
        /// distribution and CommonUsed elements split their ID list on commas. TextBlock, Hidden
        /// and date elements get a single text row instead, and any other type writes nothing.
        /// </summary>
        private void InsertDataMinorOptions(TemplateDataMiniorItem DataMinorElement)
        {
            string strSQL = "";
            DBProvider dbprovider = dbProvider;
            string strValue = "";
            string[] strArray = null;
            int n;
            string strText="";
            char[] splitchar = { '\n', '\r' };
            string selections = string.Empty;

            switch (DataMinorElement.DataType)
            {
                case TemplateElementType.Dropdownlistbox:
                case TemplateElementType.RadioButtonList:
                    strValue = DataMinorElement.SelectionList;
                    // For these four types SelectionList must not be null, because Split is called
                    // on it directly.
                    strArray = strValue.Split(splitchar);
                    // Joining a one-element array yields SelectionValue itself, with null becoming
                    // an empty string.
                    selections = string.Join(",", new string[] { DataMinorElement.SelectionValue });
                    break;

                case TemplateElementType.CheckBoxList:
                case TemplateElementType.CheckBox:
                    strValue = DataMinorElement.SelectionList;
                    strArray = strValue.Split(splitchar);
                    selections = string.Join(",", new string[] { DataMinorElement.SelectionValue });
                    break;
                case TemplateElementType.EnvironmentType:
                    strValue = DataMinorElement.TargetEnvironmentsId;
                    // An empty or null ID list leaves strArray null; the empty strValue below then
                    // skips the loop.
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strArray = strValue.Split(',');

                    }
                    break;

                case TemplateElementType.PackageFormatList:
                    strValue = DataMinorElement.PackageFormatsId;
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strArray = strValue.Split(',');

                    }
                    break;
                case TemplateElementType.DistributionEnvironmentList:
                    strValue = DataMinorElement.DistributionEnvironmentsId;
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strArray = strValue.Split(',');

                    }
                    break;

                case TemplateElementType.CommonUsed:
                    strValue = DataMinorElement.ASPropertiesId;
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strArray = strValue.Split(',');

                    }
                    break;

            }

            if (string.IsNullOrEmpty(strValue))
                strValue = string.Empty;
            // Splitting CRLF text yields empty entries, which are skipped, but n still advances.
            // "A\r\nB" splits into A, an empty entry and B, so A gets SortOrder 1 and B gets
            // SortOrder 3.
            if (strValue.Length > 0)
            {
                for (n = 0; n < strArray.Length; n++)
                {
                    string IsDefault = "0";
                    string r_p_id = string.Empty;
                    strText = strArray[n];
                    if (strText.Length > 0)
                    {
                        //Mark the selection as default
                        if (DataMinorElement.DataType == TemplateElementType.Dropdownlistbox ||
                            DataMinorElement.DataType == TemplateElementType.RadioButtonList)
                        {
                            // The whole selection is lower-cased, with each apostrophe replaced by
                            // "&#39", and compared with the lower-cased option. For example, a
                            // selection of "Yes" marks the option "yes" as the default.
                            if (selections.ToLower().Replace("'","&#39") == strText.ToLower())
                            {
                                IsDefault = "1";
                            }

                            //Set autorollback according to the value
                            if (DataMinorElement.SupportAutoRollback == 1 && DataMinorElement.RollBackOptionList != null && DataMinorElement.RollBackOptionList.Any())
                            {
                                // The rollback target is looked up by exact option text. A missing
                                // key gives a default pair whose Value is null, so r_p_id ends up
                                // as an empty string.
                                r_p_id = DataMinorElement.RollBackOptionList.Where(m => m.Key.Equals(strText)).FirstOrDefault().Value?.BranchContentId ?? string.Empty;
                            }
                        }
                        else
                        {
                            // Checkbox and list types may have several defaults: the selection is
                            // split on commas and every exact match is marked. For example, "A,C"
                            // marks A and C.
                            if (selections.Length > 0)
                            {
                                char[] splitchar1 = { ',' };
                                string[] strArray1 = selections.Split(splitchar1);
                                foreach (var v in strArray1)
                                {
                                    if (v == strText)
                                    {
                                        IsDefault = "1";
                                    }
                                }
                            }
                        }
                        // The rollback column is written only when a rollback target was found for
                        // this option.
                        if (r_p_id != "")
                        {
                            strSQL = "INSERT INTO AMS_DataMinorItemTextTpl (DataMinorItemID, MinorItemText, SortOrder,DefaultItem, RollbackWFMinorId) VALUES ('" + EscapeSql(DataMinorElement.DataMinorItemID) + "', N'" + strText.Replace("'", "''") + "', " + (n + 1) + ",N'" + IsDefault + "', '" + EscapeSql(r_p_id) + "')";
 
                        }
                        else
                        {
                              strSQL = "INSERT INTO AMS_DataMinorItemTextTpl (DataMinorItemID, MinorItemText, SortOrder,DefaultItem) VALUES ('" + EscapeSql(DataMinorElement.DataMinorItemID) + "', N'" + strText.Replace("'", "''") + "', " + (n + 1) + ",N'" + IsDefault + "')";
                        }
                        dbprovider.ExecuteNonQuery(CommandType.Text, strSQL);
                    }
                }

            }

            // These types store one text row at SortOrder 0, and it is marked as the default only
            // when its text is not empty.
            if (DataMinorElement.DataType == TemplateElementType.TextBlock || DataMinorElement.DataType == TemplateElementType.Hidden || DataMinorElement.DataType == TemplateElementType.DatePickler)
            {
                //update Default text
                string IsDefault = "0";
                selections = "";




                var textvalue = string.Empty;
                switch (DataMinorElement.DataType)
                {
                    case TemplateElementType.TextBlock:
                        textvalue = string.IsNullOrEmpty(DataMinorElement.TextValue) ?
                            string.Empty : DataMinorElement.TextValue;
                        break;

                    case TemplateElementType.Hidden:
                        textvalue = string.IsNullOrEmpty(DataMinorElement.TextValue) ?
                            string.Empty : DataMinorElement.TextValue;
                        break;

                    case TemplateElementType.DatePickler:
                        // The date is stored as DateTimeField's ToString text, so its format
                        // follows that value's ToString.
                        textvalue = DataMinorElement.DateTimeField.ToString();
                        break;
                }


                if (textvalue == null || textvalue == "")
                {
                    textvalue = "";

                }
                else
                {
                    IsDefault = "1";
                    
                }
                // No row is written until the element has a real item ID, meaning one that is
                // neither null nor the empty GUID.
                if (DataMinorElement.DataMinorItemID != null && DataMinorElement.DataMinorItemID != Guid.Empty.ToString())
                {
                    strSQL = "INSERT INTO AMS_DataMinorItemTextTpl (DataMinorItemID, MinorItemText, SortOrder, DefaultItem) VALUES ('" + EscapeSql(DataMinorElement.DataMinorItemID) + "', N'" + EscapeSql(textvalue) + "', 0,N'" + IsDefault + "')";
                    dbprovider.ExecuteNonQuery(CommandType.Text, strSQL);
                }
            }
        }

        /// <summary>
        /// Builds the item description that AMS_APP.HandleAppItem uses to carry template changes
        /// into applications. It sets nDataWFType to 3 when the major item is used by a workflow
        /// and to 1 otherwise, and always sets nMajorMinorType to 2.
        /// </summary>
        public TemplateItemInfo InitializeTemplateData(Template oTemplate, TemplateDataMiniorItem DataMiniotElement)
        {
            
            DataMajorItemTpl oDataMajor = DataMajorItemTpl.get_Instance(dbProvider, DataMiniotElement.DataMajorItemID);
            TemplateItemInfo oTemplateInfo = new TemplateItemInfo();

            oTemplateInfo.strTemplateID = oTemplate.TemplateID;
            oTemplateInfo.strTemplateName = oTemplate.TemplateName;

            oTemplateInfo.strMajorItemID = DataMiniotElement.DataMajorItemID;
            oTemplateInfo.strMajorItemName = oDataMajor.DataMajorItemName;

            oTemplateInfo.strMinorItemID = DataMiniotElement.DataMinorItemID;
            oTemplateInfo.strMinorItemName = DataMiniotElement.DataMinorItemDesc;

            oTemplateInfo.nSortOrder = DataMiniotElement.SortOrder;
            oTemplateInfo.nDataWFType = (oDataMajor.UsedByWF == 1) ? 3 : 1;
            oTemplateInfo.nMajorMinorType = 2;
            oTemplateInfo.nRequired = DataMiniotElement.Required;
            string strValue = "";
            // The default value is taken from SelectionValue for dropdown and radio lists and from
            // DefaultValues for checkbox types; other types leave strDefaultValue unset.
            if (DataMiniotElement.DataType == TemplateElementType.Dropdownlistbox || DataMiniotElement.DataType == TemplateElementType.RadioButtonList)
            {
                strValue =  DataMiniotElement.SelectionValue;
            }

            if (DataMiniotElement.DataType == TemplateElementType.CheckBoxList || DataMiniotElement.DataType == TemplateElementType.CheckBox)
            {

                strValue = string.Join(",", new string[] { DataMiniotElement.DefaultValues });
            }

            if (strValue != null && strValue.Length > 0)
            {
                char[] splitchar = { '\n', '\r' };
                string[] strArray = strValue.Split(splitchar);
                // Only the first line is kept, so "Red\r\nBlue" gives "Red"; a value that starts
                // with a line break gives an empty default.
                oTemplateInfo.strDefaultValue = strArray[0];
            }
            return oTemplateInfo;
        }

        /// <summary>
        /// Creates a condition for a data (not workflow) item, with DataOrWF 1 and the stored sort
        /// orders of the major and minor items. The minor row must already exist, and options are
        /// added only when the condition insert succeeds.
        /// </summary>
        private void InsertCondition(TemplateDataMiniorItem DataMiniotElement)
        {
            DBProvider dbprovider = dbProvider;
            string strQuery = string.Empty;
            var oDataMajor = DataMajorItemTpl.get_Instance(dbProvider, DataMiniotElement.DataMajorItemID);
            var oDataMinor = DataMinorItemTpl.get_Instance(dbProvider, DataMiniotElement.DataMinorItemID);
            Condition oCondition = Condition.get_New(dbProvider);
            oCondition.TemplateID = DataMiniotElement.TemplateID;
            oCondition.DataOrWF = 1;
            oCondition.MajorItemID = DataMiniotElement.DataMajorItemID;
            oCondition.MajorSortOrder = oDataMajor.SortOrder;
            oCondition.MinorItemID = DataMiniotElement.DataMinorItemID;
            oCondition.MinorSortOrder = oDataMinor.SortOrder;
            oCondition.ItemName = oDataMajor.DataMajorItemName + " - " + DataMiniotElement.DataMinorItemDesc.Replace("'", "''");
            if (oCondition.Insert())
            {
                InsertConditionOptions(oCondition.ConditionID, DataMiniotElement);
            }

        }

        /// <summary>
        /// Only dropdown and radio lists produce options. One ConditionOption object is given a new
        /// nIndex and content before each Insert, and the index follows line position, so CRLF gaps
        /// appear here as in InsertDataMinorOptions.
        /// </summary>
        private void InsertConditionOptions(string ConditionID, TemplateDataMiniorItem DataMiniotElement)
        {

            DBProvider dbprovider = dbProvider;
            string strValue = string.Empty;
            string strText = string.Empty;

            if (DataMiniotElement.DataType == TemplateElementType.Dropdownlistbox || DataMiniotElement.DataType == TemplateElementType.RadioButtonList)
            {
                int i = 0;
                strText = "";
                char[] splitchar = { '\n', '\r' };
                string[] strArray = DataMiniotElement.SelectionList.Split(splitchar);
                //insert the new options

                var ConditionOptionsObj = ConditionOption.get_New(dbprovider);
                ConditionOptionsObj.ConditionID = ConditionID;
                for (i = 0; i < strArray.Length; i++)
                {
                    strText = strArray[i];
                    if (strText.Length > 0)
                    {
                        ConditionOptionsObj.nIndex = i + 1;
                        ConditionOptionsObj.OptionContent = strText;
                        ConditionOptionsObj.Insert();

                    }

                }

            }
        }
    }
}
