/*
 * Wraps one row of the AMS_LDAP_Attributes table, which ties an attribute name and an alias to a
 * directory service. An instance is built either from values the caller supplies, which marks it
 * dirty so Update will write it, or from an existing AttributeID, which loads the name, alias,
 * service ID and service name through a join with AMS_DirectoryServices. Validate checks that the
 * name and the alias are unique within the service. Update then inserts or updates the row, and
 * Delete first asks CanDelete whether any data item still links to the attribute. Validate, Update
 * and Delete report exceptions through ErrorMessage and a false return instead of throwing.
 */
using System;
using System.Data;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
    public class DirectoryServiceAttribute
    {
        private string m_strDirectoryServiceID;
        private string m_strDirectoryServiceName;
        /// <summary>
        /// -1 marks an attribute that has not been stored yet; Update inserts when the ID is not
        /// positive, and Delete refuses such an ID.
        /// </summary>
        private int m_nAttributeID = -1;
        private string m_strAttributeName;
        private string m_strAttributeAlias;
        private string m_strErrorMessage;
        /// <summary>
        /// Set by the first two constructors and by the setters when a value really changes; while
        /// it is false, Update does no database work.
        /// </summary>
        private bool m_bIsDirty;
        private DBProvider m_oDbProvider;

        #region Constructors

        /// <summary>
        /// Creates an unsaved attribute: the ID stays -1, so Update issues an INSERT.
        /// </summary>
        public DirectoryServiceAttribute( DBProvider dbProvider, string strDirectoryServiceID, string strAttributeName, string strAttributeAlias )
        {
            m_oDbProvider = dbProvider;
            m_strDirectoryServiceID = strDirectoryServiceID;
            m_strAttributeName = strAttributeName;
            m_strAttributeAlias = strAttributeAlias;
            m_bIsDirty = true;
        }

        /// <summary>
        /// Also takes a known ID, so Validate leaves that row out of its duplicate checks and
        /// Update issues an UPDATE when the ID is positive.
        /// </summary>
        public DirectoryServiceAttribute(DBProvider dbProvider, string strDirectoryServiceID, string strAttributeName, string strAttributeAlias, int attribID)
        {
            m_oDbProvider = dbProvider;
            m_strDirectoryServiceID = strDirectoryServiceID;
            m_strAttributeName = strAttributeName;
            m_strAttributeAlias = strAttributeAlias;
            m_nAttributeID = attribID;
            m_bIsDirty = true;
        }

        /// <summary>
        /// Loads the stored row for the ID, and the object starts clean, so Update does nothing
        /// until a property changes. An ID of zero or less, or one with no matching row, leaves the
        /// string fields null.
        /// </summary>
        public DirectoryServiceAttribute( DBProvider dbProvider, int nAttributeID )
        {
            m_oDbProvider = dbProvider;
            m_nAttributeID = nAttributeID;
            InitDSAttribute();
        }

        /// <summary>
        /// This is the DirectoryServiceID for the DirectoryService this attribute 
        /// belongs to.
        /// </summary>
        public string DirectoryServiceID
        {
            get { return m_strDirectoryServiceID; }
        }
        
        /// <summary>
        /// Name of the DirectoryService this attribute belongs to. (Read-Only)
        /// </summary>
        public string DirectoryServiceName
        {
            get { return m_strDirectoryServiceName; }
        }
        
        /// <summary>
        /// This is the AttributeID of the Attribute being represented.
        /// </summary>
        public int AttributeID
        {
            get { return m_nAttributeID; }
        }
        
        /// <summary>
        /// This is the Name of the Attribute.
        /// </summary>
        public string AttributeName
        {
            get { return m_strAttributeName; }
            set
            {
                // Only a real change marks the object dirty, so assigning the same value again
                // does not cause a write.
                if ( m_strAttributeName != value )
                {
                    m_strAttributeName = value;
                    m_bIsDirty = true;
                }
            }
        }

        /// <summary>
        /// This is the Alias of the attribute.  This Alias is used to identify the attribute
        /// when making run time selections of attributes for search/report/mapping.
        /// </summary>
        public string AttributeAlias
        {
            get { return m_strAttributeAlias; }
            set
            {
                if ( m_strAttributeAlias != value )
                {
                    m_strAttributeAlias = value;
                    m_bIsDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Error Message in case any of the operations fail.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_strErrorMessage; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns true only when no other row in the same directory service uses this name or this
        /// alias. Rows carrying this object's own AttributeID are ignored, so revalidating a saved
        /// attribute does not count itself; a new attribute's -1 matches no stored row. Update does
        /// not call this, so callers run it first.
        /// </summary>
        public bool Validate()
        {
            bool bRet = false;
            string strSql = null;
            // Cleared first so that a message from an earlier call cannot outlive a successful
            // check.
            m_strErrorMessage = "";
            try
            {
                // One parameter array serves both queries, although each query uses only three of
                // the four parameters.
                IDataParameter[] aParms = new IDataParameter[4];
                aParms[0] = m_oDbProvider.CreateParameter("@AttributeName", m_strAttributeName);
                aParms[1] = m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);
                aParms[2] = m_oDbProvider.CreateParameter("@AttributeAlias", m_strAttributeAlias);
                aParms[3] = m_oDbProvider.CreateParameter("@AttributeID", m_nAttributeID);

                strSql = string.Format("SELECT count(*) FROM AMS_LDAP_Attributes WHERE (AttributeName = @AttributeName) AND (DirectoryServiceID = @DirectoryServiceID) AND (AttributeID <> @AttributeID)");
                int nCount1 = Convert.ToInt16(m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, aParms));	// First Check for Attribute Name availability
                strSql = string.Format("SELECT count(*) FROM AMS_LDAP_Attributes WHERE (AttributeAlias = @AttributeAlias) AND (DirectoryServiceID = @DirectoryServiceID) AND (AttributeID <> @AttributeID)");
                int nCount2 = Convert.ToInt16(m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, aParms));	// Then Check for Alias availability

                // Example: a free name (count 0) and an alias used once (count 1) gives the alias
                // message; both counts above zero gives the combined message.
                if ((nCount1 < 1) && (nCount2 < 1))
                    bRet = true;
                else if ((nCount1 < 1) && (nCount2 > 0))
                    m_strErrorMessage = "The specified Attribute Alias is already in use.  Please specify a new Alias.";
                else if ((nCount1 > 0) && (nCount2 < 1))
                    m_strErrorMessage = "The specified Attribute Name is already in use.  Please select a new Name.";
                else
                    m_strErrorMessage = "The specified Attribute Name and Attribute Alias are already in use.  Please select a new Name, and specify a new Alias.";
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Writes the fields with an UPDATE keyed on the ID when the ID is positive, otherwise with
        /// an INSERT that leaves the database to assign the ID. Returns true when nothing is dirty
        /// or when at least one row was affected. On an exception the message is kept in
        /// ErrorMessage and false is returned.
        /// </summary>
        public bool Update()
        {
            try
            {
                if (!m_bIsDirty) return true;
                string strSql = null;
                if (m_nAttributeID > 0)
                    strSql = string.Format("UPDATE AMS_LDAP_ATTRIBUTES SET AttributeName = @AttributeName, AttributeAlias = @AttributeAlias, DirectoryServiceID = @DirectoryServiceID WHERE AttributeID = {0}", m_nAttributeID);
                else
                    strSql = string.Format("INSERT INTO AMS_LDAP_ATTRIBUTES (AttributeName, AttributeAlias, DirectoryServiceID) VALUES ( @AttributeName, @AttributeAlias, @DirectoryServiceID)");

                IDataParameter[] aParms = new IDataParameter[3];
                aParms[0] = m_oDbProvider.CreateParameter("@AttributeName", m_strAttributeName);
                aParms[1] = m_oDbProvider.CreateParameter("@AttributeAlias", m_strAttributeAlias);
                aParms[2] = m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);
                if (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, aParms) > 0) return true;
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }
            return false;
        }
        
        /// <summary>
        /// Returns true only when no AMS_LDAPAttributes_DataItem row references this attribute; the
        /// code treats a null scalar result as "no row found". Any exception yields false and
        /// leaves ErrorMessage unchanged.
        /// </summary>
        public bool CanDelete()
        {
            try
            {
                string strSql = "SELECT DataMinorItemID FROM AMS_LDAPAttributes_DataItem WHERE AttributeID=@AttributeID";
                IDataParameter aParms = m_oDbProvider.CreateParameter("@AttributeID", m_nAttributeID);
                object objRet = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, aParms);
                if (objRet == null) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Refuses unsaved attributes and attributes that are still linked before it deletes
        /// anything; true means a row was removed.
        /// </summary>
        public bool Delete()
        {
            if (m_nAttributeID <= 0) return false;
            if (!CanDelete()) return false;

            try
            {
                string strSql = "DELETE FROM AMS_LDAP_ATTRIBUTES WHERE AttributeID = @AttributeID";
                IDataParameter aParms = m_oDbProvider.CreateParameter("@AttributeID", m_nAttributeID);
                return (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, aParms) > 0 ? true : false);
            }
            catch (Exception ex)
            {
                m_strErrorMessage = ex.Message;
            }
            return false;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Fills the name, alias, service ID and service name from the first matching row. Because
        /// of the inner join, an attribute whose service row is missing is not loaded. Exceptions
        /// are not caught here and so leave the constructor, while the finally block still closes
        /// the reader.
        /// </summary>
        private void InitDSAttribute()
        {
            if (m_nAttributeID <= 0) return;
            IDataReader oDataReader = null;
            try
            {
                string strSql = "SELECT AMS_LDAP_Attributes.AttributeName, AMS_LDAP_Attributes.AttributeAlias, AMS_LDAP_Attributes.DirectoryServiceID, AMS_DirectoryServices.DirectoryServiceName " +
                    "FROM AMS_LDAP_Attributes INNER JOIN  AMS_DirectoryServices  ON AMS_LDAP_Attributes.DirectoryServiceID = AMS_DirectoryServices.DirectoryServiceID  " +
                    "WHERE AMS_LDAP_Attributes.AttributeID = @AttributeID";
                IDataParameter aParms = m_oDbProvider.CreateParameter("@AttributeID", m_nAttributeID);
                oDataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, aParms);
                if (oDataReader != null && oDataReader.Read())
                {
                    // The "as string" casts turn DBNull columns into null.
                    m_strAttributeName = oDataReader["AttributeName"] as string;
                    m_strAttributeAlias = oDataReader["AttributeAlias"] as string;
                    m_strDirectoryServiceID = oDataReader["DirectoryServiceID"] as string;
                    m_strDirectoryServiceName = oDataReader["DirectoryServiceName"] as string;
                }
            }
            finally
            {
                if (oDataReader != null) oDataReader.Close();
            }
        }
        #endregion
    }
}
