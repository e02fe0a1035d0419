using System;
using System.Collections.Generic;
using System.Data; // Needed to import: IDataReader, IDataParameter, IDbCommand, DataTable, SQLDataTable, DataRow, DataView, DataSet, etc.
using System.Web.Mvc;
using AMSBusinessLayer;
using WFM.Data.ViewModels;


namespace WFM.DataService
{
    /// <summary>
    /// This service class meant to cater the requirements of Directory Service Attribute Library, User Directory Service Attribute 
    /// Library, Project/Request Directory Service Attribute Library. It process.        
    /// </summary>
    public class DirectoryServiceAttribute : LogicServiceBase<IDirectoryServiceAttribute>, IDirectoryServiceAttribute
    {

        /// <summary>
        /// Each catch below stores the exception message here instead of rethrowing it.
        /// </summary>
        private string m_strErrorMessage;
        /// <summary>
        /// IsAttributeInUse is 1 when the attribute is linked to at least one data item. DISTINCT
        /// collapses the repeated rows the left join yields when several data items use the same
        /// attribute, because the data item id itself is not selected.
        /// </summary>
        private string sqlGetDirectoryServiceAttributes = "SELECT DISTINCT AMS_LDAP_Attributes.AttributeID, AMS_LDAP_Attributes.AttributeName, " +
                                                         "AMS_LDAP_Attributes.AttributeAlias, AMS_LDAP_Attributes.DirectoryServiceID,AMS_DirectoryServices.DirectoryServiceName " +
                                                         ",CASE WHEN dat.DataMinorItemID is null THEN 0 ELSE 1 END IsAttributeInUse " +
                                                         "FROM AMS_LDAP_Attributes " +
                                                         "INNER JOIN  AMS_DirectoryServices  " +
                                                         "ON AMS_LDAP_Attributes.DirectoryServiceID = AMS_DirectoryServices.DirectoryServiceID " +
                                                         "LEFT OUTER JOIN AMS_LDAPAttributes_DataItem dat on dat.AttributeID = AMS_LDAP_Attributes.AttributeID";

        private string sqlDeleteDirectoryServiceAttribute = "DELETE FROM AMS_LDAP_ATTRIBUTES WHERE AttributeID = '{0}'";
        private string sqlCanDeleteDirectoryServiceAttribute = "SELECT DataMinorItemID FROM AMS_LDAPAttributes_DataItem WHERE AttributeID='{0}'";

        /// <summary>
        /// The attribute id is formatted into the WHERE clause, while the other values go in as
        /// parameters.
        /// </summary>
        private string sqlUpdateDirectoryServiceAttribute = "UPDATE AMS_LDAP_ATTRIBUTES " +
                                                      " SET AttributeName = @AttributeName, " +
                                                            "AttributeAlias = @AttributeAlias, " +
                                                            "DirectoryServiceID = @DirectoryServiceID " +
                                                      "WHERE AttributeID = '{0}'";

        private string sqlInsertDirectoryServicerAttribute = "INSERT INTO AMS_LDAP_ATTRIBUTES " +
                                                              "(AttributeName, AttributeAlias, DirectoryServiceID) VALUES " +
                                                              "( @AttributeName, @AttributeAlias, @DirectoryServiceID)";

        private string sqlAttributeNameCount = "SELECT count(*) FROM AMS_LDAP_Attributes WHERE (AttributeName = @AttributeName) AND (DirectoryServiceID = @DirectoryServiceID)";

        private string sqlAttributeAliasCount = "SELECT count(*) FROM AMS_LDAP_Attributes WHERE (AttributeAlias = @AttributeAlias) AND (DirectoryServiceID = @DirectoryServiceID)";

        private string sqlDirectoryServices = "SELECT DirectoryServiceID, DirectoryServiceName FROM AMS_DirectoryServices " + 
                                              "ORDER BY DirectoryServiceName";

        /// <summary>
        /// fetch directory service attributes for the grid
        /// </summary>
        /// <returns>DirectoryServiceAttributeList</returns>
        public IEnumerable<DirectoryServiceAttributeList> GridDirectoryServiceAtrributes()
        {
            return GetGridResults<DirectoryServiceAttributeList>(sqlGetDirectoryServiceAttributes);
        }

        /// <summary>
        /// insert/update directory service attribute
        /// </summary>
        /// <param name="directoryServiceEdit"></param>
        /// <returns></returns>        
        public bool Save(DirectoryServiceAttributeEdit directoryServiceEdit)
        {
            // Any exception is caught and recorded, so the caller sees only false.
            try
            {
                string strSql = null;

                //Update if AttributeID is greater than zero, else save new
                if (directoryServiceEdit.AttributeID > 0)
                {
                    strSql = string.Format(sqlUpdateDirectoryServiceAttribute, directoryServiceEdit.AttributeID);
                }
                else
                {
                    strSql = sqlInsertDirectoryServicerAttribute;
                }
                
                // The same parameters serve both insert and update. The DirectoryServiceName
                // property supplies the value for @DirectoryServiceID.
                IDataParameter[] sqlParamArray = 
                {
                    dbProvider.CreateParameter("@AttributeName", (object) directoryServiceEdit.AttributeName),
                    dbProvider.CreateParameter("@AttributeAlias", (object) directoryServiceEdit.AttributeAlias),
                    dbProvider.CreateParameter("@DirectoryServiceID", (object) directoryServiceEdit.DirectoryServiceName)
                };
               
                // Success means at least one row changed, so an update whose id matches no row
                // returns false.
                if (dbProvider.ExecuteNonQuery(CommandType.Text, strSql, sqlParamArray) > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        ///  Returns count of Attribute Name for same directory service name.
        /// </summary>
        /// <param name="validateDirectoryServiceAttribute"></param>
        /// <returns></returns>
        public int GetAttributeNameCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute)
        {
            //Use this SQL query to get the attribute name count.
            string strQuery = null;

            //Parameters of the count query
            IDataParameter[] arrDataParameters;

            //Total count returns to this variable.
            int attributeNameCount;

            //Get the Attribute Name count
            GetAttributeNameCount(validateDirectoryServiceAttribute, strQuery, out arrDataParameters, out attributeNameCount);

            //Count of total attribute name.
            return attributeNameCount;
        }

        /// <summary>
        ///  Returns count of Attribute Alias for same directory service name.
        /// </summary>
        /// <param name="validateDirectoryServiceAttribute"></param>
        /// <returns></returns>
        public int GetAttributeAliasCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute)
        {

            //Use this SQL query to get the attribute alias count.
            string strQuery = null;

            //Parameters of the count query
            IDataParameter[] arrDataParameters;

            //Total count returns to this variable.
            int attributeAliasCount;

            //Get the Attribute Alias.
            GetAttributeAliasCount(validateDirectoryServiceAttribute, strQuery, out arrDataParameters, out attributeAliasCount);

            //Count of total attribute alias.
            return attributeAliasCount;
        }

        //Get the distinct count of attribute name for same directory service.
        private string GetAttributeNameCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute, string strQuery,
                                              out IDataParameter[] oParamArray, out int nAttributeNameCount)
        {
            //Pass Aatribute Name, Directory Service ID to the method and it returns the parameters with values
            oParamArray = GetDirectoryServiceAttributes(validateDirectoryServiceAttribute);
            // The query text has no format placeholders, so string.Format leaves it unchanged. The
            // name and service id reach SQL only through the parameters.
            strQuery = string.Format(sqlAttributeNameCount, validateDirectoryServiceAttribute.AttributeName, 
                                                            validateDirectoryServiceAttribute.DirectoryServiceName);
            nAttributeNameCount = Convert.ToInt16(dbProvider.ExecuteScalar(CommandType.Text, strQuery, oParamArray));
            return strQuery;
        }

        //Get the distinct count of attribute alias for the same directory service.
        private string GetAttributeAliasCount(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute, string strQuery,
                                             out IDataParameter[] oParamArray, out int nAttributeAliasCount)
        {
            oParamArray = GetDirectoryServiceAttributes(validateDirectoryServiceAttribute);

            // As with the name count, the text is unchanged by Format and the values travel as
            // parameters.
            strQuery = string.Format(sqlAttributeAliasCount, validateDirectoryServiceAttribute.AttributeAlias,
                                                             validateDirectoryServiceAttribute.DirectoryServiceName);

            nAttributeAliasCount = Convert.ToInt16(dbProvider.ExecuteScalar(CommandType.Text, strQuery, oParamArray));

            return strQuery;
        }

        /// <summary>
        /// Get the parameters.
        /// </summary>
        /// <param name="validateDirectoryServiceAttribute">Directory service attribute Edit</param>
        /// <returns></returns>
        private IDataParameter[] GetDirectoryServiceAttributes(DirectoryServiceAttributeEdit validateDirectoryServiceAttribute)
        {
            // One array serves both count queries, and each query refers only to the names it
            // needs.
            return new IDataParameter[]
            {
                dbProvider.CreateParameter("@AttributeName", (object)validateDirectoryServiceAttribute.AttributeName),
                dbProvider.CreateParameter("@DirectoryServiceID", (object)validateDirectoryServiceAttribute.DirectoryServiceName),
                dbProvider.CreateParameter("@AttributeAlias", (object)validateDirectoryServiceAttribute.AttributeAlias)
            };
        }

        /// <summary>
        /// This method is for checking whether the user can delete the specific record or not. If the 
        /// record is using by any other child process we prevent from deleting. If the record doesn't 
        /// use by any other child process we allow to delete.
        /// </summary>
        /// <param name="attributeId"></param>
        /// <returns></returns>
        public bool CanDelete(int attributeId)
        {
            //sql query to get the Data Minor Item id by using attribute id.
            try
            {
                // The integer id is formatted as plain digits, so no quoting or escaping is
                // needed.
                string strSql = string.Format(sqlCanDeleteDirectoryServiceAttribute, attributeId);

                // Only a null result counts as unused. A row with any value, DBNull included,
                // means the attribute is linked to a data item.
                if (dbProvider.ExecuteScalar(CommandType.Text, strSql) == null)
                {
                    return true;
                }
            }
            catch
            {
            }

            // A failed check also returns false, so an error blocks the delete rather than
            // allowing it.
            return false;
        }

        /// <summary>
        /// Delete the specified Attribute
        /// </summary>
        /// <param name="AttributeID"></param>
        /// <returns></returns>
        public bool DeleteDirectoryServiceAttribute(int AttributeID)
        {
            // Ids of zero or below are rejected without touching the database.
            if (AttributeID <= 0)
            {
                return false;
            }

            // The in-use check runs first, so attributes linked to a data item are never deleted
            // here.
            if (!CanDelete(AttributeID))
            {
                return false;
            }

            try
            {
                //DELETE query for deleting the selected Attribute
                string strSql = string.Format(sqlDeleteDirectoryServiceAttribute, AttributeID);

                // This is true only when a row was actually removed.
                return (dbProvider.ExecuteNonQuery(CommandType.Text, strSql) > 0);
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Fetch all directory service names
        /// </summary>
        /// <returns></returns>
        public IList<SelectListItem> FetchDirectoryServiceNames()
        {
            IDataReader drDirectoryService = null;
            IList<SelectListItem> rDirectoryServices = new List<SelectListItem>();

            try
            {
                // The reader is closed in the finally block, even when reading fails part way.
                drDirectoryService = dbProvider.ExecuteDatareader(CommandType.Text, sqlDirectoryServices);

                // When the provider returns no reader, the loop is skipped and the list stays
                // empty.
                while (drDirectoryService != null && drDirectoryService.Read())
                {
                    var item = new SelectListItem();
                    // Column 0 is the service id and column 1 its name, in the order of the
                    // SELECT.
                    item.Value = Convert.ToString(drDirectoryService[0]);
                    item.Text = Convert.ToString(drDirectoryService[1]);
                    rDirectoryServices.Add(item);
                }
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }
            finally
            {
                if (drDirectoryService != null) drDirectoryService.Close();
            }

            return rDirectoryServices;
        }

        /// <summary>
        /// fetch directory attribute names based on directory service
        /// </summary>
        /// <param name="strDirectoryServiceID"></param>
        /// <returns></returns>
        public IList<SelectListItem> FetchDirectoryAttributeNames(string strDirectoryServiceID)
        {
            IList<SelectListItem> arrAttributeNames = new List<SelectListItem>();
            // A null or empty service id yields an empty list without contacting the directory
            // service.
            if (!string.IsNullOrEmpty(strDirectoryServiceID))
            {
                //Connection to the directory service.
                DirectoryServiceConnection oDirectoryServiceConnection = new DirectoryServiceConnection(dbProvider, strDirectoryServiceID);

                //To fetch user attribute names based on directory service id.
                var arrayAttribute = oDirectoryServiceConnection.GetUserAttributes();

                // The user name attribute is appended when the directory did not return it, so it
                // can always be chosen when configured. The presence check ignores case.
                if (!string.IsNullOrEmpty(oDirectoryServiceConnection.UserNameAttribute) &&
                    (arrayAttribute == null || !ContainsAttribute(arrayAttribute, oDirectoryServiceConnection.UserNameAttribute)))
                {//append username attribute to the end of list
                    // Array.Resize on a null array creates a new one, so a null result becomes a
                    // one-element array here.
                    Array.Resize(ref arrayAttribute, (arrayAttribute == null ? 0 : arrayAttribute.Length) + 1);
                    arrayAttribute[arrayAttribute.Length - 1] = oDirectoryServiceConnection.UserNameAttribute;
                }

                if (arrayAttribute != null)
                {
                    foreach (var strAttributeName in arrayAttribute)
                    {
                        var item = new SelectListItem();
                        item.Value = Convert.ToString(strAttributeName);
                        item.Text = Convert.ToString(strAttributeName);
                        arrAttributeNames.Add(item);
                    }
                }
            }
            return arrAttributeNames;
        }

        private bool ContainsAttribute(IEnumerable<string> arrAttributeNames, string attributeName)
        {
            foreach (var strAttributeName in arrAttributeNames)
            {
                // The comparison ignores case using the invariant culture, e.g. "cn" matches "CN".
                if (strAttributeName.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
