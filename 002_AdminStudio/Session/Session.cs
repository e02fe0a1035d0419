/*
 * Holds one user's database provider, identity and security token, and lets a login be handed
 * between processes through one-time client certificates. A session is built either from a
 * connection string, after which AuthenticateUser fills in the person, the company ids and the
 * token, or from values kept in ASP.NET session state, which skips authentication and issues a
 * token at once. Issued tokens live in a static list shared by every instance in the application
 * domain, and ValidateAuthentication only checks membership there. Certificates sit in a static
 * dictionary guarded by a lock and mirrored to a machine-wide isolated storage file, so an entry
 * written by GenerateClientCertificate is later read back, checked against its salt and removed by
 * LoadFromUserCert.
 */
namespace AdminStudio.Public.Session
{
    using System;
    using System.Collections;
    using AdminStudio.Public;
    using AdminStudio.Data;
    using AdminStudio.Trace;
    using AdminStudio.Public.WorkflowManager.Exceptions;
    using AMSBusinessLayer;
    using System.Collections.Generic;
    using System.Web;
    using System.Configuration;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Runtime.Serialization;


	/// <summary>
	/// AesSession.
	/// Tracks a user session and connection to the database.
	/// </summary>
	[Serializable()]
    public sealed class AesSession
	{
		#region Members

		/// <summary>
		/// Set by each constructor; every database call made by the properties and the
		/// authentication path goes through this provider.
		/// </summary>
		private DBProvider _provider;
		private string _personId;
        /// <summary>
        /// Only AuthenticateUser assigns these two ids, so sessions built by LoadFromWebSession or
        /// LoadFromUserCert leave both null.
        /// </summary>
        private string _personCompanyId;
        private string _personServicerCompanyId;


        /// <summary>
        /// Used as the plain text that Encryptor hashes when certificates are created and checked,
        /// so changing it makes every stored certificate fail the hash comparison in
        /// LoadFromUserCert.
        /// </summary>
        private static string AES_SEED = "AES_SEED_PLACEHOLDER";
        /// <summary>
        /// File name inside the machine isolated store for this assembly; LoadCertificates reads it
        /// and WriteCertificateToStorage rewrites it whole.
        /// </summary>
        private static string STORAGE_FILE = "AesSession.dat";

		/// <summary>
		/// Static, so tokens issued by any session in the application domain are seen by all of
		/// them; every access is wrapped in lock (Tokens) because requests run on several threads.
		/// </summary>
		private static ArrayList Tokens = new ArrayList();
        /// <summary>
        /// Maps certificate key to certificate. LoadCertificates swaps in a new dictionary, so code
        /// reads and writes it only under _certLock rather than locking the dictionary object
        /// itself.
        /// </summary>
        private static Dictionary<string, Public.Security.UserCertificate> _UserCerts = new Dictionary<string, Public.Security.UserCertificate>();
        private static readonly object _certLock = new object();

        /// <summary>
        /// Stays null after either public constructor until AuthenticateUser succeeds, so
        /// ValidateAuthentication throws before that.
        /// </summary>
        private string securityToken = null;

        private string _fileshareRoot = string.Empty;
        private string _aesIP = string.Empty;
        private string _fnmpServer = string.Empty;

		#endregion

		#region Properties
        internal DBProvider Provider
		{
			get
			{
				return _provider;
			}
		}

        internal string PersonId
		{
			get
			{
				return _personId;
			}
		}

        /// <summary>
        /// CompanyID of who logged into AES.  This could be the Service Provider 
        /// or an enterprise, so this currently would not be appropriate for
        /// needs of the Service Provider. 
        /// </summary>
        internal string PersonCompanyId
        {
            get
            {
                return _personCompanyId;
            }
        }

        /// <summary>
        /// Service Provider's CompanyId.  This is always the Service Provider,
        /// so any actions that need to crawl all sources should use this. 
        /// </summary>
        internal string PersonServicerCompanyId
        {
            get
            {
                return _personServicerCompanyId;
            }
        }

        internal static string AesSeed
        {
            get
            {
                return AES_SEED;
            }
        }

        public string FileShareRoot
        {
            get
            {
                return _fileshareRoot;
            }
            set
            {
                _fileshareRoot = value;
                // Appends a trailing backslash so callers can concatenate file names, e.g.
                // \\srv\share becomes \\srv\share\; an empty value stays empty.
                if (_fileshareRoot.Length > 0 && !_fileshareRoot.EndsWith("\\"))
                {
                    _fileshareRoot += "\\";
                }
            }
        }

        /// <summary>
        /// Returns the Call Back Web Service to be used for notifications form AdmStd and/or MLI
        /// </summary>
        internal string CallBackWS
        {
            get
            {
                // Built from AESUrl, so it throws the same exception when no URL was set; a URL
                // "X/" yields "X/AMSInterface/AMSInterface.asmx".
                return string.Format("{0}AMSInterface/AMSInterface.asmx", AESUrl);
            }
        }

        public string AESUrl
        {
            get
            {
                if (_aesIP.Length == 0 || _aesIP == null)
                {
                    throw new BaseException("Empty AES Url");
                }
                return _aesIP;
            }
            set
            {
                _aesIP = value;
                // Same trailing-separator rule as FileShareRoot, with a forward slash.
                if (_aesIP.Length > 0 && !_aesIP.EndsWith("/"))
                {
                    _aesIP += "/";
                }
            }
        }

        public string FnmpServer
        {
            get
            {
                // The getter resets the field to "localhost" and then to the FNMPServer app
                // setting when one exists, so a value given to the setter is not what the getter
                // returns.
                _fnmpServer = "localhost";
                if (ConfigurationManager.AppSettings["FNMPServer"] != null)
                {
                    _fnmpServer = ConfigurationManager.AppSettings["FNMPServer"];
                }
                return _fnmpServer;
            }
            set
            {
                _fnmpServer = value;
            }
        }

        
        public string SystemUsername
        {
            get
            {
                // Each of these three properties constructs its own SystemUser from the provider,
                // so reading all three builds three separate objects.
                return new SystemUser(Provider).UserName;
            }
        }

        public string SystemUserDomain
        {
            get
            {
                return new SystemUser(Provider).Domain;
            }
        }

        public string SystemUserPassword
        {
            get
            {
                return new SystemUser(Provider).Password;
            }
        }


		#endregion

        private AesSession()
        {}

		/// <summary>
		/// Used when Authentication will be called later in the session creation process.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="provider"></param>
		public AesSession(string connection, string provider)
		{
            // Only the Oracle client name is rejected, compared ignoring case; any other name is
            // accepted, and the provider below is always built for System.Data.SqlClient.
            if (string.Compare(provider, "System.Data.OracleClient", true) == 0)
                throw new BaseException(StringResources.ERR_ORACLE_NOT_SUPPORTED);

            _provider = (DBProvider)DbProviderFactory.Create(connection, "System.Data.SqlClient", WebTrace.Instance);
            if (this._provider == null)
                throw new BaseException(StringResources.ERR_NULL_PROVIDER);

            // Opening and closing once proves the connection string works; any failure surfaces as
            // ERR_DB_OPEN with the original exception as inner exception.
            try
            {
                _provider.GetConnection().Open();
                _provider.GetConnection().Close();
            }
            catch (Exception ex)
            {
                throw new BaseException(StringResources.ERR_DB_OPEN, ex);
            }
		}

		/// <summary>
		/// Used when Authentication has already been completed.
		/// </summary>
        /// <param name="connection"></param>
        public AesSession(string connection)
		{
            // Same as the other public constructor without the provider-name check; the session is
            // still unauthenticated afterwards.
            _provider = (DBProvider)DbProviderFactory.Create(connection, "System.Data.SqlClient", WebTrace.Instance);
            if (this._provider == null)
                throw new BaseException(StringResources.ERR_NULL_PROVIDER);

            try
            {
                _provider.GetConnection().Open();
                _provider.GetConnection().Close();
            }
            catch (Exception ex)
            {
                throw new BaseException(StringResources.ERR_DB_OPEN, ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="PersonID"></param>
        private AesSession(DBProvider provider, string PersonID)
        {
            // Callers pass a provider read from session state, which is null when "DbProvider" is
            // missing or not a DBProvider, so that case ends here.
            if (provider == null)
                throw new BaseException(StringResources.ERR_NULL_PROVIDER);

            _provider = provider;
            _personId = PersonID;

            try
            {
                _provider.GetConnection().Open();
                _provider.GetConnection().Close();

                // The token is the GUID's 32 hex digits with separators stripped; adding it to the
                // shared list lets ValidateAuthentication accept this session without calling
                // AuthenticateUser.
                string sToken = Guid.NewGuid().ToString();
                sToken = sToken.Replace("-", "");
                sToken = sToken.Replace("{", "");
                sToken = sToken.Replace("}", "");
                lock (Tokens)
                    Tokens.Add(sToken);
                securityToken = sToken;

                // For now, just for safe measure try to get it from the config file.. 
                // WS might become stale in cases where the worklfow server is moved...
                string s = ConfigurationManager.AppSettings.Get("AMSWebServer");
                // The AMSWebServer app setting wins; otherwise the physical path of the
                // application root from the current HTTP context is used. Any failure in this
                // block, including a missing HttpContext, is reported as ERR_DB_OPEN.
                if (string.IsNullOrEmpty(s))
                    s = HttpContext.Current.Server.MapPath("~");
                if (!s.EndsWith("/"))
                    s += "/";
                AESUrl = s;

                // FileShareRoot keeps its empty default unless the setting exists.
                if (ConfigurationManager.AppSettings["FileShareRoot"]!=null)
                {
                    FileShareRoot = ConfigurationManager.AppSettings["FileShareRoot"];
                }

            }
            catch (Exception ex)
            {
                throw new BaseException(StringResources.ERR_DB_OPEN, ex);
            }
            _personId = PersonID;
        }

        /// <summary>
        /// Returns a valid session object by using the Web Session variable if available.
        /// </summary>
        /// <returns></returns>
        public static AesSession LoadFromWebSession()
        {
            AesSession aesSession = null;

            // Both overloads need a live HTTP context and throw otherwise; this one takes the
            // person from session key "PersonID" and rejects null or whitespace.
            if(HttpContext.Current != null)
            {
                DBProvider ssp = HttpContext.Current.Session["DbProvider"] as DBProvider;

                string personId = HttpContext.Current.Session["PersonID"] as string;

                if (personId == null || personId.Trim().Length == 0)
                    throw new Public.WorkflowManager.Exceptions.BaseException("No Valid Web Session found.");


                // The private constructor issues a fresh token, so each call adds another entry to
                // Tokens.
                aesSession = new AesSession(ssp, personId);

            }
            else
            {
                throw new Public.WorkflowManager.Exceptions.BaseException("No Web Session found.");
            }

            return aesSession;
        }

        /// <summary>
        /// Loads a AesSession based on the given personID.
        /// </summary>
        /// <returns></returns>
        public static AesSession LoadFromWebSession(string personID)
        {
            AesSession aesSession = null;

            if (HttpContext.Current != null)
            {
                DBProvider ssp = HttpContext.Current.Session["DbProvider"] as DBProvider;

                // Unlike the parameterless overload, the person id comes from the caller and is
                // not compared with the web session.
                if (string.IsNullOrEmpty(personID) )
                    throw new Public.WorkflowManager.Exceptions.BaseException("No Valid Web Session found.");


                aesSession = new AesSession(ssp, personID);

            }
            else
            {
                throw new Public.WorkflowManager.Exceptions.BaseException("No Web Session found.");
            }

            return aesSession;
        }


        public static AesSession LoadFromUserCert(string Certificate, string salt)
        {
            AesSession aesSession = null;

            try
            {
                // Reloads the dictionary from storage first, so a certificate written by another
                // process sharing the machine store can be found; if the file is missing or
                // unreadable the current dictionary is kept.
                LoadCertificates();

                AdminStudio.Public.Security.Encryptor encryptor = new Public.Security.Encryptor();

                // Recomputes the salted hash of AES_SEED with the given salt and compares it to
                // the certificate ignoring case, so a certificate passes only with the salt
                // GenerateClientCertificate returned for it. A null or blank salt makes
                // HashPasswordEx return null, Equals then throws, and the catch below turns that
                // into BaseException.
                if (!encryptor.HashPasswordEx(AES_SEED, salt).Equals(Certificate, StringComparison.CurrentCultureIgnoreCase))
                    return aesSession;

                Public.Security.UserCertificate userCertificate;
                // The indexer throws when the key is absent, which also lands in the catch below
                // instead of returning null.
                lock (_certLock)
                    userCertificate = _UserCerts[Certificate];

                if (userCertificate == null)
                    return aesSession;

                if (HttpContext.Current != null)
                {
                    DBProvider ssp = HttpContext.Current.Session["DbProvider"] as DBProvider;

                    string personId = userCertificate.PersonID;
                    // Storing the person in the web session lets later LoadFromWebSession calls in
                    // the same session pick it up.
                    HttpContext.Current.Session["PersonID"] = personId;

                    aesSession = new AesSession(ssp, personId);

                    // Removing the entry and rewriting the file makes each certificate usable
                    // once.
                    lock (_certLock)
                        _UserCerts.Remove(Certificate);
                    aesSession.WriteCertificateToStorage();
                }
                else
                {
                    throw new Public.WorkflowManager.Exceptions.BaseException("No Web Session found.");
                }
            }
            catch
            {
                // Every failure, including the "No Web Session found." exception thrown above, is
                // replaced by this single message.
                throw new Public.WorkflowManager.Exceptions.BaseException("Failed to initialize AesSession from the provided Certificate.");
            }

            return aesSession;

        }


        /// <summary>
        /// Function used to validate if user is logged or not.
        /// </summary>
        public void ValidateAuthentication()
        {
            bool found;
            // securityToken is null for an unauthenticated session and null is never added to
            // Tokens, so the lookup fails.
            lock (Tokens)
                found = Tokens.Contains(securityToken);
            if(!found)
                throw new UnauthorizedAccessException(StringResources.ERR_INVALID_SECURITY_TOKEN);
        }

        /// <summary>
        /// Authenticates user with User Name and Password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool AuthenticateUser(string userName, string password)
        {
            AdminStudio.Public.Security.Encryptor encyrptor = new AdminStudio.Public.Security.Encryptor();

            string salt = null;
            // A fresh random salt is made and the salted double SHA-1 hash is passed on with it; a
            // null password gives a null hash and leaves the salt null.
            string encodedPassword = encyrptor.HashPassword(password, ref salt);

            return AuthenticateUser(userName, encodedPassword, salt);
        }

        /// <summary>
        /// AuthenticateUser
        /// </summary>
        /// Authenticate (Username, Password) pair
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="sha_Seed"></param>
        /// <returns>True if the user was authenticated</returns>
        public bool AuthenticateUser(string userName, string password, string sha_Seed)
        {
            // Without single sign-on an empty user name is rejected at once; with it, the name
            // passed in is replaced by one read from the request.
            if (!IsSingleSignOnRequest() && userName.Length == 0)
                return false;

            EUserType eUserType;
            if (IsSingleSignOnRequest())
            {
                // Single Sign On is now only supported on Windows Authenticated
                // Users defined within AES. 
                eUserType = EUserType.WindowsUser;

                // The NTLogon header is used first, then the LOGON_USER server variable when the
                // header is null or empty.
                userName = HttpContext.Current.Request.Headers["NTLogon"];
                if (string.IsNullOrEmpty(userName))
                    userName = HttpContext.Current.Request.ServerVariables["LOGON_USER"].ToString();
            }
            else
            {
                eUserType = EUserType.AESUser;
            }

            // The same password value fills two arguments; how they and sha_Seed are used is up to
            // the object the factory returns.
            IAuthenticateUser authenUser = AuthenticateFactory.GetAuthenticationObject(Provider, userName, eUserType, password, password, sha_Seed, null);
            if (authenUser != null && authenUser.Authenticate())
            {
                Person pMe = authenUser.GetUser();
                if (pMe != null)
                {
                    // The token is issued and the person recorded only after both Authenticate and
                    // GetUser succeed.
                    AddToken(pMe.PersonID);

                    _personCompanyId = pMe.CompanyID;

                    // Get the Servicer Company ID, whether it's the logged person or their Company's parent ID. 
                    Company company = new Company(_provider, pMe.CompanyID);
                    // A service company is its own servicer; any other company takes its
                    // ServicerCompanyID, which is the id the project listings in
                    // WorkflowManagerIntegration query with.
                    if (company != null)
                    {
                        if (company.IsServiceCompany)
                        {
                            _personServicerCompanyId = _personCompanyId;
                        }
                        else
                        {
                            _personServicerCompanyId = company.ServicerCompanyID;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        private bool IsSingleSignOnRequest()
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
                return false;

            // A present NTLogon header counts even when empty, while LOGON_USER must be non-empty;
            // an empty header with an empty LOGON_USER still returns true, and AuthenticateUser
            // then ends up with an empty user name.
            object obj = HttpContext.Current.Request.Headers["NTLogon"];
            if (obj != null)
                return true;

            obj = HttpContext.Current.Request.ServerVariables["LOGON_USER"];
            if (obj != null && obj.ToString().Length > 0)
                return true;

            return false;
        }

        /// <summary>
        /// GenerateCertificate
        /// </summary>
        /// <param name="saltUsed"></param>
        /// <returns></returns>
        internal string GenerateClientCertificate(ref string saltUsed)
        {
            string sKey = string.Empty;
            
            try
            {
                AdminStudio.Public.Security.Encryptor encyrptor = new AdminStudio.Public.Security.Encryptor();

                // HashPassword picks a new salt and returns it through saltUsed; the caller must
                // give that salt back with the key to LoadFromUserCert.
                sKey = encyrptor.HashPassword(AesSeed, ref saltUsed);

                Public.Security.UserCertificate uCert = new Public.Security.UserCertificate(sKey, _personId);
                // Add throws on a duplicate key; that and any other failure is swallowed by the
                // empty catch, and the method returns whatever sKey holds, empty if hashing
                // failed.
                lock (_certLock)
                    _UserCerts.Add(sKey, uCert);

                WriteCertificateToStorage();

            }
            catch
            {
            }

            return sKey;
        }


        #region json privates

        private static void LoadCertificates()
        {
            // Machine-scoped store for this assembly, so every process and user on the machine
            // running it shares the one file.
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetMachineStoreForAssembly();

            Stream stream = null;
            try
            {
                stream = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Open, FileAccess.Read, storageFile);
                if (stream == null)
                    return;

                DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, Public.Security.UserCertificate>));
                // The deserialized dictionary replaces the shared one wholesale, dropping any
                // in-memory entries not yet written.
                Dictionary<string, Public.Security.UserCertificate> loaded = (Dictionary<string, Public.Security.UserCertificate>)serializer.ReadObject(stream);
                lock (_certLock)
                    _UserCerts = loaded;
            }
            catch
            {
                // A missing file makes the stream constructor throw, which lands here and leaves
                // _UserCerts unchanged.
                return;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

        }

        private void WriteCertificateToStorage()
        {
            IsolatedStorageFile storageFile = IsolatedStorageFile.GetMachineStoreForAssembly();

            Stream stream = null;
            try
            {
                // FileMode.Create truncates an existing file, so the whole dictionary is rewritten
                // each time; write errors are ignored.
                stream = new IsolatedStorageFileStream(STORAGE_FILE, FileMode.Create, FileAccess.Write, storageFile);

                DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, Public.Security.UserCertificate>));
                // Serializing under the lock stops another thread from changing or replacing the
                // dictionary mid-write.
                lock (_certLock)
                    serializer.WriteObject(stream, _UserCerts);
            }
            catch
            {
                return;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// AddToken
        /// Adds a random generated token and stores it as the session's security token.
        /// </summary>
        private void AddToken(string PersonID)
        {
            // Same token format as the private constructor; for sessions built by a public
            // constructor this is the only place a token is issued.
            string sToken = Guid.NewGuid().ToString();
            sToken = sToken.Replace("-", "");
            sToken = sToken.Replace("{", "");
            sToken = sToken.Replace("}", "");
            lock (Tokens)
                Tokens.Add(sToken);
            securityToken = sToken;

            _personId = PersonID;
        }
        #endregion


	}

}
