/*
 * Creates a template data item for AdminStudio extended attributes and exposes a few AdminStudio
 * queries as script-callable web methods. CreateDataFromAS reads the extended attribute schema
 * from AdminStudioWebSvc and inserts one major item under the given template. SaveDataMinorItem
 * then inserts a minor item for each schema row, and SaveDataMinorText adds selectable text rows
 * for type "2" rows. Finally the major item's minor count is updated. All three steps share the
 * m_oDbProvider created in the constructor. Each other web method builds a new AdminStudioWebSvc,
 * whose constructor sets the current thread culture from the request's first user language, and
 * forwards one call to it.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.ComponentModel;
using System.Linq;
using System.Web.Services;
using AdminStudio.Data;
using ASDataService;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AdminStudio.Web.Services;
using System.Web.Script.Serialization;

namespace ASInterfaceBridge
{
    [System.Web.Services.WebService(Namespace = "http://tempuri.org/")]
    [System.Web.Script.Services.ScriptService]
    public class AttributeBridge : System.Web.Services.WebService
    {
        /// <summary>
        /// Created once per service instance in the constructor and used for every insert, update
        /// and ID conversion below.
        /// </summary>
        DBProvider m_oDbProvider;
        public AttributeBridge()
        {
            m_oDbProvider = DbProviderFactory.Create(WebTrace.Instance);
            InitializeComponent();

        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [WebMethod]
        public string CreateDataFromAS(string strNewTemplateID, int nItemSortOrder)
        {
            return InternalCreateDataFromAS(strNewTemplateID, nItemSortOrder);
        }

        /// <summary>
        /// Returns the new major item ID on success. It returns "-1" when the schema has no rows or
        /// the major item insert fails. It returns an empty string when anything inside the try
        /// throws, such as a null dataset or a failed minor item insert; in that case a major item
        /// already inserted stays with DataMinorCnt 0.
        /// </summary>
        private string InternalCreateDataFromAS(string strNewTemplateID, int nItemSortOrder)
        {
            //1.Get the EA Schema w.r.t the template
            DataSet dsEA = null;
            string strEADescription = "Admin Studio Extended Attributes";
            string strMajorItemID = "-1";
            AdminStudioWebSvc oASService = new AdminStudioWebSvc();
            AdminStudio.Web.Services.DataAccess dataAccess = new AdminStudio.Web.Services.DataAccess();
            // Called outside the try, so an exception from fetching the schema reaches the caller
            // instead of becoming an empty string.
            dsEA = oASService.GetEASchema();
            try
            {
                if (dsEA.Tables[0].Rows.Count > 0)
                {
                    DataMajorItemTpl dit = DataMajorItemTpl.get_New(m_oDbProvider);

                    // The template ID goes through ConvertExistingID before it is stored, the same
                    // conversion the helpers apply to parent IDs.
                    dit.TemplateID = m_oDbProvider.ConvertExistingID(strNewTemplateID).ToString();
                    dit.DataMajorItemName = strEADescription;
                    dit.DataMajorItemSampleFileURL = string.Empty;
                    dit.DataMajorItemType = 20;
                    dit.SortOrder = nItemSortOrder;
                    dit.ConditionStatus = 0;
                    dit.SelectionValue = "1";
                    dit.UsedByWF = 0;
                    dit.DataMinorCnt = 0;
                    if(dit.InsertMajorItem())
                    {
                        strMajorItemID = dit.DataMajorItemID;
                        int nMinorCnt = SaveDataMinorItem(dsEA, strMajorItemID);
                        // The minor count is known only after every minor item is saved, so the
                        // major item is first inserted with 0 and then updated here.
                        dit.DataMinorCnt = nMinorCnt;
                        dit.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                return string.Empty;
            }
            return strMajorItemID;
        }

        /// <summary>
        /// Returns the number of schema rows visited, including rows whose Type is not "0", "1" or
        /// "2", which insert nothing. A failed insert throws, is traced and rethrown to the caller.
        /// </summary>
        private int SaveDataMinorItem(DataSet dsAS, string keyMajor)
        {
            //2. Create DataMinorItems for each of the EA entry
            int i = 0;
            try
            {
                foreach(DataRow dr in dsAS.Tables[0].Rows)
                {
                    i++;
                    DataMinorItemTpl dmit = DataMinorItemTpl.get_New(m_oDbProvider);
                    string strKeyMinor = string.Empty;
                    dmit.DataMajorItemID = m_oDbProvider.ConvertExistingID(keyMajor).ToString();
                    dmit.DataMinorItemDesc = dr["Name"].ToString();
                    dmit.DataMinorItemExtDesc = string.Empty;
                    dmit.Required = 0;
                    // Sort orders step by ten in row order, so the first three rows get 10, 20 and
                    // 30.
                    dmit.SortOrder = i * 10;
                    dmit.IsCondition = 0;
                    dmit.ConditionStatus = 0;
                    dmit.SelectionValue = " ";  //EasyRabbitIssue: not null
                    dmit.HelpText = " "; //EasyRabbitIssue: not null
                    string strType = dr["Type"].ToString();
                    // Schema type "0" maps to DataType 1, "1" to 7 and "2" to 3; any other value
                    // falls through without an insert.
                    switch(strType)
                    {
                        case "0":
                            {
                                dmit.DataType = 1;
                                if(!dmit.InsertMinorItem())
                                    throw (new ApplicationException());
                                strKeyMinor = dmit.DataMinorItemID;
                                break;
                            }
                        case "1":
                            {
                                dmit.DataType = 7;
                                if(!dmit.InsertMinorItem())
                                    throw (new ApplicationException());
                                strKeyMinor = dmit.DataMinorItemID;
                                break;
                            }
                        case "2":
                            {
                                dmit.DataType = 3;
                                if(!dmit.InsertMinorItem())
                                    throw (new ApplicationException());
                                strKeyMinor = dmit.DataMinorItemID;

                                string strDefaultVal = dr["DefaultValue"].ToString();
                                // Dropping a trailing semicolon keeps it from producing an empty
                                // last choice: "a;b;c;" becomes "a;b;c" and splits into three
                                // tokens. An empty value, or just ";", gives a split count of 0
                                // and thus an empty array, so no text rows are written.
                                if(strDefaultVal.EndsWith(";"))
                                    strDefaultVal = strDefaultVal.Substring(0, strDefaultVal.Length - 1);
                                string[] strTokens = strDefaultVal.Split(new char[] { ';' }, strDefaultVal.Length);
                                SaveDataMinorText(strTokens, strKeyMinor);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                throw;
            }
            return i;
        }

        /// <summary>
        /// Inserts one text row per token with a 1-based sort order and a fresh ID from GetNewID;
        /// only the first token is marked as the default item.
        /// </summary>
        private void SaveDataMinorText(string[] strTokens, string keyMinor)
        {
            //3. Create the strings that can be chosen for a String datatype EA
            bool bNotDefault = false;
            int i = 0;
            foreach(string strToken in strTokens)
            {
                i++;
                DataMinorItemTextTpl dmit = DataMinorItemTextTpl.get_New(m_oDbProvider);
                dmit.MinorItemID = m_oDbProvider.GetNewID().ToString();
                dmit.DataMinorItemID = m_oDbProvider.ConvertExistingID(keyMinor).ToString();
                dmit.MinorItemText = strToken;
                dmit.SortOrder = i;
                if(!bNotDefault)
                {
                    dmit.DefaultItem = "1";
                    bNotDefault = true;
                }
                dmit.Insert();
            }
        }

        [WebMethod]
        public string GetAdminStudioVersion()
        {
            AdminStudioWebSvc oASService = new AdminStudioWebSvc();
            return oASService.GetVersion();
        }

        /// <summary>
        /// Any exception, including one from constructing AdminStudioWebSvc, is logged and yields
        /// false; the finally block logs the returned value in every case.
        /// </summary>
        [WebMethod]
        public bool IsAdminStudioAvailable()
        {
            bool bRetVal = false;
            try
            {
                WebTrace.Instance.LogInfo("Trying to create object of AdminStudioWebSvc");
                AdminStudioWebSvc oASService = new AdminStudioWebSvc();
                WebTrace.Instance.LogInfo("Created object of AdminStudioWebSvc");
                bRetVal = oASService.IsASInstalled();
            }
            catch(Exception ex)
            {
                WebTrace.Instance.LogInfo(ex.Message);
                WebTrace.Instance.LogInfo(ex.StackTrace);
            }
            finally
            {
                WebTrace.Instance.LogInfo("Returning from AttributeBridge::IsAdminStudioAvailable::->" + bRetVal.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Encodes each workflow row as TemplateID~Name followed by a pipe, so rows (5, "A") and
        /// (7, "B") give "5~A|7~B|"; no rows give an empty string.
        /// </summary>
        [WebMethod]
        public string GetASWorkflowList()
        {
            string strWorkflowList = "";
            AdminStudioWebSvc oASService = new AdminStudioWebSvc();
            DataSet dsWorkflowList = oASService.GetWorkflowList();
            foreach(DataRow dr in dsWorkflowList.Tables[0].Rows)
            {
                strWorkflowList += dr["TemplateID"].ToString() + "~" + dr["Name"].ToString() + "|";
            }
            return strWorkflowList;
        }
    }
}
