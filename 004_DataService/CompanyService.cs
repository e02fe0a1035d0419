/*
 * Reads and writes company records and their "Application Families" containers by running SQL text
 * through the inherited dbProvider, quoting string values with EscapeSql. SaveCompany routes on
 * CompanyID: Guid.Empty goes to addRecords, which creates the company and its dependent rows and
 * then InsertCompanyPreferences runs; any other ID goes to updateRecords. Both paths check for a
 * duplicate name first and may store an uploaded logo through UploadFile. The family methods add,
 * re-enable or disable container rows, and each one ends by returning the company's current list
 * of enabled families.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using WFM.Data;
using System.Web;
using AdminStudio.Data.RelationalObjects;

namespace WFM.DataService
{
    public class CompanyService : LogicServiceBase<ICompanyService>, ICompanyService
    {
        /// <summary>
        /// Company name that the non-service listing filters out and that InsertCompanyPreferences
        /// matches to choose the servicer query; the manage-companies query in GetCompanies repeats
        /// the same literal inside its SQL.
        /// </summary>
        private const string superUserCompanyName = "AMS_SYSTEM";

        /// <summary>
        /// Format template in which {0} is the escaped company ID; every column of the row is
        /// returned for RelationFactory to map onto CompanyEditModel.
        /// </summary>
        private string sqlGetCompanyForEdit = "select * from ams_company where companyid='{0}'";

        /// <summary>
        /// Finds the container type GUID of a company's Application Families type; CompanyID is
        /// cast to char(255) so the match is a text comparison against the formatted ID.
        /// </summary>
        private string sqlGetContainerType = "SELECT CT.ContainerTypeGUID " +
                                             "FROM AMS_ContainerTypes CT WITH (NOLOCK) INNER JOIN AMS_AMSObjectTypes O WITH (NOLOCK) " +
                                             "ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
                                             "WHERE cast(CT.CompanyID as char(255)) = '{0}' AND CT.ContainerTypeName='Application Families'";

        /// <summary>
        /// Counts containers of this type and name whether or not they are disabled;
        /// GetWorkflowFamilies inserts a new row only when this count is zero.
        /// </summary>
        private string sqlSelectContainers = "SELECT count(*) FROM AMS_Containers WHERE ContainerTypeGUID = '{0}' AND ContainerName ='{1}'";

        /// <summary>
        /// The same count limited to enabled rows (Disabled IS NULL); GetWorkflowFamilies reports
        /// the name as taken only when this count is exactly 1.
        /// </summary>
        private string sqlInsertCheck="SELECT count(*) FROM AMS_Containers " +
                                          "WHERE ContainerTypeGUID = '{0}' AND ContainerName ='{1}' AND Disabled IS NULL";

        /// <summary>
        /// Values go in as SqlParameters here rather than being formatted into the text like the
        /// other statements in this class.
        /// </summary>
        private string sqlInsertContainer = "INSERT INTO AMS_Containers(ContainerTypeGUID,ParentObjectGUID,ContainerName) VALUES(@ContainerTypeGUID, @ParentObjectGUID, @ContainerName)";

        /// <summary>
        /// Lists the enabled Application Families containers whose parent object is the company in
        /// {0}; both family methods run it last, so their result reflects any change they have just
        /// made.
        /// </summary>
        private string strSelectContainer = "SELECT C.ContainerGUID,C.ContainerName,CT.ContainerTypeGUID FROM AMS_Containers C WITH (NOLOCK) " +
                                            "INNER JOIN AMS_ContainerTypes CT WITH (NOLOCK) ON C.ContainerTypeGUID=CT.ContainerTypeGUID  " +
                                            "INNER JOIN AMS_AMSObjectTypes O WITH (NOLOCK) ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
                                            "WHERE cast(C.ParentObjectGUID as char(255)) = '{0}' AND CT.ContainerTypeName='Application Families' AND C.Disabled IS NULL";
        
        #region Public methods

        /// <summary>
        /// Picks one of three SELECT statements from the caller's company and permission, then maps
        /// the rows through GetGridResults. A service company with Manage_Companies sees every
        /// company except AMS_SYSTEM. A service company without that permission sees the
        /// non-service companies joined to it in AMS_ServiceCompanyJoin, plus its own row. Any
        /// other company sees only its own row.
        /// </summary>
        public IEnumerable<CompanyList> GetCompanies(WFMUser LoggedInUser, String strUserCompanyID)
        {
            string strSelectStatement = string.Empty;
            IList<CompanyList> CompanyList = new List<CompanyList>();

            // The company is loaded by ID, and only its IsServiceCompany flag decides which query
            // is used.
            var company = new Company(dbProvider, strUserCompanyID);
            bool canManageCompanies = LoggedInUser.HasPermission(WFMEnums.WFM_UI_Permission.Manage_Companies);
            if (company.IsServiceCompany)
            {
                //Select only those companies that this Service company services
                if (canManageCompanies)
                {
                    // CompanyType holds the name of the service company linked to each row, or
                    // 'Yes' when no join row exists; rows sort service companies first, then by
                    // CompanyType, then by name.
                    strSelectStatement = @"SELECT 
                                 c.CompanyID,
                                 c.CompanyName,
                                 c.IsServiceCompany,
                                 c.CRMID,
                                 c.CompanyAppSeqNext,
                                 c.IsAppFamilyOwner, 
                                 isnull((select c2.CompanyName from AMS_Company c2, 
                                      AMS_ServiceCompanyJoin j
                                      WHERE c2.CompanyID=j.ServiceCompanyID 
                                        AND j.CompanyID=c.CompanyID 
                                        ),'Yes') as CompanyType  
                                   FROM AMS_Company c where c.CompanyName!='AMS_SYSTEM' order by c.IsServiceCompany desc, CompanyType,c.companyname";
                }
                else strSelectStatement = @"SELECT DISTINCT 
                                 c.CompanyID,
                                 c.CompanyName,
                                 c.IsServiceCompany,
                                 c.CRMID,
                                 c.CompanyAppSeqNext,
                                 c.IsAppFamilyOwner
							FROM AMS_Company c LEFT OUTER JOIN AMS_ServiceCompanyJoin sc
							ON c.CompanyID=sc.CompanyID 
							WHERE sc.ServiceCompanyID='" + EscapeSql(strUserCompanyID) + @"' AND IsServiceCompany <> 1
							UNION
							SELECT c.CompanyID,
                                 c.CompanyName,
                                 c.IsServiceCompany,
                                 c.CRMID,
                                 c.CompanyAppSeqNext,
                                 c.IsAppFamilyOwner
							  FROM AMS_Company c
							  WHERE c.CompanyID = '" + EscapeSql(strUserCompanyID) + "'";
            }
            else
            {
                // Returns only the caller's own row, and the name filter makes the list empty when
                // the caller's company is AMS_SYSTEM.
                strSelectStatement = @"SELECT DISTINCT 
                                 c.CompanyID,
                                 c.CompanyName,
                                 c.IsServiceCompany,
                                 c.CRMID,
                                 c.CompanyAppSeqNext,
                                 c.IsAppFamilyOwner
                            FROM AMS_Company c
                            where (c.CompanyID='" + EscapeSql(strUserCompanyID) + "'" + @") AND c.CompanyName!='" + superUserCompanyName + "'";
            }

            return GetGridResults<CompanyList>(strSelectStatement);
        }

        /// <summary>
        /// Returns the first service company joined to the user's company, with only CompanyID
        /// filled, or null when there is no join row; the query has no ORDER BY, so with several
        /// rows the one returned is not fixed.
        /// </summary>
        public CompanyList GetServiceCompany(WFMUser User) {
            string strCommand = string.Format("select * from AMS_ServiceCompanyJoin where companyID = '{0}'", User.CompanyId);

            // Guid.Parse throws if a ServiceCompanyID value is not a GUID string, and every row is
            // parsed even though only the first one is used.
            List<CompanyList> lstCompanyList = dbProvider.ExecuteDataset(CommandType.Text, strCommand).Tables[0].AsEnumerable().Select(
                item => new CompanyList()
                {
                    CompanyID = Guid.Parse(item["ServiceCompanyID"].ToString())
                }).ToList();

            if (lstCompanyList.Count > 0)
                return lstCompanyList[0];
            else
                return null;
        }

        /// <summary>
        /// A null or empty companyId returns a newly constructed CompanyEditModel without touching
        /// the database; otherwise it loads the row, attaches the enabled families and the
        /// Application Families container type GUID.
        /// </summary>
        public CompanyEditModel GetCompanyForEdit(string companyId)
        {
            CompanyEditModel wFMCompanies = new CompanyEditModel();
            if (!string.IsNullOrEmpty(companyId))
            {
                string sqlCompany = string.Format(sqlGetCompanyForEdit, EscapeSql(companyId));
                wFMCompanies = RelationFactory.GetObjectResults<CompanyEditModel>(dbProvider, typeof(CompanyEditModel), sqlCompany);
                // Empty container type and family name arguments make GetWorkflowFamilies skip its
                // insert and re-enable step and only read the list.
                wFMCompanies.workflowFamilies = GetWorkflowFamilies(wFMCompanies.CompanyID.ToString(), "","").FamilyList;
                // CompanyID is a Guid at this point, so it is formatted without EscapeSql.
                string sqlContainerType = string.Format(sqlGetContainerType, wFMCompanies.CompanyID);
                var output = dbProvider.ExecuteScalar(CommandType.Text, sqlContainerType);
                // ContainerTypeGUID is left unset when the company has no Application Families
                // container type.
                if (output != null)
                {
                    wFMCompanies.ContainerTypeGUID = output.ToString();
                }
            }
            return wFMCompanies;
        }


        /// <summary>
        /// Returns an empty string when the ID is empty, when no row matches, or when MypageURL is
        /// null or not a string, because the 'as string' cast turns a DBNull result into null.
        /// </summary>
        public string GetCompanyURL(string companyId)
        {
            if (!String.IsNullOrEmpty(companyId))
            {
                String sqlGetMypageURL = "SELECT MypageURL FROM AMS_Company WHERE CompanyID =  '" + EscapeSql(companyId) + "'";
                String output = dbProvider.ExecuteScalar(CommandType.Text, sqlGetMypageURL) as string;
                if (!String.IsNullOrEmpty(output))
                {
                    return output;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// When both containerTypeId and familyName are given, it adds or revives a family before
        /// reading the list. A name never used under that type is inserted. A name with exactly one
        /// enabled row yields an HTML status message. Otherwise every row with that type and name
        /// is re-enabled. It always returns the company's enabled families with that status, which
        /// stays empty unless the name was taken.
        /// </summary>
        public WorkflowFamiliesStatus GetWorkflowFamilies(string companyId, string containerTypeId, string familyName)
        {
           
            string ststus = "";                      
            if (!String.IsNullOrEmpty(containerTypeId) && !String.IsNullOrEmpty(familyName))
            {
                string sqlSelect = string.Format(sqlSelectContainers, EscapeSql(containerTypeId.ToString()), EscapeSql(familyName));
                // The cast expects count(*) to come back as a boxed Int32, which is the type SQL
                // Server returns for count(*).
                if ((Int32)dbProvider.ExecuteScalar(CommandType.Text, sqlSelect) == 0)
                {
                    SqlParameter[] arParms =
                    {
                        new SqlParameter("@ContainerTypeGUID", containerTypeId),
                        new SqlParameter("@ParentObjectGUID", companyId),
                        new SqlParameter("@ContainerName", familyName)
                    };
                    // companyId is stored as ParentObjectGUID, which is the column
                    // strSelectContainer matches, so the new row shows up in the list returned
                    // below.
                    dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlInsertContainer, arParms);
                }
                else
                {
                    string sqlCheck = string.Format(sqlInsertCheck, EscapeSql(containerTypeId.ToString()), EscapeSql(familyName));
                    if ((Int32)dbProvider.ExecuteScalar(CommandType.Text, sqlCheck) == 1)
                    {
                        // familyName is HTML-encoded because the message carries <b> markup and is
                        // meant for display.
                        ststus = "The name <b>" + HttpUtility.HtmlEncode(familyName) + "</b> has been used, please try a different name.";
                    }
                    else
                    {
                        // Clears Disabled on every row with this type and name, which reverses a
                        // soft delete made by DeleteWorkflowFamilies.
                        String strUpdateContainer = "UPDATE AMS_Containers SET Disabled=NULL " +
                                                    " WHERE ContainerTypeGUID = '" + EscapeSql(containerTypeId) + "' AND ContainerName ='" + EscapeSql(familyName) + "'";
                        dbProvider.ExecuteNonQuery(CommandType.Text, strUpdateContainer);
                    }
                }
            }
         
            // The list is read after any change so that a new or revived family is included.
            string sqlFamilies = string.Format(strSelectContainer, EscapeSql(companyId));
            WorkflowFamiliesStatus workflows = new WorkflowFamiliesStatus();
            var output = GetGridResults<WorkflowFamilies>(sqlFamilies);
            workflows.FamilyList = output;
            workflows.UpdateStatus = ststus;
            return workflows;
        }

        /// <summary>
        /// Soft-deletes the listed containers by setting Disabled=1. After that, strSelectContainer
        /// and the enabled-name check no longer see them, and GetWorkflowFamilies can revive them
        /// by name. It returns the company's remaining enabled families, and with no IDs it only
        /// reads.
        /// </summary>
        public IList<WorkflowFamilies> DeleteWorkflowFamilies(string companyId, string containerIds)
        {           
            if (!string.IsNullOrEmpty(containerIds))
            { 
                // The string built by WFMUtilities.GetSqlStringfromCSstring is placed inside
                // IN(...) as it is, compared against ContainerGUID cast to char(255).
                string sqlContainers = WFMUtilities.GetSqlStringfromCSstring(containerIds);
                 String strDeleteContainer = "UPDATE AMS_Containers SET Disabled=1 " +
                                            "WHERE cast(ContainerGUID as char(255)) IN(" + sqlContainers + ")";
                 dbProvider.ExecuteNonQuery(CommandType.Text, strDeleteContainer);
            }        
            string sqlFamilies = String.Format(strSelectContainer, EscapeSql(companyId.ToString()));
            return GetGridResults<WorkflowFamilies>(sqlFamilies);          
        }

        /// <summary>
        /// A CompanyID of Guid.Empty means a new company: addRecords inserts it and hands back the
        /// new ID, and default preferences are added only when it returns true. Any other ID
        /// updates the existing row. The result is false on a duplicate name or a failed logo
        /// upload.
        /// </summary>
        public bool SaveCompany(WFMUser LoggedInUser, CompanyEditModel wFMCompanies, string uiUserCompanyId
            , System.Web.HttpPostedFileBase fileContent, string filePath)
        {
            System.Object scalar = string.Empty;
            bool dateCheck = false;
            if (wFMCompanies.CompanyID == System.Guid.Empty)
            {
                string companyID = String.Empty;
                dateCheck = addRecords(LoggedInUser, wFMCompanies, uiUserCompanyId, fileContent, filePath, out companyID);
                if (dateCheck)
                {
                    InsertCompanyPreferences(LoggedInUser, companyID, wFMCompanies.Company);
                }                
            }

            else
            {
                dateCheck = updateRecords(LoggedInUser, wFMCompanies, fileContent, filePath);
            }

            return dateCheck;
        }

        /// <summary>
        /// True when any existing AMS_Company row has exactly this name, with the comparison
        /// following the column's collation.
        /// </summary>
        private bool CheckDuplicateNameOnAdd(string strCompanyName)
        {
            bool duplicateName = false;

            string sqlDupCheck = "SELECT count(*) FROM AMS_Company WITH (NOLOCK) WHERE CompanyName = '" + EscapeSql(strCompanyName) + "'";

            if ((int)dbProvider.ExecuteScalar(CommandType.Text, sqlDupCheck) > 0)
            {
                duplicateName = true;
            }
            return duplicateName;
        }

    
        /// <summary>
        /// Converts the two flags to '1' or '0' literals for the SQL, checks the name against other
        /// companies, uploads a posted logo, and then rewrites the row.
        /// </summary>
        private bool updateRecords(WFMUser LoggedInUser,CompanyEditModel companyEditModel,System.Web.HttpPostedFileBase fileContent,string filePath)
        {
            String strServiceCo;
            if (companyEditModel.IsServiceCompany) strServiceCo = "1"; else strServiceCo = "0";
            String strFamilyOwner;
            if (companyEditModel.IsFamilyOwner) strFamilyOwner = "1"; else strFamilyOwner = "0";

            //Determine if the name is a duplicate
            bool duplicateName = CheckDuplicateNameOnUpdate(companyEditModel.Company, companyEditModel.CompanyID.ToString());
            string tmp = String.Empty;
            // A failed upload (bad extension, empty file name or an exception) returns false
            // before any database write.
            if (fileContent != null)
            {
               //update the logo file based upon compay name  
               if (!(UploadFile(companyEditModel.CompanyID.ToString(), fileContent, filePath, ref tmp)))
               {                         
                  return false;
               }
            }

            // LogoFilePath is overwritten only when an upload has set tmp, so a save without a
            // file keeps the existing logo; UpdatedBy is the caller's PersonID and UpdatedDate
            // comes from DateTimeHelper's universal time.
            if (!duplicateName)
            {  
                    //Update Company
                    string sqlUpdate = @"UPDATE AMS_Company SET 
                            CompanyName=N'" + EscapeSql(companyEditModel.Company) + @"',
                            IsServiceCompany = " + strServiceCo + @", 
                            IsAppFamilyOwner = " + strFamilyOwner + @",
                            CRMID=N'"+EscapeSql(companyEditModel.CRMID)+@"',
                            MyPageUrl=N'"+EscapeSql(companyEditModel.CompanyUrl)+@"' ,
                            Location=N'"+EscapeSql(companyEditModel.CompanyLocation)+@"',
                            " + (!string.IsNullOrEmpty(tmp) ? "LogoFilePath=N'" + EscapeSql(tmp) + "'," : "") + @"
                            UpdatedBy=N'"+LoggedInUser.PersonID+ @"' , 
                            UpdatedDate='" + AdminStudio.Data.DateTimeHelper.GetUniversalDateTime() + @"'";
                    // CompanyID is a Guid, so its text is appended without escaping; the cast
                    // makes the WHERE clause a text match.
                    sqlUpdate = sqlUpdate + " WHERE cast(CompanyID as char(255)) = '" + companyEditModel.CompanyID.ToString() + "'";
                    dbProvider.ExecuteNonQuery(CommandType.Text, sqlUpdate);
            }

            // True means the row was updated; false here means another company already uses the
            // name.
            return !duplicateName;
        }

        /// <summary>
        /// Excludes the company's own row, so keeping the current name does not count as a
        /// duplicate; both values are trimmed after quotes are doubled, so an input of 'Acme ' is
        /// checked as 'Acme'.
        /// </summary>
        private bool CheckDuplicateNameOnUpdate(string strCompanyName, string uiCompanyID)
        {
            bool duplicateName = false;

            string sqlDupCheck = "SELECT count(*) FROM AMS_Company WITH (NOLOCK) WHERE CompanyName = '" + strCompanyName.Replace("'", "''").Trim()
                + "' AND CompanyID <> '" + uiCompanyID.Replace("'", "''").Trim() + "'";

            if ((int)dbProvider.ExecuteScalar(CommandType.Text, sqlDupCheck) > 0)
            {
                duplicateName = true;
            }
            return duplicateName;
        }

        /// <summary>
        /// Inserts a new company and its dependent rows, and returns false with no writes when the
        /// name is a duplicate. The new GUID is taken first so that the logo file name, company
        /// row, business unit, role or service link and container types all share it.
        /// </summary>
        private bool addRecords(WFMUser LoggedInUser,CompanyEditModel companyEditModel, String uiUserCompanyId,System.Web.HttpPostedFileBase fileContent, string filePath,out string companyID)
        {
            bool isSC = false;
            string strFamilyOwner = String.Empty;
            bool dateCheck = false;
            companyID = string.Empty;
            //Determine if the name is a duplicate
            bool duplicateName = CheckDuplicateNameOnAdd(companyEditModel.Company);
            if (!duplicateName)
            {
                // dateCheck becomes true here, and after this point only the upload failure path
                // returns false.
                dateCheck = !duplicateName;
                 //Is caller a service company?
               isSC = LoggedInUser.HasPermission(WFMEnums.WFM_UI_Permission.Edit_Company);
               //Insert Company
               string uiNewGuid = Convert.ToString(dbProvider.GetNewID());
               companyID = uiNewGuid;
               string strSQL = "SELECT IsAppFamilyOwner FROM AMS_Company WHERE CompanyID='" + EscapeSql(uiUserCompanyId) + "'";
               // uiUserCompanyId must match an existing company, otherwise ToString on the null
               // scalar throws.
               String strAppFamilyCompanyFlag = ((Object)dbProvider.ExecuteScalar(CommandType.Text, strSQL)).ToString();

               string containerBaseType;
               strSQL = "SELECT ObjectGUID FROM AMS_AMSObjectTypes WHERE ObjectName='AMS_Company'";
               // ObjectGUID of the AMS_Company object type becomes ParentObjectTypeGUID for every
               // container type inserted in this method.
               containerBaseType=((Object)dbProvider.ExecuteScalar(CommandType.Text, strSQL)).ToString();

               // This Application Families container type is created with the caller's company ID,
               // not the new one.
               strSQL = "INSERT INTO AMS_ContainerTypes (ParentObjectTypeGUID, ContainerTypeName, CompanyID) VALUES('" + containerBaseType + "', N'Application Families', '" + EscapeSql(uiUserCompanyId) + "')";
               dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
               
               // Without Edit_Company, the new company's family-owner flag is the opposite of the
               // caller company's flag read above ('1' gives 0, anything else gives 1); with it,
               // the form's IsFamilyOwner value is used.
               if (!(isSC))
               {
                   //company added from Servicer. So need to send the checkboxes value in Admin size
                   if (strAppFamilyCompanyFlag == "1")  strFamilyOwner = "0";
                   else strFamilyOwner = "1";
                }
                else
                {
                   if ((bool)companyEditModel.IsFamilyOwner) strFamilyOwner = "1";
                    else strFamilyOwner = "0";
                }

                int intAddms;
                // intAddms is the service-company flag as 0 or 1; it goes into the insert and
                // chooses between the role setup and the service link below.
                if (companyEditModel.IsServiceCompany) intAddms = 1; else intAddms = 0;              
                string tmp1=string.Empty;
                if (fileContent != null)
                {
                    //upload file to specified path  
                    if (!(UploadFile(uiNewGuid.Trim().ToUpper(), fileContent, filePath, ref tmp1)))
                    {
                        return false;
                    }
                }
                string mypageURL = companyEditModel.CompanyUrl;
                //Add Company
                strSQL = "INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany, CRMID, CompanyAppSeqNext, IsAppFamilyOwner,LogoFilePath,Location,MypageURL,CreatedBy,CreatedDate,UpdatedBy,UpdatedDate) VALUES ('" +
                        uiNewGuid + @"',N'" + EscapeSql(companyEditModel.Company) + @"', " + intAddms + @", '" + EscapeSql(companyEditModel.CRMID) + @"', 1," + strFamilyOwner + @",N'"+EscapeSql(tmp1)+ @"',N'" + EscapeSql(companyEditModel.CompanyLocation) + @"',N'" + EscapeSql(mypageURL) + "', '" + LoggedInUser.PersonID + "' , '" + AdminStudio.Data.DateTimeHelper.GetUniversalDateTime() + "' , '" + LoggedInUser.PersonID + "' , '" + AdminStudio.Data.DateTimeHelper.GetUniversalDateTime() + "' )";
                // CompanyAppSeqNext starts at 1, LogoFilePath is an empty string when no file was
                // posted, and both the created and updated fields get the caller's PersonID and
                // the current universal time.
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                                                                    

                // Every new company gets a business unit named 'All'.
                strSQL = "INSERT INTO AMS_CompanyBU (CompanyID, BUName) VALUES('" + uiNewGuid + "', N'All')";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                // A service company gets an SCAdmin system role at SecLevel 30, with the new GUID
                // as both CompanyID and SCompanyID, granted every permission not belonging to task
                // 1 or 2; any other company is joined to the caller's company as its service
                // company.
                if (intAddms == 1)
                {
                    //Add people to a group (SC Admin)
                    string uiNewGuid2;
                    uiNewGuid2 = Convert.ToString(dbProvider.GetNewID());
                    strSQL = "INSERT INTO AMS_Roles (RoleID,RoleName, CompanyID, SCompanyID, SecLevel,IsSystem) VALUES('" +
                        uiNewGuid2 + @"',N'SCAdmin','" + uiNewGuid + "','" + uiNewGuid + @"',30,1)";
                    dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                    String strSql = "SELECT PermissionID FROM AMS_Permission WHERE TaskID <> 1 AND TaskID <> 2";
                    DataSet ds = dbProvider.ExecuteDataset(CommandType.Text,strSql);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            int iPermID = Convert.ToInt32(dr["PermissionID"]);
                            // One insert runs per permission row, with PermissionID converted to
                            // an integer.
                            strSql = String.Format("INSERT INTO AMS_RolePermission (RoleID,PermissionID)  VALUES('{0}','{1}')", uiNewGuid2, iPermID);
                            dbProvider.ExecuteNonQuery(CommandType.Text,strSql);
                        }
                    }    
                }
                else
                {
                    // This join row is what GetServiceCompany, GetAccessibleCompanyIds and the
                    // service company listings read.
                    strSQL = "INSERT INTO AMS_ServiceCompanyJoin (ServiceCompanyID, CompanyID) VALUES('" + EscapeSql(uiUserCompanyId) + "','" + uiNewGuid + "')";
                    dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                }

                // Create ContainerTypes folders and containers
                strSQL = "INSERT INTO AMS_ContainerTypes (ParentObjectTypeGUID, ContainerTypeName, CompanyID) VALUES('" + containerBaseType + "', 'Deployment Sites', '" + uiNewGuid + "')";
                // Both container types below belong to the new company; Application Families is
                // the type that sqlGetContainerType later looks up.
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

 // Create ContainerTypes folders and containers
                strSQL = "INSERT INTO AMS_ContainerTypes (ParentObjectTypeGUID, ContainerTypeName, CompanyID) VALUES('" + containerBaseType + "', N'Application Families', '" + uiNewGuid + "')";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
            }
            
            return dateCheck;
        }

        /// <summary>
        /// Passes the result of Company.Delete straight through.
        /// </summary>
        public bool DeleteCompany(string companyId)
        {
            var company = new Company(dbProvider, companyId);
            if (company.Delete())
            {
                return true;
            }        
            return false;
        }

        /// <summary>
        /// Saves the posted file as '{company ID}_{file name}' under the company logo share
        /// resolved from filePath while impersonating, and writes that name back through
        /// sFinalFullPath. Only .gif, .jpeg, .jpg, .swf, .bmp and .png are accepted, in any letter
        /// case. Any other extension, an empty file name or an exception returns false. An empty
        /// filePath returns true without saving and leaves sFinalFullPath unchanged.
        /// </summary>
        private bool UploadFile(String strCompanyID, System.Web.HttpPostedFileBase fileContent , String filePath, ref string sFinalFullPath)
        {
            ImpersonateUser oLogon = null;

            // fileContent must not be null here; both callers check it before calling.
            var sFileName = fileContent.FileName;

            if (sFileName.Length <= 0)
            {
                return false;
            }

            var success = true;

            try
            {
                oLogon = new ImpersonateUser(dbProvider);
               
                if (fileContent != null)
                {
                    // Path.GetFileName drops any directory part sent by the client:
                    // 'C:\pics\logo.PNG' with ID 'ABC' becomes 'ABC_logo.PNG', whose extension
                    // lowercases to '.png'.
                    sFileName = strCompanyID + "_" + System.IO.Path.GetFileName( sFileName);
                    string sExtension = System.IO.Path.GetExtension(sFileName).ToLower();

                    if (sExtension == ".gif" || sExtension == ".jpeg" ||
                        sExtension == ".jpg" || sExtension == ".swf" || sExtension== ".bmp" || sExtension == ".png")
                    {
                        if (!(filePath == ""))
                        {
                            var sCompanyLogoStorageRoot = AdminStudio.Web.FileShare.FileShareHelper.GetCompanyLogoPath(filePath);
                            String strRootUNC = System.IO.Path.Combine(sCompanyLogoStorageRoot, sFileName);
                            fileContent.SaveAs(strRootUNC);
                            // Only the file name, not the full share path, is handed back to be
                            // stored as LogoFilePath.
                            sFinalFullPath = sFileName;
                        }
                    }

                    else
                    {
                        success = false;

                    }

                }
                else success = false;


            }
            catch (Exception)
            {
                success = false;
            }

            finally
            {
                // Impersonation is undone in finally so it ends whether the save succeeded, was
                // rejected or threw.
                if (oLogon!= null) oLogon.UndoImpersonation();
            }
            return success;
        }

        /// <summary>
        /// Returns false only for a company without the IsServiceCompany flag while IsAESActivated
        /// is set, and true in every other case.
        /// </summary>
        public bool IsAdminCompany(string companyId)
        {
            var company = new Company(dbProvider, companyId);
            if (company != null && !company.IsServiceCompany && AdminStudio.Global.Activation.Instance.IsAESActivated)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns the company's own ID plus, for a service company, every company it services, or
        /// for any other company, the service companies joined to it. The IDs are uniqueidentifier
        /// values cast to text. An ID that cannot convert to a GUID makes the DECLARE fail.
        /// </summary>
        public List<string> GetAccessibleCompanyIds(string companyId)
        {
            var sqlGetAccessibleCompanyIds = string.Format(@"
						DECLARE @InputCompanyID UNIQUEIDENTIFIER = '{0}' 
						DECLARE @CompanyIDs TABLE
						( 
							CompanyID UNIQUEIDENTIFIER 
						) 

						INSERT INTO @CompanyIDs(CompanyID) VALUES(@InputCompanyID) 

						IF EXISTS (SELECT 1 FROM AMS_Company WHERE  CompanyID = @InputCompanyID and IsServiceCompany = 1) -- Servicer company 
							INSERT INTO @CompanyIDs  -- Insert consumer comany 
								SELECT CompanyID  FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = @InputCompanyID 
						ELSE  -- Consumer company 
							INSERT INTO @CompanyIDs   --Insert servicer comany 
							SELECT ServiceCompanyID AS CompanyID FROM AMS_ServiceCompanyJoin WHERE  CompanyID = @InputCompanyID 
						Select cast(CompanyID as  varchar(100))  from @CompanyIDs", EscapeSql(companyId));

           var dsCompanyIds = dbProvider.ExecuteDataset(CommandType.Text, sqlGetAccessibleCompanyIds);
            var compIds = new List<string>();
            // The list stays empty only when no table comes back; otherwise the first column of
            // each row is added.
            if (dsCompanyIds != null && dsCompanyIds.Tables.Count > 0)
            {
                foreach (var row in dsCompanyIds.Tables[0].AsEnumerable())
                {
                    compIds.Add(Convert.ToString(row.ItemArray[0]));
                }
            }

            return compIds;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses the servicer preference query only when the caller is a servicer user in the
        /// AMS_SYSTEM company, and the consumer query otherwise. The query is formatted with
        /// company ID, PersonID, local time and company name as arguments 0 to 3. Nothing runs when
        /// the query text is empty.
        /// </summary>
        private void InsertCompanyPreferences(WFMUser loggedInUser,String companyId, string companyName)
        {
            string insertCompPrefCommand = string.Empty;          
            //Insert company preferences
            if (loggedInUser.IsServicerCompanyUser && loggedInUser.CompanyName == superUserCompanyName)
            {
                insertCompPrefCommand = dbProvider.GetQueryFromXmlFile("Insert_ServicerPreferences");
            }
            else
            {
                insertCompPrefCommand = dbProvider.GetQueryFromXmlFile("Insert_ConsumerPreferences");
            }

            if (!string.IsNullOrEmpty(insertCompPrefCommand))
            {
                 // The server's current time as text is shifted by the user's client offset when
                 // one is set.
                 insertCompPrefCommand = string.Format(insertCompPrefCommand,companyId, loggedInUser.PersonID, GetLocalDateTime(DateTime.Now.ToString()),companyName);
                dbProvider.ExecuteNonQuery(CommandType.Text, insertCompPrefCommand);
            }
        }

        /// <summary>
        /// Returns the input unchanged when it is empty or the current user has no ClientOffset;
        /// otherwise DateTimeHelper converts it using the offset as an integer and the
        /// DateTimeNoTimeZoneSeconds format.
        /// </summary>
        private string GetLocalDateTime(string date)
        {
            if (!string.IsNullOrEmpty(date) && CurrentUser.ClientOffset != null)
            { 
                return AdminStudio.Data.DateTimeHelper.GetLocalDateTime(date, Convert.ToInt32(CurrentUser.ClientOffset), AdminStudio.Data.DateTimeHelper.WMDateTime.DateTimeNoTimeZoneSeconds);
            }

            return date;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien; null stays null, which string concatenation and string.Format
        /// treat as an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        #endregion
    }

}
