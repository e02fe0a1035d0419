/*
 * Holds one directory-service record from AMS_DirectoryServices, with the LDAP settings needed to
 * reach that service, and saves it back. Constructing by ID loads the row and decrypts the stored
 * admin password. Constructing by type starts a new record and seeds the class and attribute names
 * from that type's schema object. Either way, InitDSConnection then tries to fill an empty host
 * name and base DN by querying the directory. Setters mark the object dirty. Update encrypts the
 * password and inserts or updates the row. Delete removes the service's attribute rows and then
 * the service row, but only after CanDelete confirms that nothing references the service.
 * GetUserAttributes connects over LDAP and returns the sorted attribute names of the configured
 * user class, or null.
 */
using System;
using System.Data;
using AdminStudio.Data;
using System.IO;
using LDAPDirectoryServices;
using System.DirectoryServices;
using EncryptionUtility;
using System.Globalization;

namespace AMSBusinessLayer
{
    public class DirectoryServiceConnection
    {
        #region Private variables
        private string m_strDirectoryServiceID;
        private string m_strDSName = "";
        private string m_strDescription = "";
        private string m_strHostName = "";
        /// <summary>
        /// 389 is the standard LDAP port; it is used until a stored value replaces it.
        /// </summary>
        private int m_nHostPort = 389;
        private string m_strBaseDN = "";
        private string m_strDomainName = "";
        private string m_strAdminUserName = "";
        private string m_strAdminPassword = "";
        private string m_strGroupClass = "";
        private string m_strGroupNameAttribute = "";
        private string m_strGroupMemberAttribute = "";
        private string m_strUserClass = "";
        private string m_strUserNameAttribute = "";
        private string m_strNetBiosName = "";
        /// <summary>
        /// Decides which schema object is created; ADAM gets none.
        /// </summary>
        private EDirectoryServiceType m_eDirectoryServiceType = EDirectoryServiceType.AD;
        /// <summary>
        /// Like the authenticate and anonymous flags, this counts as on when it is greater than
        /// zero.
        /// </summary>
        private int m_nSSLFlag = 0;
        private int m_nAuthenticateFlag = 0;
        private int m_nAnonymousFlag = 0;
        /// <summary>
        /// Set by every setter. The constructors leave it false, so Update does nothing for an
        /// object that has only been loaded or created.
        /// </summary>
        private bool m_bIsDirty;
        /// <summary>
        /// Schema helper chosen from the type during initialization. It stays null for ADAM.
        /// BaseSchemaName and the host-name and base-DN lookups use it.
        /// </summary>
        private ILdapSchemaAttribute m_oLdapSchemaAttribute;
        private DBProvider m_oDbProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the stored record. If no row matches, the field defaults remain and the schema
        /// helper is still chosen from the default AD type.
        /// </summary>
        public DirectoryServiceConnection(DBProvider dbProvider, string strDirectoryServiceID)
        {
            m_oDbProvider = dbProvider;
            m_strDirectoryServiceID = strDirectoryServiceID;
            InitDSConnection(strDirectoryServiceID);
        }
        /// <summary>
        /// Starts an unsaved record with a null ID. The null ID makes Update insert, and it makes
        /// InitDSConnection fill in the type's default class and attribute names.
        /// </summary>
        public DirectoryServiceConnection(DBProvider dbProvider, EDirectoryServiceType eDSType)
        {
            m_oDbProvider = dbProvider;
            m_eDirectoryServiceType = eDSType;
            InitDSConnection(null);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Unique Id for the DirectoryService as in the database.
        /// </summary>
        public string DirectoryServiceID
        {
            get { return m_strDirectoryServiceID; }
        }
        /// <summary>
        /// Name of the Directory Service.
        /// </summary>
        public string DirectoryServiceName
        {
            get { return m_strDSName; }
            set { m_strDSName = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Description of this DirectoryServie.
        /// </summary>
        public string Description
        {
            get
            {
                // A description that is only whitespace reads as empty.
                if (m_strDescription.Trim().Length <= 0) return "";
                return m_strDescription;
            }
            set { m_strDescription = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Host Name of the Server that houses this LDAP Directory service.
        /// </summary>
        public string HostName
        {
            get { return m_strHostName; }
            set { m_strHostName = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Host port of the LDAP server.
        /// </summary>
        public int HostPort
        {
            get { return m_nHostPort; }
            set { m_nHostPort = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Distinguished Name of this Directory Service.
        /// </summary>
        public string DistinguishedName
        {
            get { return m_strBaseDN; }
            set { m_strBaseDN = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// This is the root of the Directory service : useful on active directory
        /// </summary>
        public string BaseSchemaName
        {
            // Each read asks the schema helper for the value, using the current host, port,
            // domain-qualified user name and password; nothing is cached.
            get { return m_oLdapSchemaAttribute.GetBSN(m_strHostName, m_nHostPort.ToString(), GetUserName(), m_strAdminPassword); }
        }
        /// <summary>
        /// Name of the domain that this Directory Services manages.
        /// </summary>
        public string DomainName
        {
            get { return m_strDomainName; }
            set { m_strDomainName = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Admin user name while connecting to this Directory Service.  This user
        /// must have the rights to read all the objects and attributes mentioned.
        /// </summary>
        public string AdminUserName
        {
            get { return m_strAdminUserName; }
            set { m_strAdminUserName = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Password for the user to connect as.
        /// </summary>
        public string AdminPassword
        {
            get { return m_strAdminPassword; }
            set { m_strAdminPassword = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Type of the Directory Service - AD, NSDS or ADAM.
        /// </summary>
        public EDirectoryServiceType DirectoryServiceType
        {
            get { return m_eDirectoryServiceType; }
            set
            {
                m_eDirectoryServiceType = value;
                m_bIsDirty = true;
                // Only an unsaved record is reinitialized. Switching a new record to AD or NSDS
                // swaps the schema helper and resets the default class and attribute names, while
                // a stored record keeps its values.
                if (m_strDirectoryServiceID == null) InitDSConnection(null);
            }
        }
        /// <summary>
        /// Returns the Directory Service Type as a string. (READ ONLY)
        /// </summary>
        public string DirectoryServiceTypeName
        {
            get
            {
                string strName = null;
                // Types other than AD and NSDS, such as ADAM, give null.
                switch (m_eDirectoryServiceType)
                {
                    case EDirectoryServiceType.AD: strName = "Active Directory"; break;
                    case EDirectoryServiceType.NSDS: strName = "Novell EDirectory"; break;
                }
                return strName;
            }
        }
        /// <summary>
        /// This is the name of the group class attribute.
        /// </summary>
        public string GroupClass
        {
            get { return m_strGroupClass; }
            set { m_strGroupClass = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// This is the name of the attribute in the group class that denotes the name
        /// of the User Group. Example : cn
        /// </summary>
        public string GroupNameAttribute
        {
            get { return m_strGroupNameAttribute; }
            set { m_strGroupNameAttribute = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// This is the name of the attribute in the group class that denotes the members
        /// of the group.
        /// </summary>
        public string GroupMemberAttribute
        {
            get { return m_strGroupMemberAttribute; }
            set { m_strGroupMemberAttribute = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// This is the name of the user class attribute.
        /// </summary>
        public string UserClass
        {
            get { return m_strUserClass; }
            set { m_strUserClass = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// This is the name of the attribute in the user class that denotes the name
        /// of the user. Example : cn
        /// </summary>
        public string UserNameAttribute
        {
            get { return m_strUserNameAttribute; }
            set { m_strUserNameAttribute = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// SSL flag.
        /// </summary>
        public int SSLFlag
        {
            get { return m_nSSLFlag; }
            set { m_nSSLFlag = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Authentication type.
        /// </summary>
        public AuthenticationTypes AuthenticationMode
        {
            // Builds a fresh schema object for the current type on each read, then picks its SSL
            // or non-SSL authentication type according to SSLFlag.
            get
            {
                ILdapSchemaAttribute oLdapSchemaAttribute = LdapSchemaObject;
                if (SSLFlag > 0) return oLdapSchemaAttribute.SSLAuthType;
                else return oLdapSchemaAttribute.NonSSLAuthType;
            }
        }
        /// <summary>
        /// Authenticate Flag.
        /// </summary>
        public int AuthenticateFlag
        {
            get { return m_nAuthenticateFlag; }
            set { m_nAuthenticateFlag = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Anonymous mode flag.  If this is set the server is connected anonymously.
        /// </summary>
        public int AnonymousFlag
        {
            get { return m_nAnonymousFlag; }
            set { m_nAnonymousFlag = value; m_bIsDirty = true; }
        }
        /// <summary>
        /// Is the object dirty? ie., has it changed since the last time it was committed?
        /// </summary>
        public bool IsDirty
        {
            get { return m_bIsDirty; }
        }
        /// <summary>
        /// LdapSchemaAttribute object
        /// </summary>
        public ILdapSchemaAttribute LdapSchemaObject
        {
            get
            {
                // Returns a new instance on every read instead of the field set during
                // initialization; ADAM yields null.
                ILdapSchemaAttribute oLdapSchemaAttribute = null;
                switch (m_eDirectoryServiceType)
                {
                    case EDirectoryServiceType.AD: oLdapSchemaAttribute = new ADSchemaAttribute(); break;
                    case EDirectoryServiceType.ADAM: break;
                    case EDirectoryServiceType.NSDS: oLdapSchemaAttribute = new EDirectorySchemaAttribute(); break;
                }
                return oLdapSchemaAttribute;
            }
        }
        public string NetBiosName
        {
            get
            {
                // m_strNetBiosName keeps its empty default in this class, so every read asks the
                // schema object. The admin user name is passed as stored, not in the
                // domain-qualified GetUserName form.
                if (m_strNetBiosName.Length <= 0)
                    return LdapSchemaObject.GetNetBiosName(m_strDomainName, m_strAdminUserName, m_strAdminPassword);
                return m_strNetBiosName;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns true only when no person belongs to this service and none of its attributes is
        /// linked to a data item; one parameter serves both queries. Exceptions give false.
        /// </summary>
        public bool CanDelete()
        {
            try
            {
                string strSql = "SELECT PersonID FROM AMS_Person WHERE DirectoryServiceID=@DirectoryServiceID";
                IDataParameter aParms = m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);
                object objRet = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, aParms);
                if (objRet == null)
                {
                    strSql = "SELECT ALA.AttributeID FROM AMS_LDAP_Attributes ALA, AMS_LDAPAttributes_DataItem ALD WHERE ALA.AttributeID = ALD.AttributeID AND ALA.DirectoryServiceID=@DirectoryServiceID";
                    objRet = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, aParms);
                    if (objRet == null) return true;
                }
            }
            catch{ }
            return false;
        }

        /// <summary>
        /// Refuses the ID "-1" and any service that CanDelete rejects. Otherwise it removes the
        /// attribute rows and then the service row, inside a transaction begun on the provider's
        /// connection. Returns true only after the commit succeeds; on failure a rollback is
        /// attempted and false is returned.
        /// </summary>
        public bool Delete()
        {
            if (m_strDirectoryServiceID == "-1") return false;
            if (!CanDelete()) return false;

            DBConnection oConnection = null;
            IDbTransaction oTransaction = null;

            bool bRet = false;
            try
            {
                oConnection = m_oDbProvider.GetConnection();
                if (oConnection.State != ConnectionState.Open) oConnection.Open();
                oTransaction = oConnection.BeginTransaction();
                IDataParameter aParms =	m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);

                // Attribute rows naming this service are removed before the service row itself.
                string strSql = "DELETE FROM AMS_LDAP_Attributes WHERE DirectoryServiceID=@DirectoryServiceID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, aParms);

                strSql = "DELETE FROM AMS_DirectoryServices WHERE DirectoryServiceID=@DirectoryServiceID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, aParms);

                oTransaction.Commit();
                bRet = true;
            }
            catch (Exception )
            {
                try { if (oTransaction != null) oTransaction.Rollback(); }
                catch (Exception) { IDbConnection oCon = oTransaction.Connection; }
            }
            finally
            {
                // Runs on both paths so the connection is always closed.
                if (oConnection != null) oConnection.Close();
            }
            return bRet;
        }

        /// <summary>
        /// Returns false without touching the database when nothing is dirty. A null ID means a new
        /// record: the provider supplies a fresh ID and an INSERT is used; otherwise the row is
        /// updated in place. On success the ID is stored as a string; any exception gives false.
        /// </summary>
        public bool Update()
        {
            try
            {
                if (!m_bIsDirty) return false;
                string strSql = null;
                object objNewId = null;
                if (m_strDirectoryServiceID != null)
                {
                    objNewId = m_strDirectoryServiceID;
                    strSql = string.Format("UPDATE AMS_DirectoryServices SET DirectoryServiceName = @DirectoryServiceName, Description = @Description, HostName = @HostName, " +
                        "HostPort = @HostPort, BaseDN = @BaseDN, AdminUserName = @AdminUserName, DomainName = @DomainName, AdminPassword = @AdminPassword, " +
                        "DirectoryServiceType = @DirectoryServiceType, SSLFlag = @SSLFlag, AuthenticateFlag = @AuthenticateFlag, GroupClass = @GroupClass, " +
                        "GroupNameAttribute = @GroupNameAttribute, GroupMemberAttribute = @GroupMemberAttribute, UserClass = @UserClass, UserNameAttribute = @UserNameAttribute, " +
                        "AnonymousFlag = @AnonymousFlag " +
                        "WHERE DirectoryServiceID = @DirectoryServiceID");
                }
                else
                {
                    objNewId	= m_oDbProvider.GetNewID();
                    strSql = string.Format("INSERT INTO AMS_DirectoryServices (DirectoryServiceName, Description, HostName, HostPort, BaseDN, DomainName, AdminUserName, AdminPassword, " +
                        "DirectoryServiceType, SSLFlag, AuthenticateFlag, GroupClass, GroupNameAttribute, GroupMemberAttribute, UserClass, UserNameAttribute, DirectoryServiceID, AnonymousFlag) " +
                        "VALUES (@DirectoryServiceName, @Description, @HostName, @HostPort, @BaseDN, @DomainName, @AdminUserName, @AdminPassword, @DirectoryServiceType, @SSLFlag, " +
                        "@AuthenticateFlag, @GroupClass, @GroupNameAttribute, @GroupMemberAttribute, @UserClass, @UserNameAttribute, @DirectoryServiceID, @AnonymousFlag)");
                }

                // The key is built from the service name and the admin user name, the same pair
                // InitDSConnection uses to decrypt. Because the name, the user name and the newly
                // encrypted password are written in the same statement, the stored row stays
                // readable after either value changes.
                Encryptor oEncryptor = new Encryptor(m_strDSName, m_strAdminUserName);
                string strValue = oEncryptor.Encrypt(m_strAdminPassword);
                
                IDataParameter[] aParms = new IDataParameter[18];

                // An empty description is replaced by the service name in the field itself, so
                // later reads of Description return the name.
                if (m_strDescription == null || m_strDescription.Length <= 0)
                    m_strDescription = m_strDSName;
                aParms[0] = m_oDbProvider.CreateParameter("@DirectoryServiceName", m_strDSName);
                aParms[1] = m_oDbProvider.CreateParameter("@Description", m_strDescription);
                aParms[2] = m_oDbProvider.CreateParameter("@HostName", m_strHostName);
                aParms[3] = m_oDbProvider.CreateParameter("@HostPort", m_nHostPort);
                aParms[4] = m_oDbProvider.CreateParameter("@BaseDN", m_strBaseDN);
                aParms[5] = m_oDbProvider.CreateParameter("@DomainName", m_strDomainName);
                aParms[6] = m_oDbProvider.CreateParameter("@DirectoryServiceType", m_eDirectoryServiceType);
                aParms[7] = m_oDbProvider.CreateParameter("@AdminUserName", m_strAdminUserName);
                aParms[8] = m_oDbProvider.CreateParameter("@AdminPassword", strValue);
                aParms[9] = m_oDbProvider.CreateParameter("@SSLFlag", m_nSSLFlag);
                aParms[10] = m_oDbProvider.CreateParameter("@AuthenticateFlag", m_nAuthenticateFlag);
                aParms[11] = m_oDbProvider.CreateParameter("@GroupClass", m_strGroupClass);
                aParms[12] = m_oDbProvider.CreateParameter("@GroupNameAttribute", m_strGroupNameAttribute);
                aParms[13] = m_oDbProvider.CreateParameter("@GroupMemberAttribute", m_strGroupMemberAttribute);
                aParms[14] = m_oDbProvider.CreateParameter("@UserClass", m_strUserClass);
                aParms[15] = m_oDbProvider.CreateParameter("@UserNameAttribute", m_strUserNameAttribute);
                // For an update this is the existing ID. For an insert it is the new ID, which is
                // copied to the field only after a row was affected.
                aParms[16] = m_oDbProvider.CreateParameter("@DirectoryServiceID", objNewId);
                aParms[17] = m_oDbProvider.CreateParameter("@AnonymousFlag", m_nAnonymousFlag);

                if (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, aParms) > 0)
                {
                    m_strDirectoryServiceID = Convert.ToString(objNewId);
                    return true; 
                }
            }
            catch (Exception ex) {
                string tempMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// AD uses the schema-entry lookup; every other type, ADAM included, uses a search for a
        /// user object.
        /// </summary>
        public string[] GetUserAttributes()
        {
            // This try catch block prevents all exceptions, so that other callers dont crash
            try
            {
                if (m_eDirectoryServiceType == EDirectoryServiceType.AD)
                    return GetActiveDirectoryUserAttributes();
                else
                    //else it just NDS, ADAM and the rest
                    return GetEDirectoryUserAttributes();
            }
            catch (Exception ex)
            {
                string tempMsg = ex.Message;
            }
            //otherwise returns null - the caller should respond with a meaningful message to the end user
            return null;
        }

        /// <summary>
        /// Connects, anonymously when AnonymousFlag is set, then reads class-definition entries
        /// under the base schema name. It reads first the entry named by UserClass, then the person
        /// entry, and collects every value of each property the schema object lists. Values from
        /// both entries go into one list, duplicates included, which is sorted. Returns null when
        /// the connection fails, when nothing is found or when any exception occurs.
        /// </summary>
        private string[] GetActiveDirectoryUserAttributes()
        {
            try
            {
                LdapConnection oLdapConnection = null;
                string strUserName = AdminUserName;

                // A name with neither a backslash nor an '=' is prefixed with the domain: domain
                // CORP and user admin become CORP\admin. A name that already contains a backslash,
                // or one such as cn=admin, is kept as given.
                if ((strUserName.IndexOf("\\")) < 0 && (AdminUserName.Contains("=") == false))
                    strUserName = string.Format("{0}\\{1}", DomainName, AdminUserName);

                if (AnonymousFlag > 0)
                {
                    oLdapConnection = new LdapConnection(HostName, HostPort);
                }
                else
                {
                    oLdapConnection = new LdapConnection(HostName, HostPort, strUserName,
                        AdminPassword, AuthenticationMode);
                }

                oLdapConnection.DistinguishedName = DistinguishedName;
                if (oLdapConnection.Connect())
                {
                    string[] aAttributeList = LdapSchemaObject.PropertyNames;
                    if (aAttributeList != null)
                    {
                        string strBsn = BaseSchemaName;
                        DirectoryEntry oEntry = new DirectoryEntry(string.Format("LDAP://{0}:{1}/cn={2},{3}", m_strHostName, m_nHostPort, UserClass, strBsn), strUserName, m_strAdminPassword, AuthenticationMode);
                        System.Collections.ArrayList oAttributeCollection = new System.Collections.ArrayList();
                        foreach (string strAttributeName in aAttributeList)
                        {
                            PropertyValueCollection oCollection = oEntry.Properties[strAttributeName];
                            if (oCollection != null && oCollection.Count > 0)
                            {
                                foreach (string strValue in oCollection)
                                    oAttributeCollection.Add(strValue);
                            }
                        }
                        LdapConnection.Release(oEntry);

                        // Unless UserNameAttribute equals "person", ignoring case, the person
                        // entry is read as well and its values are added to the same list.
                        if (string.Compare(this.UserNameAttribute, "person", true, CultureInfo.InvariantCulture) != 0)
                        {
                            oEntry = new DirectoryEntry(string.Format("LDAP://{0}:{1}/cn={2},{3}", m_strHostName, m_nHostPort, "person", strBsn), strUserName, m_strAdminPassword, AuthenticationMode);
                            foreach (string strAttributeName in aAttributeList)
                            {
                                PropertyValueCollection oCollection = oEntry.Properties[strAttributeName];
                                if (oCollection != null && oCollection.Count > 0)
                                {
                                    foreach (string strValue in oCollection)
                                        oAttributeCollection.Add(strValue);
                                }
                            }
                            LdapConnection.Release(oEntry);
                        }

                        if (oAttributeCollection.Count > 0)
                        {
                            string[] aAttribs = new string[oAttributeCollection.Count];
                            for (int i = 0; i < oAttributeCollection.Count; i++)
                                aAttribs[i] = oAttributeCollection[i].ToString();
                            Array.Sort(aAttribs);
                            return aAttribs;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string tempMsg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Searches the whole subtree for at most one object whose object-class attribute equals
        /// UserClass, and returns that entry's property names sorted. Unlike the AD path, the admin
        /// name is passed as stored, without a domain prefix. Returns null when no entry is found
        /// or on any exception.
        /// </summary>
        private string[] GetEDirectoryUserAttributes()
        {
            try
            {
                LdapConnection oLdapConnection = null;
                if (AnonymousFlag > 0)
                    oLdapConnection = new LdapConnection(HostName, HostPort);
                else
                    oLdapConnection = new LdapConnection(HostName, HostPort, AdminUserName, AdminPassword, AuthenticationMode);
                    
                oLdapConnection.DistinguishedName = DistinguishedName;
                if (oLdapConnection.Connect())
                {
                    ILdapSchemaAttribute oLdapSchemaAttribute = LdapSchemaObject;
                    // Example: with the object-class attribute objectClass and UserClass
                    // inetOrgPerson, the filter is (objectClass=inetOrgPerson).
                    string strFilter = string.Format("({0}={1})", oLdapSchemaAttribute.ObjectClass, UserClass);
                    LdapSearch oSearch = new LdapSearch();	// When using nsds, aSearchAttributes is not supported, hence ommited here!
                    oSearch.Filter = strFilter;
                    oSearch.Scope = SearchScope.Subtree;
                    // One entry is enough, because only its property names are used.
                    oSearch.SizeLimit = 1;

                    System.Collections.ArrayList collection = oSearch.Search(oLdapConnection);
                    if (collection != null && collection.Count > 0)
                    {
                        LdapEntry oEntry = collection[0] as LdapEntry;
                        if (oEntry != null)
                        {
                            string[] aUserAttr = oEntry.GetPropertyNames();
                            Array.Sort(aUserAttr);
                            return aUserAttr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string tempMsg = ex.Message;
            }
            return null;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Loads the record when an ID is given, then picks the schema helper from the type, seeds
        /// defaults for new records, and fills an empty host name and base DN from the directory.
        /// The outer catch swallows any error, so fields already set remain and construction does
        /// not fail here.
        /// </summary>
        private void InitDSConnection(string strDirectoryServiceID)
        {
            IDataReader oDataReader = null;
            try
            {
                if (strDirectoryServiceID != null)
                {
                    string strSql = "SELECT * FROM AMS_DirectoryServices with (nolock) WHERE DirectoryServiceID = @DirectoryServiceID";
                    // The query uses the field, not the argument, so the constructor must assign
                    // m_strDirectoryServiceID before calling this method.
                    IDataParameter aParms = m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);
                    oDataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, aParms);
                    while (oDataReader != null && oDataReader.Read())
                    {
                        m_strDSName = oDataReader["DirectoryServiceName"] as string;
                        m_strDescription = oDataReader["Description"] as string;
                        m_strHostName = oDataReader["HostName"] as string;
                        m_strBaseDN = oDataReader["BaseDN"] as string;
                        m_strDomainName = oDataReader["DomainName"] as string;
                        m_strAdminUserName = oDataReader["AdminUserName"] as string;
                        m_strGroupClass = oDataReader["GroupClass"] as string;
                        m_strGroupNameAttribute = oDataReader["GroupNameAttribute"] as string;
                        m_strGroupMemberAttribute = oDataReader["GroupMemberAttribute"] as string;
                        m_strUserClass = oDataReader["UserClass"] as string;
                        m_strUserNameAttribute = oDataReader["UserNameAttribute"] as string;
                        object objValue = oDataReader["HostPort"];
                        if (objValue != null && objValue != DBNull.Value) m_nHostPort = Convert.ToInt32(objValue);
                        objValue = oDataReader["SSLFlag"];
                        if (objValue != null && objValue != DBNull.Value) m_nSSLFlag = Convert.ToInt32(objValue);
                        objValue = oDataReader["AuthenticateFlag"];
                        if (objValue != null && objValue != DBNull.Value) m_nAuthenticateFlag = Convert.ToInt32(objValue);
                        objValue = oDataReader["AnonymousFlag"];
                        if (objValue != null && objValue != DBNull.Value) m_nAnonymousFlag = Convert.ToInt32(objValue);
                        objValue = oDataReader["DirectoryServiceType"];
                        // The stored integer is cast directly to the enum.
                        if (objValue != null && objValue != DBNull.Value) m_eDirectoryServiceType = (EDirectoryServiceType)Convert.ToInt32(objValue);
                        string strValue = oDataReader["AdminPassword"] as string;
                        // Runs after the name and user name from the same row are assigned, so the
                        // key matches the one Update encrypted with.
                        Encryptor oEncryptor = new Encryptor(m_strDSName, m_strAdminUserName);
                        m_strAdminPassword = oEncryptor.Decrypt(strValue);
                    }
                    if (oDataReader != null) oDataReader.Close();
                }
                // For ADAM the helper keeps its previous value, which is null on a fresh object.
                switch (m_eDirectoryServiceType)
                {
                    case EDirectoryServiceType.AD: m_oLdapSchemaAttribute = new ADSchemaAttribute(); break;
                    case EDirectoryServiceType.ADAM: break;
                    case EDirectoryServiceType.NSDS: m_oLdapSchemaAttribute = new EDirectorySchemaAttribute(); break;
                }

                // Only new records take the type's default class and attribute names; loaded
                // records keep their stored values.
                if (strDirectoryServiceID == null && m_oLdapSchemaAttribute != null)
                {
                    m_strGroupClass = m_oLdapSchemaAttribute.GroupClassNameAttribute;
                    m_strGroupNameAttribute = m_oLdapSchemaAttribute.GroupNameAttribute;
                    m_strGroupMemberAttribute = m_oLdapSchemaAttribute.GroupMemberAttribute;
                    m_strUserClass = m_oLdapSchemaAttribute.UserClassNameAttribute;
                    m_strUserNameAttribute = m_oLdapSchemaAttribute.UserNameAttribute;
                }

                if (m_oLdapSchemaAttribute != null)
                {
                    try
                    {
                        // Lookups run only for empty values, and their failures are ignored so
                        // that the rest of initialization stands. The base-DN lookup uses the host
                        // name that may just have been obtained.
                        if (m_strHostName == null || m_strHostName.Length <= 0)
                            m_strHostName = m_oLdapSchemaAttribute.GetHostName(m_strHostName, m_nHostPort.ToString(), GetUserName(), m_strAdminPassword);
                        if (m_strBaseDN == null || m_strBaseDN.Length <= 0)
                            m_strBaseDN = m_oLdapSchemaAttribute.GetBDN(m_strHostName, this.m_nHostPort.ToString(), GetUserName(), m_strAdminPassword);
                    }
                    catch { }
                }
            }
            catch {
                return;
            }
            finally
            {
                if (oDataReader != null) oDataReader.Close();
            }
        }

        /// <summary>
        /// Uses the same rule as the AD attribute lookup: the name is qualified with the domain
        /// unless it already has a backslash or an '='.
        /// </summary>
        private string GetUserName()
        {
            string strUserName = m_strAdminUserName;
            if (strUserName.IndexOf("\\") < 0 && (AdminUserName.Contains("=") == false))
                strUserName = string.Format("{0}\\{1}", this.m_strDomainName, AdminUserName);
            return strUserName;
        }
        #endregion
    }
}
