/*
 * Pushes software package definitions kept in the AMS_SMS* database tables into a Configuration
 * Manager site over WMI, and reads site, package, collection and status data back for display. A
 * write runs in a fixed chain: package entry, then access accounts, distribution points, programs
 * and advertisements. The package step supplies the server-assigned PackageID that every later
 * step stamps on its objects. Methods share one lazily opened ManagementScope, per-instance name
 * caches and an error text that is only ever appended to. Nearly every method impersonates the
 * configured account when the site server is the local machine and undoes that in finally, and
 * most return an empty, null or false result after logging rather than throwing.
 */
using System;
using System.Management;
using System.Data;
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.IO;
using AdminStudio.Trace;
using AdminStudio.Data;
 
namespace AdminStudio.SMS
{
	public class SMSConfigure
	{
		/// <summary>
		/// The single WMI scope used by every query and Put. Connect creates it on first use and
		/// reuses it while IsConnected is true. The Configure helpers never call Connect
		/// themselves, so they depend on an earlier call having opened it.
		/// </summary>
		ManagementScope		m_oConnection = null; 
		string				m_sSiteServer = "";
		string				m_sSiteCode;
		string				m_sUserName; 
		string				m_sPassword;
		/// <summary>
		/// Gets one line ending in CRLF per failure. Nothing in this class clears it, so
		/// GetErrorMessage returns every failure recorded since the instance was built.
		/// </summary>
		string				m_sErrorMessage;
		string				m_DomainName;
		string				m_UserName;
		string				m_sSiteName;
		WebTrace			m_traceObj;
		/// <summary>
		/// Chooses between the Oracle and the other SQL syntax in the PDF import methods, and is
		/// validated by GetDBProvider. The five-argument and parameterless constructors leave it at
		/// the enum default until SetDataSrcType is called.
		/// </summary>
		DBEntityBase.enDataSourceType m_dsType;

		/// <summary>
		/// Per-instance caches keyed by PackageID, site code and collection ID. Failed lookups are
		/// stored as empty strings too, and no code removes entries, so a value found once is
		/// reused for the life of this object.
		/// </summary>
		Hashtable			m_hashtblPackageNameCache		= new Hashtable( 20 );
		Hashtable			m_hashtblSiteNameCache			= new Hashtable( 10 );
		Hashtable			m_hashtblCollNameCache			= new Hashtable( 100 );

		public SMSConfigure(string strServerName, string strSiteCode, string strUserName, string strPassword, TraceLog traceObj) 
		{
			m_sSiteServer = strServerName;
			m_sSiteCode = strSiteCode;
			m_sUserName = strUserName;
			m_sPassword = strPassword;

			// Example: " DOM\svc " is trimmed to "DOM\svc", giving domain "DOM" and user "svc".
			// m_sUserName keeps the untrimmed original.
			m_DomainName = GetDomainName(strUserName.Trim());
			m_UserName = GetUserName(strUserName.Trim());
			
			m_traceObj = (WebTrace)traceObj;
		}

		/// <summary>
		/// Same as the other constructor, plus the data source type that GetDBProvider validates.
		/// Without this constructor or a later SetDataSrcType call, m_dsType keeps the enum
		/// default, which GetDBProvider may reject.
		/// </summary>
		public SMSConfigure(string strServerName, string strSiteCode, string strUserName, string strPassword, TraceLog traceObj, DBEntityBase.enDataSourceType dsType) 
		{
			m_sSiteServer = strServerName;
			m_sSiteCode = strSiteCode;
			m_sUserName = strUserName;
			m_sPassword = strPassword;

			m_DomainName = GetDomainName(strUserName.Trim());
			m_UserName = GetUserName(strUserName.Trim());
			
			m_traceObj = (WebTrace)traceObj;
			m_dsType = dsType;
		}

		/// <summary>
		/// Lets an instance built without a data source type supply one before any call that needs
		/// the database provider.
		/// </summary>
		public void SetDataSrcType( DBEntityBase.enDataSourceType dsType )
		{
			m_dsType = dsType;
		}

		/// <summary>
		/// Leaves the site code, credentials and trace object null. ValidateServerInfo would throw
		/// NullReferenceException on this instance, while pure string helpers such as
		/// GetDateInSMSDisplayFormat need none of these fields.
		/// </summary>
		public SMSConfigure() {}

		public string GetErrorMessage()
		{
			return m_sErrorMessage;
		}

		/// <summary>
		/// Escapes a value for a quoted WQL string literal. Backslashes are doubled first, then
		/// single and double quotes get a backslash, so the added backslashes are not doubled
		/// again. Example: a\b'c becomes a\\b\'c. Convert.ToString turns a null value into an empty
		/// string.
		/// </summary>
		private static string EscapeWql( object value )
		{
			return Convert.ToString( value ).Replace( "\\", "\\\\" ).Replace( "'", "\\'" ).Replace( "\"", "\\\"" );
		}

		/// <summary>
		/// Doubles single quotes for a SQL string literal, e.g. it's becomes it''s. Used for values
		/// written back into the AMS tables.
		/// </summary>
		private static string EscapeSql( object value )
		{
			return Convert.ToString( value ).Replace( "'", "''" );
		}

		/// <summary>
		/// Returns true when DNS resolves the site server and this machine to the same host name,
		/// meaning the site server is local. Callers then impersonate the stored account, and
		/// Connect sends no explicit credentials because WMI refuses a user name and password on a
		/// local connection. A name DNS cannot resolve throws, and the calling method's catch
		/// handles it.
		/// </summary>
		private bool CheckDomain()
		{
			System.Net.IPHostEntry serverHostEntry = System.Net.Dns.GetHostEntry( m_sSiteServer );
			System.Net.IPHostEntry clientHostEntry = System.Net.Dns.GetHostEntry( System.Net.Dns.GetHostName() );
			if (serverHostEntry.HostName == clientHostEntry.HostName)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the trimmed text before the first backslash. For a name with no backslash this
		/// is the whole name.
		/// </summary>
		private string GetDomainName( string name )
		{
			char[] c1 = "\\".ToCharArray();
			return name.Split(c1)[0].Trim();
		}

		/// <summary>
		/// Returns the trimmed text after the first backslash (up to any second one). It needs at
		/// least one backslash, otherwise index 1 is out of range.
		/// </summary>
		private string GetUserName( string name )
		{
			char[] c1 = "\\".ToCharArray();
			return name.Split(c1)[1].Trim();
		}

		/// <summary>
		/// Creates a new Configuration Manager package from the AMS rows for nPackageID, with every
		/// Put using CreateOnly. The steps run in order and stop at the first failure, appending a
		/// line to the error text. Objects already created on the server by earlier steps are left
		/// in place. This method does not impersonate itself, but each Configure helper does.
		/// </summary>
		public bool CreatePackage(int nPackageID)
		{
			try
			{
				if( m_traceObj != null )
				 m_traceObj.LogVerbose("Entered in CreatePackage() of SMSConfigure.cs");

				
				// Order matters: the provider and the server fields are checked before Connect
				// opens the shared scope that every Configure helper uses.
				DBProvider dbProvider = GetDBProvider();
				if( dbProvider == null )
					return false;
		
				if( ValidateServerInfo() == false )
					return false;

				if( Connect() == false )
					return false;

				// Filled through ref by ConfigurePackageEntry with the ID the server assigns. It
				// stays empty if the write-back to AMS_SMSPackageProperties does not update
				// exactly one row, and the later steps then run with an empty package ID.
				string strSMSPackageID ="";
				PutOptions putopt = new PutOptions();
				putopt.Type= PutType.CreateOnly;

				if( ConfigurePackageEntry(nPackageID, dbProvider,ref strSMSPackageID, null, putopt, false) == false )
				{
					m_sErrorMessage +="Error in creating Configuration Manager Package\r\n";
					return false;
				}
				
				if( ConfigureAccessAccounts(nPackageID, dbProvider, strSMSPackageID, putopt) == false )
				{
					m_sErrorMessage +="Error in creating Configuration Manager Access Accounts\r\n";
					return false;
				}
				
				if( ConfigureDistributionPoints(nPackageID, dbProvider, strSMSPackageID, putopt) == false )
				{
					m_sErrorMessage +="Error in creating Configuration Manager Distribution Points\r\n";
					return false;
				}
				
				if( ConfigurePrograms(nPackageID, dbProvider, strSMSPackageID ,putopt) == false )
				{
					m_sErrorMessage +="Error in creating Configuration Manager Programs\r\n";
					return false;
				}

				if( ConfigureAdvertisements(nPackageID, dbProvider, strSMSPackageID, putopt) == false )
				{
					m_sErrorMessage +="Error in creating Configuration Manager Advertisements\r\n";
					return false;
				}
								
				return true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception:{0} in CreatePackage() of SMSConfigure.cs", e.Message ) );
			}
			
			return false;
		}

		/// <summary>
		/// Removes the server-side advertisements and package for an AMS package, looked up by its
		/// internal ID. Only server objects are deleted; the AMS rows stay. Failures are logged and
		/// not reported to the caller.
		/// </summary>
		public void DeletePackage(int nPackageInternalID )
		{
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in DeletePackage() of SMSConfigure.cs");

				if( Connect() == false )
					return;

				// The connection string for SMSHelper comes from the web session, so this method
				// needs an active request with a session. Outside one, HttpContext.Current is null
				// and the exception is only logged.
				string strConnnectionString = HttpContext.Current.Session["ConnectionString"].ToString();
				SMSHelper smsHelperObj = new SMSHelper(m_traceObj, m_dsType, strConnnectionString);
				string strSMSPackageID = smsHelperObj.GetSMSPackageID( nPackageInternalID );

				//Delete the advertisements created in Configuration Manager with PackageID of this package.
				//These may not be deleted when package in Configuration Manager is deleted!
				DBProvider dbProvider = GetDBProvider();
				
				string strSelectSQLText = string.Format( "SELECT SMSAdvtID FROM AMS_SMSAdvertisements WHERE PackageInternalID_={0}", nPackageInternalID);

				DataSet dsAdvtIcons =  dbProvider.ExecuteDataset(CommandType.Text, strSelectSQLText );

				// For each AMS advertisement row with a non-empty SMSAdvtID, the query selects
				// every SMS_Advertisement of the package and deletes the last one returned. Each
				// qualifying row therefore removes at most one server advertisement, so N such
				// rows remove up to N.
				if( dsAdvtIcons != null && dsAdvtIcons.Tables[0] != null && dsAdvtIcons.Tables[0].Rows.Count > 0 )
				{
					foreach (DataRow r1 in dsAdvtIcons.Tables[0].Rows)
					{
						if(r1["SMSAdvtID"].ToString().Length > 0)
						{
							strSelectSQLText = string.Format("SELECT * FROM SMS_Advertisement WHERE PackageID ='{0}'", EscapeWql(strSMSPackageID));
							
							ManagementObject objAdvert  = null;
							ManagementObjectSearcher ObjAdvertSearch = new ManagementObjectSearcher( strSelectSQLText ); 
							ObjAdvertSearch.Scope = m_oConnection;
							foreach (ManagementObject objAdvertValue in ObjAdvertSearch.Get())
							{
								objAdvert  = (ManagementObject)objAdvertValue;
							}
							if (objAdvert != null)
							{
								objAdvert.Delete();
							}
						}
					}
				}

				// An empty ID means no server package is known, so the lookup is skipped. The
				// foreach keeps only the last match, and only that object is deleted.
				if (strSMSPackageID.Length>0)
				{
					strSelectSQLText = string.Format("SELECT * FROM SMS_Package WHERE PackageID='{0}'", EscapeWql(strSMSPackageID) );

					ManagementObject objPackage  = null;
					ManagementObjectSearcher ObjPackageSearch = new ManagementObjectSearcher( strSelectSQLText ); 
					ObjPackageSearch.Scope = m_oConnection;
					foreach (ManagementObject objPackageValue in ObjPackageSearch.Get())
					{
						objPackage  = (ManagementObject)objPackageValue;
					}
					if (objPackage != null)
					{
						objPackage.Delete();
					}
				}
				return;
			}
			catch( Exception e )
			{

				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in DeletePackage() of SMSConfigure.cs for PackageInternalID:{1}", e.Message, nPackageInternalID ) );
				return;
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}
		}

		/// <summary>
		/// Brings an existing server package in line with the AMS rows using UpdateOnly puts. Child
		/// rows flagged IsDeleted are removed from the server and the table; the others are
		/// updated, or created when missing, and get IsDirty cleared. Returns false without
		/// changing anything when the AMS row has no SMSPackageID or the server has no matching
		/// SMS_Package. bPkgRefreshSrc is passed through so the package step can ask the server to
		/// refresh the package source.
		/// </summary>
		public bool ModifyPackage( int nPackageInternalID, bool bPkgRefreshSrc )
		{
			bool bRetVal = false;
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyPackage() of SMSConfigure.cs");

				DBProvider dbProvider = GetDBProvider();
				if( dbProvider == null )
					return false;

				if( ValidateServerInfo() == false )
					return false;

				if( Connect() == false )
					return false;

				PutOptions putopt = new PutOptions();
				putopt.Type= PutType.UpdateOnly;
			
				
				string strConnnectionString = HttpContext.Current.Session["ConnectionString"].ToString();
				SMSHelper smsHelperObj = new SMSHelper(m_traceObj, m_dsType, strConnnectionString);
				
				string strSMSPackageID = smsHelperObj.GetSMSPackageID( nPackageInternalID );
				
				if( strSMSPackageID.Length > 0 )
				{	
					string strSQLSelect = string.Format("SELECT * FROM SMS_Package WHERE PackageID='{0}'", EscapeWql(strSMSPackageID) );
					ManagementObject ObjPkgInst = null;
					ManagementObjectSearcher objOMS = new ManagementObjectSearcher( strSQLSelect ); 
					objOMS.Scope = m_oConnection;
					foreach (ManagementObject objInst in objOMS.Get())
					{
						ObjPkgInst =(ManagementObject)objInst;
					}
					if( ObjPkgInst != null )
					{
						// Each later step is called before && bConfigured is evaluated, so every
						// step runs even after an earlier one failed, and the result is true only
						// if all five succeeded. Swapping the operands would let one failure skip
						// the remaining steps.
						bool bConfigured = ConfigurePackageEntry(nPackageInternalID, dbProvider,ref strSMSPackageID, ObjPkgInst, putopt, bPkgRefreshSrc);

						bConfigured = ConfigureAccessAccounts(nPackageInternalID, dbProvider, strSMSPackageID,  putopt ) && bConfigured;

						bConfigured = ConfigureDistributionPoints(nPackageInternalID, dbProvider, strSMSPackageID,  putopt) && bConfigured;

						bConfigured = ConfigurePrograms(nPackageInternalID, dbProvider, strSMSPackageID,  putopt) && bConfigured;
				
						bConfigured = ConfigureAdvertisements( nPackageInternalID, dbProvider, strSMSPackageID, putopt ) && bConfigured;
						
						bRetVal = bConfigured;
					}
					else
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format( "Unable to get the ManagementObject for Configuration Manager PackageID:'{0}' in ModifyPackage() of SMSConfigure.cs", strSMSPackageID ) );
					}
				}
				else
				{
					if( m_traceObj != null )
						m_traceObj.LogError( string.Format( "Unable to get the [SMSPackageID] value for [PackageInternalID]:{0} from [AMS_SMSPackageProperties]() table in ModifyPackage() of SMSConfigure.cs", nPackageInternalID ) );
				}
			}
			catch( Exception e )
			{

				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyPackage() of SMSConfigure.cs", e.Message ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		private bool ModifyPackageProperties( int nPackageInternalID, DBProvider dbProvider, ref string strSMSPackageID )
		{
			bool bRetVal = false;
			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyPackageProperties() of SMSConfigure.cs");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyPackageProperties() of SMSConfigure.cs", e.Message ) );
			}
			return bRetVal;
		}

		private bool ModifyAccessAccountProperties( int nPackageInternalID, DBProvider dbProvider, string strSMSPackageID)
		{
			bool bRetVal = false;
			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyAccessAccountProperties() of SMSConfigure.cs");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyAccessAccountProperties() of SMSConfigure.cs", e.Message ) );
			}
			return bRetVal;
		}

		private bool ModifyAdvertisementProperties( int nPackageInternalID, DBProvider dbProvider, string strSMSPackageID )
		{
			bool bRetVal = false;
			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyAdvertisementProperties() of SMSConfigure.cs");
				
				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyAdvertisementProperties() of SMSConfigure.cs", e.Message ) );
			}	
			return bRetVal;
		}

		private bool ModifyProgramsProperties( int nPackageInternalID, DBProvider dbProvider, string strSMSPackageID )
		{
			bool bRetVal = false;
			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyProgramsProperties() of SMSConfigure.cs");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyProgramsProperties() of SMSConfigure.cs", e.Message ) );
			}
			return bRetVal;
		}

		private bool ModifyDistributionProperties( int nPackageInternalID, DBProvider dbProvider, string strSMSPackageID )
		{
			bool bRetVal = false;
			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ModifyDistributionProperties() of SMSConfigure.cs");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ModifyDistributionProperties() of SMSConfigure.cs", e.Message ) );
			}
			return bRetVal;
		}

		/// <summary>
		/// Fills an SMS_Package instance from the AMS_SMSPackageProperties row for nPackageID and
		/// puts it. On create, the instance is a fresh one of the class; on update, it is the
		/// object ModifyPackage found. After Put, the object is re-read through the returned path
		/// to get the server-assigned PackageID, which is written back to the AMS row and returned
		/// through strSMSPackagID. The result is true unless an exception reaches the outer catch,
		/// including when the query does not return exactly one row and nothing is put.
		/// </summary>
		private bool ConfigurePackageEntry(int nPackageID, DBProvider dbProvider,ref string strSMSPackagID, ManagementObject oPkgInst, PutOptions putopt, bool bPkgRefreshSrc)
		{
			bool		bRetVal = false;
			bool impersonate_success = false;

   		    if(m_traceObj != null)
				m_traceObj.LogInfo("Process entered in SMSConfigure.cs ConfigurePackageEntry() function");

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ConfigurePackageEntry() of SMSConfigure.cs");

				// A new instance is created only for CreateOnly; ModifyPackage always passes the
				// instance it found.
				if (oPkgInst == null && putopt.Type == PutType.CreateOnly)
				{
					ManagementClass class1 = new ManagementClass("SMS_Package");
					class1.Scope = m_oConnection;
					oPkgInst = class1.CreateInstance();
				}

				string strSQLSelect = string.Format("SELECT * FROM AMS_SMSPackageProperties WHERE PackageInternalID={0}", nPackageID);
				object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  

				if(ob != null)
				{
					if( m_traceObj != null )
						m_traceObj.LogInfo("Process got not null DataSet ConfigurePackageEntry() function in SMSConfigure.cs");

					DataSet ds1 = (DataSet)ob;
					if(ds1.Tables[0] != null)
					{
						if(ds1.Tables[0].Rows.Count == 1)
						{
							DataRow dRow = ds1.Tables[0].Rows[0];

							oPkgInst.SetPropertyValue( "Description", dRow["Description"].ToString() );

							// These three properties are written only when the row enables forced
							// disconnect. Otherwise the instance keeps its current values for all
							// three.
							bool bForceDisconnect = Convert.ToBoolean(dRow["ForcedDisconnectEnabled"]);
							if(bForceDisconnect == true)
							{
								oPkgInst.SetPropertyValue("ForcedDisconnectEnabled", bForceDisconnect);
								oPkgInst.SetPropertyValue("ForcedDisconnectDelay", Convert.ToInt32(dRow["ForcedDisconnectDelay"]));
								oPkgInst.SetPropertyValue("ForcedDisconnectNumRetries", Convert.ToInt32(dRow["ForcedDisconnectNumRetries"]));
							}
						
							//Needed for all package icons
							oPkgInst.SetPropertyValue("Language", dRow["Language"].ToString());
							oPkgInst.SetPropertyValue("Manufacturer", dRow["Manufacturer"].ToString());
						
							//Needed for MIF packages since all MIF package fields are readonly
							int n = (int)Math.Pow(2, 29);
							if( Convert.ToInt32(dRow["PkgFlags"]) == n )
							{
								oPkgInst.SetPropertyValue("PkgFlags", n);
								oPkgInst.SetPropertyValue("MIFFilename", dRow["MIFFilename"].ToString());
								oPkgInst.SetPropertyValue("MIFName", dRow["MIFName"].ToString());
								oPkgInst.SetPropertyValue("MIFPublisher", dRow["MIFPublisher"].ToString());
								oPkgInst.SetPropertyValue("MIFVersion", dRow["MIFVersion"].ToString());
							}
						
							oPkgInst.SetPropertyValue("Name", dRow["Name"].ToString());
						
							oPkgInst.SetPropertyValue("PkgSourceFlag", Convert.ToInt32(dRow["PkgSourceFlag"]));
						
							//Network path of the source files for this Package.
							oPkgInst.SetPropertyValue("PkgSourcePath", dRow["PkgSourcePath"].ToString());

							// An empty PreferredAddressType is not written, so the instance keeps
							// its current value.
							string strPrefAddressType = dRow["PreferredAddressType"].ToString();
							if(strPrefAddressType.Length > 0)
								oPkgInst.SetPropertyValue("PreferredAddressType", strPrefAddressType);
						
							oPkgInst.SetPropertyValue("Priority", Convert.ToInt32(dRow["Priority"]));

							// ShareName is sent only when ShareType is 2; for other share types
							// the instance's ShareName is left as it is.
							int nShareType = Convert.ToInt32(dRow["ShareType"]);
							oPkgInst.SetPropertyValue("ShareType", nShareType);
							if(nShareType == 2)
								oPkgInst.SetPropertyValue("ShareName", dRow["ShareName"].ToString());
							
							oPkgInst.SetPropertyValue("Version", dRow["Version"].ToString());
                           
							// Only declared here; after Put it holds the PackageID read back from
							// the server.
							object oIconObj;
							// A DBNull Icon column fails the byte[] cast. The exception is logged
							// and the package is still put without an icon. IconSize is sent as
							// the decimal string of the byte count, e.g. "766" for a 766-byte
							// icon.
							try
							{
								byte[] bIcon = (byte[])dRow["Icon"];
								oPkgInst.SetPropertyValue("Icon", bIcon );
								oPkgInst.SetPropertyValue("IconSize", bIcon.Length.ToString());

							}
							catch( Exception icoE )
							{
								if( m_traceObj != null )
									m_traceObj.LogError( string.Format( "Caught Exception in ConfigurePackageEntry() of SMSConfigure.cs for PackageID={0}. ExceptionMessage:{1},", nPackageID, icoE.ToString() ) );
							}
							
							
							// Put returns the path of the stored object, whose key is needed to
							// read back the PackageID the server assigned.
							ManagementPath pkgPath = oPkgInst.Put(putopt);

							if(m_traceObj != null)
								m_traceObj.LogInfo("Process put instance in Configuration Manager in SMSConfigure ConfigurePackageEntry() function");

							// Called after Put so the refresh applies to the package definition
							// just saved.
							if( bPkgRefreshSrc )
								oPkgInst.InvokeMethod( "RefreshPkgSource", null, null );

							//Get the PackageID assigned by the Configuration Manager and update the Packages table.
							ManagementObject objpath = new ManagementObject(pkgPath);
							objpath.Scope = m_oConnection;							
							oIconObj = objpath["PackageID"];
												
							//Update the PackageID assigned by the Configuration Manager
							strSQLSelect = string.Format("UPDATE AMS_SMSPackageProperties SET SMSPackageID='{0}' WHERE PackageInternalID={1}", EscapeSql(oIconObj), nPackageID);
							// Exactly one updated row is required. Otherwise the error is logged
							// and strSMSPackagID keeps its previous value, which on create is the
							// empty string CreatePackage passed in.
							if( dbProvider.ExecuteNonQuery( CommandType.Text, strSQLSelect ) != 1 )
							{
								if(m_traceObj != null)
									m_traceObj.LogError( string.Format("Error in updating the Configuration Manager PackageID into the record in ConfigurePackageEntry() of SMSConfigure.cs for PackageID={0}", nPackageID) );
							}
							else
							{
								strSMSPackagID = oIconObj.ToString();
							}
						}
					}
				}
				bRetVal = true;
			}
			catch( Exception e )
			{
				if(m_traceObj != null)
					m_traceObj.LogError( string.Format("Caught Exception in ConfigurePackageEntry() of SMSConfigure.cs for PackageID={0}. ExceptionMessage:{1},", nPackageID, e.Message) );

				return bRetVal;
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Applies every AMS_SMSPrograms row of the package. In create mode each row becomes a new
		/// SMS_Program. In update mode, rows with IsDeleted 1 are removed from the server and from
		/// the table; other rows are updated, or created with a fresh CreateOnly option when the
		/// server has none, and then marked IsDirty 0. The result of ConfigureProgramEntry is not
		/// used, so this returns true unless an exception reaches its own catch.
		/// </summary>
		private bool ConfigurePrograms(int nPackageID, DBProvider dbProvider, string strSMSPackageID, PutOptions putopt)
		{
			bool bRetVal = false;
			bool impersonate_success = false;
			
			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ConfigurePrograms() of SMSConfigure.cs");

				string strSQLSelect = string.Format("SELECT * FROM AMS_SMSPrograms WHERE PackageInternalID_={0}", nPackageID);
				object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  

				if(ob != null)
				{
					DataSet ds1 = (DataSet)ob;
					if(ds1 != null && ds1.Tables[0].Rows.Count > 0)
					{
						if(m_traceObj != null)
							m_traceObj.LogInfo("Process got not null DataSet ConfigurePrograms() function in SMSConfigure.cs");

						foreach (DataRow dRow in ds1.Tables[0].Rows)
						{
							string strProgramInternalID = dRow["ProgramInternalID"].ToString();
							
							if(putopt.Type == PutType.CreateOnly)
							{
								ConfigureProgramEntry(dRow, strSMSPackageID, dbProvider, nPackageID, null, putopt);
							}
							else
							{	
								ManagementObject oPrgInst = null;
								// Programs are matched by package ID and ProgramName. A row whose
								// ProgramName matches no server program takes the create branch
								// below.
								strSQLSelect = string.Format("SELECT * FROM SMS_Program WHERE PackageID='{0}' AND ProgramName='{1}'", EscapeWql(strSMSPackageID), EscapeWql(dRow["ProgramName"]));
								ManagementObjectSearcher objOMS = new ManagementObjectSearcher( strSQLSelect ); 
								objOMS.Scope = m_oConnection;
								foreach (ManagementObject objInst in objOMS.Get())
								{
									oPrgInst =(ManagementObject)objInst;																		
								}

								if(Convert.ToInt32(dRow["IsDeleted"]) == 1)
								{
									if(oPrgInst != null)
									{
										oPrgInst.Delete();
									}

									// Both branches only build the SQL text; the single
									// ExecuteNonQuery after them runs whichever was chosen. Zero
									// affected rows is logged but not treated as a failure.
									strSQLSelect = string.Format("DELETE from AMS_SMSPrograms WHERE ProgramInternalID={0}", strProgramInternalID);
								}
								else
								{
									if(oPrgInst != null)
									{
										ConfigureProgramEntry(dRow, strSMSPackageID, dbProvider, nPackageID, oPrgInst, putopt);
									}
									else
									{
										PutOptions putoptNew = new PutOptions();
										putoptNew.Type= PutType.CreateOnly;
										ConfigureProgramEntry(dRow, strSMSPackageID, dbProvider, nPackageID, null, putoptNew);
									}

									strSQLSelect = string.Format("UPDATE AMS_SMSPrograms SET IsDirty=0 WHERE ProgramInternalID={0}", strProgramInternalID);
								}

								if( dbProvider.ExecuteNonQuery( CommandType.Text, strSQLSelect ) == 0 && m_traceObj != null )
									m_traceObj.LogError( string.Format( "Error in updating the [AMS_SMSPrograms] record for [ProgramInternalID]:{0} in ConfigurePrograms() of SMSConfigure.cs", strProgramInternalID ) );
							}

						}
					}
					else
					{
						if( m_traceObj != null )
							m_traceObj.LogVerbose(string.Format("No Program entries for PackageInternalID={0} in ConfigurePrograms() of SMSConfigure.cs", nPackageID));
					}
				}
				else
				{
					if( m_traceObj != null )
						m_traceObj.LogVerbose(string.Format("No Program entries for PackageInternalID={0} in ConfigurePrograms() of SMSConfigure.cs", nPackageID));
				}
				bRetVal = true;
			}
			catch( ManagementException mExp)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in ConfigurePrograms() of SMSConfigure.cs", mExp.Message));
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in ConfigurePrograms() of SMSConfigure.cs", e.Message));
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Copies one AMS program row onto an SMS_Program instance and puts it with putopt. Before
		/// Put, dependent-program references and supported platforms are translated from AMS
		/// internal IDs and display texts into server program names and platform objects. Failures
		/// in the dependent-program, icon and per-platform blocks are logged or swallowed so the
		/// program is still put; any other failure returns false.
		/// </summary>
		private bool ConfigureProgramEntry(DataRow dRow, string strSMSPackagID, DBProvider dbProvider, int nPackageInternalID,  ManagementObject prgObject, PutOptions putopt)
		{
			bool	bRetVal = false;
			string strProgramInternalID = dRow["ProgramInternalID"].ToString();

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if(m_traceObj != null)
					m_traceObj.LogVerbose(string.Format("Entered in ConfigureProgramEntry() of SMSConfigure.cs. SMSPackageID: '{0}'", strSMSPackagID));

				if (prgObject == null && putopt.Type == PutType.CreateOnly)
				{
					ManagementClass class1 = new ManagementClass("SMS_Program");
					class1.Scope = m_oConnection;
					prgObject = class1.CreateInstance();
				}

				prgObject.SetPropertyValue("CommandLine", dRow["CommandLine"].ToString());

				prgObject.SetPropertyValue("Comment", dRow["Comment"].ToString());

				try
				{
					string strDependProgram = dRow["DependentProgram"].ToString();
					if(strDependProgram.Length > 0)
					{
						// Splitting on ';' (the array repeats the same character) turns "12;;34"
						// into ["12", "", "34"], so a well-formed value has exactly three parts,
						// with the IDs in the first and last. Any other part count leaves
						// DependentProgram unchanged on the instance.
						char[] chrDependProgram = new char[2]{';', ';'};
						string[] strarrDependProgram = strDependProgram.Split(chrDependProgram);
						if(strarrDependProgram.Length == 3)
						{
							//strarrDependProgram[0] will be AMS's PackageInternalID
							//not the Configuration Manager package ID
							string strSelectSQLText = "";
							string strVal = "";
									
							// The server value is rebuilt as <SMSPackageID>;;<ProgramName>; with
							// an empty first part it becomes ;;<ProgramName>. A scalar query that
							// returns null makes ToString throw, and the surrounding catch logs
							// it.
							if(strarrDependProgram[0].Length > 0)
							{
								strSelectSQLText = string.Format("SELECT SMSPackageID FROM AMS_SMSPackageProperties WHERE PackageInternalID={0}", strarrDependProgram[0]);
								strVal += dbProvider.ExecuteScalar( CommandType.Text, strSelectSQLText ).ToString();
							}
							
							strVal += ";;";

							strSelectSQLText = string.Format("SELECT ProgramName FROM AMS_SMSPrograms WHERE [ProgramInternalID]={0}", strarrDependProgram[2]);
							strVal += dbProvider.ExecuteScalar( CommandType.Text, strSelectSQLText ).ToString();
							prgObject.SetPropertyValue("DependentProgram", strVal );
						}
					}
					else
					{
						prgObject.SetPropertyValue("DependentProgram", "" );
					}
				}
				catch( Exception dependE)
				{
					if(m_traceObj != null)
						m_traceObj.LogError( string.Format( "Exception:{0} while configuring Dependentprogram value in ConfigureProgramEntry() of SMSConfigure.cs for ProgramInternalID:{1}", dependE.Message, strProgramInternalID ) );
				}
				prgObject.SetPropertyValue("DiskSpaceReq", dRow["DiskSpaceReq"].ToString() );

				prgObject.SetPropertyValue("DriveLetter", dRow["DriveLetter"].ToString());

				prgObject.SetPropertyValue("Duration", Convert.ToInt32(dRow["Duration"]));

				prgObject.SetPropertyValue("PackageID",                  strSMSPackagID);

				// Read once into nPrgFlags because two bit tests below depend on it.
				int nPrgFlags = Convert.ToInt32(dRow["ProgramFlags"]);
				prgObject.SetPropertyValue("ProgramFlags", nPrgFlags);

				prgObject.SetPropertyValue("ProgramName", dRow["ProgramName"].ToString());

				prgObject.SetPropertyValue("Requirements", dRow["Requirements"].ToString());
		
				// Unlike the package's PkgFlags equality test, this is a mask test. n = 2^29 =
				// 536870912, and RemovalKey is sent whenever that bit is set, whatever the other
				// bits. Example: flags 536870913 (bit 29 plus bit 0) still qualify.
				int n = (int)Math.Pow(2, 29);
				if((nPrgFlags & n) == n)
					prgObject.SetPropertyValue("RemovalKey", dRow["RemovalKey"].ToString());

				try
				{
					byte[] bIcon = (byte[])dRow["Icon"];
					prgObject.SetPropertyValue("Icon", bIcon );
					prgObject.SetPropertyValue("IconSize", bIcon.Length.ToString());
				}
				catch( Exception icoE )
				{
					if( m_traceObj != null )
						m_traceObj.LogError( string.Format( "Caught Exception in ConfigureProgramEntry() of SMSConfigure.cs for ProgramInternalID={0}. ExceptionMessage:{1},", strProgramInternalID, icoE.ToString() ) );
				}

				// n = 2^27 = 134217728. A supported-platform list is built only when this bit is
				// clear. When it is set, SupportedOperatingSystems is not written, so an update
				// keeps the server's current list.
				n= (int)Math.Pow(2, 27);
				if((nPrgFlags & n) != n)
				{
					ArrayList arrObj = new ArrayList();
					// Each stored OSDisplayText is matched against
					// SMS_SupportedPlatforms.DisplayText, and each match becomes a new embedded
					// SMS_OS_Details object with that platform's name, platform and version range.
					// One searcher and one query object are reused for every row by swapping the
					// query string.
					string strSQLSelect = string.Format("SELECT OSDisplayText FROM AMS_SMSProgramOSDetails WHERE ProgramInternalID_={0}", dRow["ProgramInternalID"]);
					object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  

					if(ob != null)
					{
						DataSet ds1 = (DataSet)ob;
						if( ds1 != null && ds1.Tables[0].Rows.Count > 0 )
						{
							ManagementClass objOSClass = new ManagementClass("SMS_OS_Details");
							objOSClass.Scope = m_oConnection;

							string strOSDisplayText = "";
							string strOSQuery = "";

							ManagementObjectSearcher objOMS = new ManagementObjectSearcher(); 
							objOMS.Scope = m_oConnection;
							ObjectQuery objOQ = new ObjectQuery();
						
							foreach (DataRow dRow1 in ds1.Tables[0].Rows)
							{
								// A failed lookup for one display text is swallowed, so that
								// platform is silently missing while the others are kept.
								try
								{
									strOSDisplayText = dRow1["OSDisplayText"].ToString();
									strOSQuery = string.Format("SELECT * FROM SMS_SupportedPlatforms WHERE DisplayText='{0}'", EscapeWql(strOSDisplayText));
									objOQ.QueryString = strOSQuery;
									objOMS.Query = objOQ;						
									foreach (ManagementObject objOSInst in objOMS.Get())
									{
										ManagementObject objOSObj = objOSClass.CreateInstance();
										
										objOSObj.SetPropertyValue("MaxVersion", objOSInst["OSMaxVersion"]);
										objOSObj.SetPropertyValue("MinVersion", objOSInst["OSMinVersion"]);
										objOSObj.SetPropertyValue("Name", objOSInst["OSName"]);
										objOSObj.SetPropertyValue("Platform", objOSInst["OSPlatform"]);
										
										arrObj.Add(objOSObj);
									}
								}
								catch( Exception )
								{
								}
							}

							// The objects are copied into a typed ManagementObject[] before
							// SetPropertyValue. If no lookup matched, an empty array is set.
							int nSize = arrObj.Count;
							ManagementObject[] oarrOSList = new ManagementObject[nSize];

							for(int i = 0; i < nSize; i++)
							{
								oarrOSList[i] = (ManagementObject)arrObj[i];
							}
							prgObject.SetPropertyValue("SupportedOperatingSystems", oarrOSList );
						}
					}
				}

				prgObject.SetPropertyValue("WorkingDirectory", dRow["WorkingDirectory"].ToString());

				// Uses the caller's option: CreateOnly for a new instance, UpdateOnly for one
				// found on the server.
				prgObject.Put(putopt);
												
				if(m_traceObj != null)
					m_traceObj.LogInfo("Process put instance in Configuration Manager Server  in SMSConfigure ConfigureProgramEntry() function");

				bRetVal = true;
			}
			catch( ManagementException mExp)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "ManagementException: {0} in ConfigureProgramEntry() of SMSConfigure.cs", mExp.Message ) );
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in ConfigureProgramEntry() of SMSConfigure.cs", e.Message ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Checks only that the server name, site code and full user name are non-empty, appending
		/// a line and stopping at the first empty one. The password is not checked, and a null
		/// field throws NullReferenceException instead of failing the check.
		/// </summary>
		private bool ValidateServerInfo()
		{	
			if( m_traceObj != null )
				m_traceObj.LogVerbose("Entered ValidateServerInfo() of SMSConfigure.cs");

			if( m_sSiteServer.Length < 1 )
			{
				m_sErrorMessage +="Invalid Configuration Manager ServerName\r\n";
				return false;
			}
			if( m_sSiteCode.Length < 1 )
			{
				m_sErrorMessage +="Invalid Configuration Manager SiteCode\r\n";
				return false;
			}
			if( m_sUserName.Length < 1 )
			{
				m_sErrorMessage +="Invalid Configuration Manager Username\r\n";
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Opens the shared scope on the site's namespace, or returns true at once if it is already
		/// connected. Example: server SRV1 and site code S01 give \\SRV1\root\sms\site_S01.
		/// Failures are logged, a line is appended to the error text and false is returned.
		/// </summary>
		public bool Connect()
		{
			bool bRetVal = false;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in Connect() of SMSConfigure.cs" );

				// A connected cached scope is returned without building a new one, so the many
				// callers can call Connect freely before each operation.
				if( m_oConnection != null && m_oConnection.IsConnected )
				{
					bRetVal = true;
					return bRetVal;
				}
				ConnectionOptions objOptions = new ConnectionOptions();
				if( CheckDomain() )
				{
					objOptions.Username = null;
					objOptions.Password = null;
				}
				else
				{
					objOptions.Username = m_sUserName;
					objOptions.Password = m_sPassword;
				}

				string strPath = String.Format( "\\\\{0}\\root\\sms\\site_{1}", m_sSiteServer, m_sSiteCode );
				m_oConnection = new ManagementScope( strPath, objOptions );
				m_oConnection.Connect();
				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in in Connect() of SMSConfigure.cs. Unable to connect to Configuration Manager", e.Message ) );

				m_sErrorMessage += "Error in connecting to Configuration Manager\r\n";				
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}
			return bRetVal;
		}

		/// <summary>
		/// Returns the DisplayText of every SMS_SupportedPlatforms object, the same texts
		/// ConfigureProgramEntry later looks up. Returns null when Connect fails or the query
		/// throws before the collection is created, and a partial list if it throws while reading.
		/// </summary>
		public StringCollection BrowseSupportedPlatforms()
		{
			StringCollection ObjPlatforms = null;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in BrowseSupportedPlatforms() of SMSConfigure.cs" );

				if( Connect() == false )
					return ObjPlatforms;

				string strSQLSelect = string.Format( "SELECT * FROM SMS_SupportedPlatforms" );

				ManagementObjectSearcher ObjSearch = new ManagementObjectSearcher( strSQLSelect ); 
				ObjSearch.Scope = m_oConnection;
				ObjPlatforms = new StringCollection();

				foreach (ManagementObject ObjInst in ObjSearch.Get())
				{
					ObjPlatforms.Add( ObjInst["DisplayText"].ToString() );
				}
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in BrowseSupportedPlatforms() of SMSConfigure.cs", e.Message ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return ObjPlatforms;
		}

		/// <summary>
		/// Resolves a site code to its SiteName, caching the result per code. A cache hit returns
		/// before Connect, so repeated calls from the distribution point and status methods cost
		/// one WMI query per code. Misses are cached as empty strings, and every exception is
		/// swallowed, giving an empty result.
		/// </summary>
		public string GetSiteName( string strCode )
		{
            string strReturnValue = "";

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

			    try
				{
					// The empty catches keep a cache failure, such as a null key, from stopping
					// the lookup.
					if( m_hashtblSiteNameCache[strCode] != null )
					{
						return Convert.ToString( m_hashtblSiteNameCache[strCode] );
					}
				}
				catch( Exception )
				{
				}
				
				if( Connect() == false )
					return strReturnValue;

				string strSQLSelect = string.Format( "SELECT * FROM SMS_Site WHERE SiteCode=\"{0}\"", EscapeWql(strCode) );

				ManagementObjectSearcher ObjSearch = new ManagementObjectSearcher( strSQLSelect ); 
				ObjSearch.Scope = m_oConnection;

				// If several sites matched, the last one returned would win; an unknown code
				// leaves the empty string.
				foreach (ManagementObject ObjInst in ObjSearch.Get())
				{
					strReturnValue = ((ManagementObject)ObjInst)["SiteName"].ToString();
				}

				try
				{
					m_hashtblSiteNameCache[strCode] = strReturnValue;
				}
				catch( Exception )
				{
				}
			}
			catch
			{
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

            return strReturnValue;
		}

		/// <summary>
		/// Reads Version from the SMS_Site whose code is this instance's site code. Not cached;
		/// returns empty when nothing matches or any step fails.
		/// </summary>
		public string GetSMSSiteVersion()
		{
            string strReturnValue = "";

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in GetSMSSiteVersion() of SMSConfigure.cs" );

				if( Connect() == false )
					return strReturnValue;

				string strSQLSelect = string.Format( "SELECT * FROM SMS_Site WHERE SiteCode=\"{0}\"", EscapeWql(m_sSiteCode) );

				ManagementObjectSearcher ObjSearch = new ManagementObjectSearcher( strSQLSelect ); 
				ObjSearch.Scope = m_oConnection;

				foreach (ManagementObject ObjInst in ObjSearch.Get())
				{
					strReturnValue = ((ManagementObject)ObjInst)["Version"].ToString();
				}
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format( "Exception: {0} in GetSMSSiteVersion() of SMSConfigure.cs", e.Message ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

            return strReturnValue;
		}

		/// <summary>
		/// Lists every package definition file loaded on the server as PDFProperties. Get() runs
		/// the query twice: once to size the array from Count and once to fill it. Any exception,
		/// including a missing property, returns null rather than a partial array.
		/// </summary>
		public PDFProperties[] BrowsePackageDefinitions()
		{
			PDFProperties[] sPDFProperties = null;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in BrowsePackageDefinitions() of SMSConfigure.cs");

				if( Connect() == false )
					return sPDFProperties;

				string strSQLSelect = string.Format("SELECT * FROM SMS_PDF_Package"); 
				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( strSQLSelect ); 
				objOMS.Scope = m_oConnection;

				sPDFProperties = new PDFProperties[objOMS.Get().Count];
				int nCnt = 0;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					PDFProperties pdfPr = new PDFProperties();
					pdfPr.m_strPublisher = objInst["Publisher"].ToString();
					pdfPr.m_strName = objInst["Name"].ToString();
					pdfPr.m_strVersion = objInst["Version"].ToString();
					pdfPr.m_strLanguage =objInst["Language"].ToString();
					// Converted to uint to match the ID type LoadPDF returns and
					// UpdatePackagewithPDFData accepts.
					pdfPr.m_nPDFID = Convert.ToUInt32(objInst["PDFID"]);
					
					sPDFProperties[nCnt++] = pdfPr;
				}
			}
			catch( ManagementException mgtExp)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in BrowsePackageDefinitions() of SMSConfigure.cs", mgtExp.Message));

				sPDFProperties = null;
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in BrowsePackageDefinitions() of SMSConfigure.cs", e.Message) );

				sPDFProperties = null;
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return sPDFProperties;
		}

		/// <summary>
		/// Lists the distribution points of this instance's site. Each NALPath is unpacked over WMI
		/// to get the display name that SMSHelper parses, and every entry carries the site name
		/// fetched once into m_sSiteName. The array is sized from the query count before filtering,
		/// so points whose NALPath cannot be unpacked leave null slots at the end, and callers must
		/// skip them.
		/// </summary>
		public DistributionPointProperties[] BrowseDistPoints()
		{
			DistributionPointProperties[] sDistPointProperties = null;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in BrowseDistPoints() of SMSConfigure.cs");

				if( Connect() == false )
					return sDistPointProperties;

				// Stored in the field as well as used below; GetSiteName serves it from the cache
				// after the first call.
				m_sSiteName = GetSiteName(m_sSiteCode);

				string strSQLSelect = string.Format("SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND SiteCode='{0}'", EscapeWql(m_sSiteCode)); 
				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( strSQLSelect ); 
				objOMS.Scope = m_oConnection;

				sDistPointProperties = new DistributionPointProperties[objOMS.Get().Count];
				int nCnt = 0;

				SMSHelper objMdlHelper = new SMSHelper(m_traceObj);
				foreach (ManagementObject objInst in objOMS.Get())
				{
					DistributionPointProperties sdpr = new DistributionPointProperties();
					sdpr.m_strNALPath = objInst["NALPath"].ToString();

					string[] strDisplayArr = null, strNetConnArr = null;
					string strNALType = "", strNetOSPath ="";
					if( UnPackNALPath(sdpr.m_strNALPath, ref strDisplayArr, ref strNALType, ref strNetOSPath , ref strNetConnArr) )
					{
						sdpr.m_strDistName = objMdlHelper.ParseSMSDisplayName(strDisplayArr[0]);
						sdpr.m_strSiteCode = objInst["SiteCode"].ToString();
						sdpr.m_strSiteName = m_sSiteName;

						sDistPointProperties[nCnt++] = sdpr;
					}
					else
					{	
						m_traceObj.LogError( string.Format( "Unable to unpack the NALPath:{0} in BrowseDistPoints() of SMSConfigure.cs", sdpr.m_strNALPath ) );

						// skip this distribution point, continue on to the next
						continue;
					}
				}
			}
			catch( ManagementException mgtErr )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in BrowseDistPoints() of SMSConfigure.cs", mgtErr.Message ) );

				sDistPointProperties = null;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in BrowseDistPoints() of SMSConfigure.cs", e.Message ) );

				sDistPointProperties = null;
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return sDistPointProperties;
		}

		/// <summary>
		/// Applies every AMS_SMSDistributionPoints row of the package, following the same create,
		/// update, delete and IsDirty pattern as ConfigurePrograms. In update mode the server's
		/// distribution points for the package are fetched again for each row and matched by exact,
		/// case-sensitive ServerNALPath equality.
		/// </summary>
		private bool ConfigureDistributionPoints(int nPackageID, DBProvider dbProvider, string strSMSPackageID,  PutOptions putopt)
		{
			bool bRetVal = false;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );
			
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ConfigureDistributionPoints() of SMSConfigure.cs");

				DataSet ds1 = null; 

				string strSQLSelect = string.Format("SELECT DistPointInternalID, PackageInternalID_, ServerNALPath, IsDirty, IsDeleted FROM AMS_SMSDistributionPoints WHERE PackageInternalID_={0}", nPackageID);
				object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  
				if(ob != null)
				{
					ds1 = (DataSet)ob;
				}

				if( ds1 != null && ds1.Tables[0].Rows.Count > 0 )
				{
					if(m_traceObj != null)
						m_traceObj.LogInfo("Process got not null DataSet ConfigureDistributionPoints()function in SMSConfigure.cs");

					foreach (DataRow dRow in ds1.Tables[0].Rows)
					{
						if( putopt.Type == PutType.CreateOnly)
						{
							ConfigureDistributionPoint( dRow, strSMSPackageID, null, putopt );
						}
						else
						{
							ManagementObject ObjDistInst= null;
							strSQLSelect = string.Format("SELECT * FROM SMS_DistributionPoint WHERE PackageID='{0}'", EscapeWql(strSMSPackageID));
							ManagementObjectSearcher objOMS = new ManagementObjectSearcher( strSQLSelect ); 
							objOMS.Scope = m_oConnection;
							foreach (ManagementObject objInst in objOMS.Get())
							{
								if( ((ManagementObject)objInst)["ServerNALPath"].ToString().Equals(dRow["ServerNALPath"].ToString()) )
								{
									ObjDistInst = (ManagementObject)objInst;
								}
							}

							if(Convert.ToInt32(dRow["IsDeleted"]) == 1)
							{
								if( ObjDistInst != null)
								{
									ObjDistInst.Delete();
								}

								// The AMS row is deleted whether or not a server object was found,
								// so a point already gone from the server is still removed from
								// the table.
								strSQLSelect = string.Format("DELETE from AMS_SMSDistributionPoints WHERE DistPointInternalID={0}",  dRow["DistPointInternalID"]);						
							}
							else
							{
								if( ObjDistInst != null)
								{
									ConfigureDistributionPoint(dRow, strSMSPackageID,ObjDistInst, putopt);
								}
								else
								{
									PutOptions putoptNew = new PutOptions();
									putoptNew.Type= PutType.CreateOnly;

									ConfigureDistributionPoint(dRow, strSMSPackageID, null, putoptNew);
								}

								strSQLSelect = string.Format("UPDATE AMS_SMSDistributionPoints SET IsDirty=0 WHERE DistPointInternalID={0}", dRow["DistPointInternalID"]);
							}
							if( dbProvider.ExecuteNonQuery( CommandType.Text, strSQLSelect ) == 0 && m_traceObj != null )
								m_traceObj.LogError( string.Format( "Error in updating the [AMS_SMSDistributionPoints] record for [DistPointInternalID]:{0} in ConfigureDistributionPoints() of SMSConfigure.cs", dRow["DistPointInternalID"] ) );

						}
					}
				}
				bRetVal = true;
			}
			catch( ManagementException mgtErr )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in ConfigureDistributionPoints() of SMSConfigure.cs", mgtErr.Message) );
			}
			catch( Exception e)
			{

				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in ConfigureDistributionPoints() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Fills PackageID, ServerNALPath, SiteCode and SiteName on a distribution point instance
		/// and puts it. The site code is cut out of the NAL path itself, and its name comes through
		/// GetSiteName's cache, so each distinct site costs at most one extra WMI query per
		/// instance of this class.
		/// </summary>
		private bool ConfigureDistributionPoint(DataRow dRow, string strSMSPackageID, ManagementObject oDistInst,  PutOptions putopt)
		{
			bool	bRetVal = false;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ConfigureDistributionPoint() of SMSConfigure.cs");

				if(oDistInst == null && putopt.Type == PutType.CreateOnly)
				{
					ManagementClass XClass = new ManagementClass("SMS_DistributionPoint"); 
					XClass.Scope = m_oConnection;
					oDistInst = XClass.CreateInstance(); 
				}

				oDistInst.SetPropertyValue("PackageID", strSMSPackageID);

				oDistInst.SetPropertyValue("ServerNALPath", dRow["ServerNALPath"].ToString());
				
				string strSiteCode = GetSiteCodeFromNalPath(dRow["ServerNALPath"].ToString());
				oDistInst.SetPropertyValue("SiteCode", strSiteCode );
				
				oDistInst.SetPropertyValue("SiteName", GetSiteName(strSiteCode));
				
				oDistInst.Put(putopt);

				if(m_traceObj != null)
					m_traceObj.LogInfo("Process put instance in Configuration Manager in SMSConfigure ConfigureDistributionPoint() function");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in CreateDistributionPoints() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Returns the text between "SMS_SITE=" and the next double quote. Example: a path
		/// containing SMS_SITE=S01"] gives S01. If no quote follows the marker, Substring gets
		/// length -1 and throws ArgumentOutOfRangeException, which this method does not catch.
		/// </summary>
		public string GetSiteCodeFromNalPath(string strNALPath)
		{
			string strSubString = "SMS_SITE=";
			int nLen = strSubString.Length;
			int nIndex = strNALPath.IndexOf( strSubString );
			nIndex += nLen;
			string strTemp = strNALPath.Substring( nIndex );
			nIndex = strTemp.IndexOf("\"");
			
			return strTemp.Substring(0, nIndex);
		}

		/// <summary>
		/// Applies every AMS_SMSAdvertisements row with the create, update, delete and IsDirty
		/// pattern shared by the other Configure steps. In update mode the advertisement is found
		/// by package ID and by the SMSAdvtID stored when it was created. A row whose SMSAdvtID is
		/// empty finds nothing and is created anew.
		/// </summary>
		private bool ConfigureAdvertisements(int nPackageID, DBProvider dbProvider, string strSMSPackageID, PutOptions putopt)
		{
			bool bRetVal = false;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in ConfigureAdvertisements() of SMSConfigure.cs" );

				string strSQLSelect = string.Format( "SELECT * FROM AMS_SMSAdvertisements WHERE PackageInternalID_={0}", nPackageID );
				object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  

				if( ob != null )
				{
					if( m_traceObj != null )
						m_traceObj.LogInfo("Process got not null DataSet ConfigureAdvertisements() function in SMSConfigure.cs");

					DataSet ds1 = (DataSet)ob;
					if(ds1.Tables[0] != null && ds1.Tables[0].Rows.Count > 0)
					{
						foreach (DataRow dRow in ds1.Tables[0].Rows)
						{
							if(putopt.Type == PutType.CreateOnly)
							{
								ConfigureAdvertisement( dRow, dbProvider, strSMSPackageID, null, putopt );
							}
							else
							{
								ManagementObject objAdvert  = null;
								strSQLSelect = string.Format("SELECT * FROM SMS_Advertisement WHERE PackageID='{0}' AND AdvertisementID='{1}'", EscapeWql(strSMSPackageID), EscapeWql(dRow["SMSAdvtID"]));
								ManagementObjectSearcher ObjAdvertSearch = new ManagementObjectSearcher( strSQLSelect ); 
								ObjAdvertSearch.Scope = m_oConnection;
								foreach (ManagementObject objAdvertValue in ObjAdvertSearch.Get())
								{
									objAdvert  = (ManagementObject)objAdvertValue;
								}

								if(Convert.ToInt32(dRow["IsDeleted"]) == 1)
								{
									if(objAdvert != null)
									{
										objAdvert.Delete();
									}

									strSQLSelect = string.Format("DELETE from AMS_SMSAdvertisements WHERE AdvtInternalID={0}", dRow["AdvtInternalID"]);
								}
								else
								{

									if(objAdvert!=null)
									{
										ConfigureAdvertisement( dRow, dbProvider, strSMSPackageID, objAdvert, putopt);
									}
									else
									{
										PutOptions putoptNew = new PutOptions();
										putoptNew.Type= PutType.CreateOnly;

										ConfigureAdvertisement( dRow, dbProvider, strSMSPackageID, null, putoptNew);
									}
									strSQLSelect = string.Format("UPDATE AMS_SMSAdvertisements SET IsDirty=0 WHERE AdvtInternalID={0}", dRow["AdvtInternalID"]); 
								}

								if( dbProvider.ExecuteNonQuery( CommandType.Text, strSQLSelect ) == 0 && m_traceObj != null )
									m_traceObj.LogError( string.Format( "Error in updating the [AMS_SMSAdvertisements] record for [AdvtInternalID]:{0} in ConfigureAdvertisements() of SMSConfigure.cs", dRow["AdvtInternalID"] ) );
							}
						}
					}
				}
				bRetVal = true;
			}
			catch( ManagementException mExp)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in ConfigureAdvertisements() of SMSConfigure.cs", mExp.Message) );
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in ConfigureAdvertisements() of SMSConfigure.cs", e.Message ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Copies one AMS advertisement row onto an SMS_Advertisement and puts it. It then reads
		/// back the AdvertisementID the server assigned and stores it in the row's SMSAdvtID, which
		/// later update and delete lookups key on. Returns false when that write-back does not
		/// change exactly one row.
		/// </summary>
		private bool ConfigureAdvertisement( DataRow dRow, DBProvider dbProvider, string strSMSPackageID, ManagementObject oAdvtInst, PutOptions putopt)
		{
			int nAdvtInternalID = Convert.ToInt32(dRow["AdvtInternalID"]);
			bool bRetVal = false;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if(oAdvtInst == null && putopt.Type == PutType.CreateOnly)
				{
					ManagementClass XClass = new ManagementClass("SMS_Advertisement"); 
					XClass.Scope = m_oConnection;
					oAdvtInst = XClass.CreateInstance(); 
				}

				oAdvtInst["AdvertFlags"] = Convert.ToInt32(dRow["AdvertFlags"]);
				oAdvtInst["AdvertisementName"] = dRow["AdvertisementName"].ToString(); 
				oAdvtInst["AssignedScheduleEnabled"] = Convert.ToBoolean(dRow["AssignedScheduleEnabled"]); 
				oAdvtInst["AssignedScheduleIsGMT"] = Convert.ToBoolean(dRow["AssignedScheduleIsGMT"]); 
				oAdvtInst["CollectionID"] = dRow["CollectionID"]; 
				oAdvtInst["Comment"] = dRow["Comment"]; 

				bool bExpTimeEnabled = Convert.ToBoolean(dRow["ExpirationTimeEnabled"]);
				oAdvtInst["ExpirationTimeEnabled"] = bExpTimeEnabled; 
				if(bExpTimeEnabled)
				{
					oAdvtInst["ExpirationTimeIsGMT"] = Convert.ToBoolean(dRow["ExpirationTimeIsGMT"]); 
				
					DateTime dtExpireTime = (DateTime)dRow["ExpirationTime"];
					// Builds a CIM DATETIME string: four-digit year, then two-digit month, day,
					// hour and minute, seconds fixed at 00, six zero microseconds, and the offset
					// left as +***. Example: a time of 9:05 ends in 090500.000000+***. Seconds in
					// the AMS value are dropped.
					string strWMIDTFormattedTime = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}00.000000+***", dtExpireTime.Year, dtExpireTime.Month,dtExpireTime.Day, dtExpireTime.Hour, dtExpireTime.Minute );
					oAdvtInst["ExpirationTime"] = strWMIDTFormattedTime; 
				}

				oAdvtInst["IncludeSubCollection"] = Convert.ToBoolean(dRow["IncludeSubCollection"]); 
				// Upper-cased here, while the other Configure steps pass the ID unchanged.
				oAdvtInst["PackageID"] = strSMSPackageID.ToUpper(); 
					
				// PresentTime is always converted, unlike ExpirationTime, so a DBNull PresentTime
				// fails the DateTime cast and the advertisement is not put.
				DateTime dtPresentTime = (DateTime)dRow["PresentTime"];
				string strWMIFormattedPresentTime = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}00.000000+***", dtPresentTime.Year, dtPresentTime.Month,dtPresentTime.Day, dtPresentTime.Hour, dtPresentTime.Minute );
				oAdvtInst["PresentTime"] = strWMIFormattedPresentTime; 

				oAdvtInst["PresentTimeEnabled"] = Convert.ToBoolean(dRow["PresentTimeEnabled"]); 
				oAdvtInst["PresentTimeIsGMT"] = Convert.ToBoolean(dRow["PresentTimeIsGMT"]); 
				oAdvtInst["Priority"] = dRow["Priority"]; 
					
				// The row stores the AMS ProgramInternalID, so the server ProgramName is looked up
				// in AMS_SMSPrograms. A missing program makes ExecuteScalar return null, which is
				// assigned as it is.
				string strSelectSQLText = string.Format("SELECT ProgramName FROM AMS_SMSPrograms WHERE ProgramInternalID={0}", dRow["ProgramInternalID_"]);
				oAdvtInst["ProgramName"] = dbProvider.ExecuteScalar( CommandType.Text, strSelectSQLText );
					
				ManagementPath advtPath = oAdvtInst.Put(putopt);

				if(m_traceObj != null)
					m_traceObj.LogInfo("Process put instance in Configuration Manager in SMSConfigure ConfigureAdvertisement() function");

				// Re-read through the returned path because the server assigns the AdvertisementID
				// when the object is stored.
				ManagementObject objpath = new ManagementObject(advtPath);
				objpath.Scope = m_oConnection;
				object oAdvtIdObj = objpath["AdvertisementID"];
					
				strSelectSQLText = string.Format("UPDATE AMS_SMSAdvertisements SET SMSAdvtID='{0}' WHERE AdvtInternalID={1}", EscapeSql(oAdvtIdObj), nAdvtInternalID);
				if( dbProvider.ExecuteNonQuery( CommandType.Text, strSelectSQLText ) != 1 )
				{
					if( m_traceObj != null )
						m_traceObj.LogError( string.Format( "Error in updating the Configuration Manager Advertisement into the record in ConfigureAdvertisement() of SMSConfigure.cs for AdvtInternalID={0}", nAdvtInternalID ) );

					return bRetVal;
				}

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in ConfigureAdvertisement() in SMSConfigure.cs for AdvtInternalID: {1}", e.Message, nAdvtInternalID ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Applies every AMS_SMSAccessAccounts row with the same create, update, delete and IsDirty
		/// pattern. The server lookup filters on package ID and the Access value in WQL, then picks
		/// the instance whose UserName equals the row's by exact, case-sensitive comparison. If
		/// several match, the last one wins.
		/// </summary>
		private bool ConfigureAccessAccounts(int nPackageID, DBProvider dbProvider, string strSMSPackageID, PutOptions putopt)
		{
			bool bRetVal = false;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in ConfigureAccessAccounts() of SMSConfigure.cs" );

				string strSQLSelect = string.Format("SELECT * FROM AMS_SMSAccessAccounts WHERE PackageInternalID_={0}", nPackageID);
				object ob = dbProvider.ExecuteDataset( CommandType.Text, strSQLSelect );  

				if(ob != null)
				{
					DataSet ds1 = (DataSet)ob;
					
					if( m_traceObj != null )
						m_traceObj.LogInfo("Process got not null DataSet ConfigureAccessAccounts() function in SMSConfigure.cs");

					if(ds1.Tables[0] != null && ds1.Tables[0].Rows.Count > 0)
					{
						foreach (DataRow dRow in ds1.Tables[0].Rows)
						{
							if(putopt.Type == PutType.CreateOnly)
							{
								ConfigureAccessAccount(dRow, strSMSPackageID, null, putopt);
							}
							else
							{
								ManagementObject objAccess  = null;
								// Access is placed in the query unquoted, so the stored value must
								// be numeric.
								strSQLSelect = string.Format("SELECT * FROM SMS_PackageAccessByUsers WHERE PackageID='{0}' AND Access={1}", EscapeWql(strSMSPackageID), dRow["Access"]);
								ManagementObjectSearcher ObjAccessSearch = new ManagementObjectSearcher( strSQLSelect ); 
								ObjAccessSearch.Scope = m_oConnection;
								foreach (ManagementObject objAccessInst in ObjAccessSearch.Get())
								{
									if( ((ManagementObject)objAccessInst)["UserName"].ToString().Equals(dRow["UserName"].ToString()))
									{
										objAccess  = (ManagementObject)objAccessInst;
									}
								}

								if(Convert.ToInt32(dRow["IsDeleted"]) == 1)
								{
									if(objAccess != null)
									{
										objAccess.Delete();
									}
									
									strSQLSelect = string.Format("DELETE from AMS_SMSAccessAccounts WHERE AccessAccountInternalID={0}", dRow["AccessAccountInternalID"]);
								}
								else
								{

									if(objAccess != null)
									{
										ConfigureAccessAccount(dRow, strSMSPackageID,objAccess, putopt);
									}
									else
									{
										PutOptions putoptNew = new PutOptions();
										putoptNew.Type= PutType.CreateOnly;
										ConfigureAccessAccount(dRow, strSMSPackageID, null, putoptNew);
									}

									strSQLSelect = string.Format("UPDATE AMS_SMSAccessAccounts SET IsDirty=0 WHERE AccessAccountInternalID={0}", dRow["AccessAccountInternalID"]); 
								}
							
								if( dbProvider.ExecuteNonQuery( CommandType.Text, strSQLSelect ) == 0 && m_traceObj != null )
									m_traceObj.LogError( string.Format( "Error in updating the [AMS_SMSAccessAccounts] record for [AccessAccountInternalID]:{0} in ConfigureAccessAccounts() of SMSConfigure.cs", dRow["AccessAccountInternalID"] ) );

							}
						}
					}
					else
					{
						if( m_traceObj != null )
							m_traceObj.LogVerbose( string.Format( "No AccessAccount entries for PackageInternalID={0} in ConfigureAccessAccounts() of SMSConfigure.cs", nPackageID ) );
					}
				}
				bRetVal = true;
			}
			catch( ManagementException mExp)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("ManagementException: {0} in ConfigureAccessAccounts() of SMSConfigure.cs", mExp.Message) );
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in ConfigureAccessAccounts() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Sets PackageID, Access and UserName on an SMS_PackageAccessByUsers instance and puts it.
		/// Access and UserName are passed as the raw column values.
		/// </summary>
		private bool ConfigureAccessAccount(DataRow dRow, string strSMSPackageID, ManagementObject oAccessInst, PutOptions putopt)
		{
			bool bRetVal = false;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in ConfigureAccessAccount() of SMSConfigure.cs");

				if(oAccessInst == null && putopt.Type == PutType.CreateOnly)
				{
					ManagementClass XClass = new ManagementClass("SMS_PackageAccessByUsers"); 
					XClass.Scope = m_oConnection;
					oAccessInst = XClass.CreateInstance(); 
				}

				oAccessInst["PackageID"] = strSMSPackageID;
				oAccessInst["Access"] = dRow["Access"];
				oAccessInst["UserName"] = dRow["UserName"];
				oAccessInst.Put(putopt);

				if(m_traceObj != null)
					m_traceObj.LogInfo("Process put instance in Configuration Manager in SMSConfigure ConfigureAccessAccount() function");

				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in ConfigureAccessAccount() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Returns the part of a NAL path that follows the site code. The start is the code's index
		/// plus its length plus 2, skipping the code and the two characters after it; the end is
		/// the first backslash found from start + 3. Example: a code at index 10 with length 3
		/// gives start 15 and a backslash search from 18. Fewer than two characters from that
		/// backslash give an empty result, otherwise everything from the start is returned. An
		/// exception, such as no backslash, is logged and gives an empty string.
		/// </summary>
		public string GetDistributionPointPathFromNALPath(string strNALPath, string siteCode)
		{
			if( m_traceObj != null )
				m_traceObj.LogVerbose("Entered in GetDistributionPointPathFromNALPath() of SMSConfigure.cs");

			string strOut = "";
			try
			{
				int len = siteCode.Length;
				int nStartIndx = strNALPath.IndexOf(siteCode) + len + 2;
				int nEndIndx = strNALPath.IndexOf("\\", nStartIndx + 3);

				strOut = strNALPath.Substring(nEndIndx);
				if(strOut.Length < 2)
				{
					strOut = "";
				}
				else
				{
					strOut = strNALPath.Substring(nStartIndx);
				}
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError(string.Format("Exception: {0} in GetDistributionPointPathFromNALPath() of SMSConfigure.cs", e.ToString()));
			}
			return strOut;
		}

		/// <summary>
		/// Turns a WMI datetime string (yyyyMMddHHmmss followed by fractions and an offset) into
		/// long time followed by short date in the current culture. Characters 4-5, 6-7 and 0-3
		/// become month/day/year, and 8-13 become hours:minutes:seconds, before parsing. Input that
		/// is too short or cannot be parsed is returned unchanged.
		/// </summary>
		public string GetDateInSMSDisplayFormat(string strInDate)
		{
			string strDT = strInDate;
			try
			{
				strDT = strDT.Substring(4, 2) + "/" + strDT.Substring(6, 2) + "/" + strDT.Substring(0, 4) + " " + strDT.Substring(8, 2) + ":" + strDT.Substring(10, 2) + ":" + strDT.Substring(12, 2);
				strDT = Convert.ToDateTime(strDT).ToLongTimeString() + " " + Convert.ToDateTime(strDT).ToShortDateString();
			}
			catch( Exception )
			{
			}

			return strDT;
		}

		/// <summary>
		/// Builds a one-table DataSet of distribution status for a server PackageID. Package-wide
		/// values (site, the targeted, installed, retrying and failed counts, and the summary date)
		/// come from SMS_PackageStatusDetailSummarizer and are copied onto every row. One row is
		/// added per SMS_PackageStatusDistPointsSummarizer object, and if there are none, a single
		/// row with only the package-wide values is added. On failure, the rows built so far are
		/// returned.
		/// </summary>
		public DataSet GetPackageStatus(string PackageID)
		{
			DataSet dsPkgStatus = new DataSet();
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in GetPackageStatus() of SMSConfigure.cs");

				if( Connect() == false )
					return dsPkgStatus;

				DataTable dtPkgStatus = new DataTable();
				dtPkgStatus.Columns.Add("Site");
				dtPkgStatus.Columns.Add("DistPoint");
				dtPkgStatus.Columns.Add("State");
				dtPkgStatus.Columns.Add("LastCopied");
				dtPkgStatus.Columns.Add("SummaryDate");
				dtPkgStatus.Columns.Add("SrcVersion");
				dtPkgStatus.Columns.Add("Targeted");
				dtPkgStatus.Columns.Add("Installed");
				dtPkgStatus.Columns.Add("Retrying");
				dtPkgStatus.Columns.Add("Failed");
				dtPkgStatus.Columns.Add("Path");
				
				dsPkgStatus.Tables.Add(dtPkgStatus);
				
				string strSQLSelect = string.Format("SELECT * FROM SMS_PackageStatusDetailSummarizer WHERE PackageID = \"{0}\"", EscapeWql(PackageID));
				ManagementObjectSearcher objOMS = new ManagementObjectSearcher(new ObjectQuery(strSQLSelect));
				objOMS.Scope = m_oConnection;

				string strSiteCode = "";
				string strSiteName = "";
				
				string strTargeted = "";
				string strInstalled = "";
				string strRetrying = "";
				string strFailed = "";
				string strSummaryDate = "";
				
				// If the summarizer returns several objects, the last one's values are used for
				// every row.
				foreach (ManagementObject objInst in objOMS.Get())
				{
					strSiteCode = objInst["SiteCode"].ToString();
					strSiteName = objInst["SiteName"].ToString();
					strTargeted = objInst["Targeted"].ToString();
					strInstalled = objInst["Installed"].ToString();
					strRetrying = objInst["Retrying"].ToString();
					strFailed = objInst["Failed"].ToString();
					if(objInst["SummaryDate"] != null)
					{
						strSummaryDate = GetDateInSMSDisplayFormat(objInst["SummaryDate"].ToString());
					}
				}


				strSQLSelect = string.Format("SELECT * FROM SMS_PackageStatusDistPointsSummarizer WHERE PackageID = \"{0}\"", EscapeWql(PackageID));

				ManagementObjectSearcher objNestedOMS = new ManagementObjectSearcher(new ObjectQuery(strSQLSelect));
				objNestedOMS.Scope = m_oConnection;

				int nRowCnt = 0;
				foreach (ManagementObject objInst in objNestedOMS.Get())
				{
					nRowCnt++;
					string strServerNALPath = "";
					try
					{
						strServerNALPath = objInst["ServerNALPath"].ToString();
					}
					catch( Exception   )
					{
						if( m_traceObj != null )
							m_traceObj.LogError("Could not get ServerNALPath in GetPackageStatus() of  SMSConfigure.cs");
					}

					// strSummaryDate is not reset per row, so a row whose own SummaryDate is null
					// shows the previous row's value or the package-wide date.
					DataRow drNewRow = dsPkgStatus.Tables[0].NewRow();
					//Date and Time
					if(objInst["SummaryDate"] != null)
					{
						strSummaryDate = GetDateInSMSDisplayFormat(objInst["SummaryDate"].ToString());

					}
					string strLastCopied = "";
					if(objInst["LastCopied"] != null)
					{
						strLastCopied = GetDateInSMSDisplayFormat(objInst["LastCopied"].ToString());
					}
					string strSrcVersion = "";
					if(objInst["SourceVersion"] != null)
					{
						strSrcVersion = objInst["SourceVersion"].ToString();
					}
					// An empty or missing source version is shown as "0".
					if(strSrcVersion.Length <= 0)
						strSrcVersion = "0";

					//--------------------------
					//Fill in this new DataRow 
					//--------------------------
					drNewRow["Site"] = strSiteName + "-" + strSiteCode;
									
					string[] strDisplay = null; 
					string strNALType = "", strNetwokOSPath = "";
					string[] strNetConn = null;
					// The DistPoint column gets the parsed display name when the NAL path can be
					// unpacked, and the raw path otherwise.
					if( UnPackNALPath(strServerNALPath, ref strDisplay , ref strNALType, ref strNetwokOSPath, ref strNetConn))
					{
						SMSHelper objhelper = new SMSHelper(m_traceObj);
						drNewRow["DistPoint"] = objhelper.ParseSMSDisplayName(strDisplay[0]);
						if( m_traceObj != null )
							m_traceObj.LogInfo( string.Format("strDisplay[0] is: {0} and drNewRow[DistPoint] is: {1} in GetPackageStatus() of SMSConfigure.cs", strDisplay[0], drNewRow["DistPoint"]) );
					}
					else
					{
						drNewRow["DistPoint"] = strServerNALPath;
						m_traceObj.LogError( string.Format( "Unable to unpack the NALPath:{0} in GetPackageStatus() of SMSConfigure.cs", strServerNALPath ) );
					}
					// State codes 0 to 6 map to text in GetStateString, and any other code gives
					// an empty string. A null State converts to 0 and is shown as Installed.
					drNewRow["State"] = GetStateString( Convert.ToInt32(objInst["State" ]) );
					drNewRow["SummaryDate"] = strSummaryDate;
					drNewRow["LastCopied"] = strLastCopied;
					drNewRow["SrcVersion"] = strSrcVersion;
					drNewRow["Targeted"] = strTargeted;
					drNewRow["Installed"] = strInstalled;
					drNewRow["Retrying"] = strRetrying;
					drNewRow["Failed"] = strFailed;
					
					string strPath = "";
					try 
					{
						strPath = objInst["SourceNALPath"].ToString();

						// The source NAL path is unpacked with the same ref variables. On success
						// the Path column shows its NetworkOSPath, otherwise the raw NAL path.
						bool bRet = UnPackNALPath(strPath, ref strDisplay, ref strNALType, ref strNetwokOSPath, ref strNetConn);
						
						if(m_traceObj != null)
							m_traceObj.LogInfo(string.Format("SourceNALPath:{0} & NetworkOSPath:{1}", strPath, strNetwokOSPath));
						
						if( bRet )
							strPath = strNetwokOSPath;
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError("Could not get SourceNALPath in GetPackageStatus() of  SMSConfigure.cs :"+e.Message);
					}
					
					drNewRow["Path"] = strPath;
					//--------------------------
 					//Add the new row
 					//--------------------------
					dsPkgStatus.Tables[0].Rows.Add(drNewRow);
				}
				if(nRowCnt <= 0)
				{
					DataRow drRow = dsPkgStatus.Tables[0].NewRow();
					drRow["Site"] = strSiteName + "-" + strSiteCode;
					drRow["Targeted"] = strTargeted;
					drRow["Installed"] = strInstalled;
					drRow["Retrying"] = strRetrying;
					drRow["Failed"] = strFailed;
					drRow["SummaryDate"] = strSummaryDate;
					
					dsPkgStatus.Tables[0].Rows.Add(drRow);
				}
			}
			catch( Exception oException )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in GetPackageStatus() of SMSConfigure.cs", oException.ToString() ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return dsPkgStatus;
		}

		/// <summary>
		/// Builds one row per distinct AdvertisementID of the package from
		/// SMS_AdvertisementStatusRootSummarizer. Each column is copied in its own try, so one
		/// missing or malformed property only leaves that cell empty and is logged. The site column
		/// shows the code and then the name from the cached GetSiteName. The two times are
		/// reformatted the same way as GetDateInSMSDisplayFormat.
		/// </summary>
		public DataSet GetPkgAdvertismentStatus(string PackageID)
		{

			DataSet dsPkgAdmStatus = new DataSet();
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in GetPkgAdvertismentStatus() of SMSConfigure.cs");

				if( Connect() == false )
					return dsPkgAdmStatus;

				DataTable dtPkgAdmStatus = new DataTable();
				dtPkgAdmStatus.Columns.Add("AdvID");
				dtPkgAdmStatus.Columns.Add("AdvName");
				dtPkgAdmStatus.Columns.Add("Site");
				dtPkgAdmStatus.Columns.Add("TargetCollection");
				dtPkgAdmStatus.Columns.Add("Program");
				dtPkgAdmStatus.Columns.Add("AvailableAfter");
				dtPkgAdmStatus.Columns.Add("ExpiresAfter");
				dtPkgAdmStatus.Columns.Add("Received");
				dtPkgAdmStatus.Columns.Add("Failures");
				dtPkgAdmStatus.Columns.Add("ProgramsStarted");
				dtPkgAdmStatus.Columns.Add("ProgramErrors");
				dtPkgAdmStatus.Columns.Add("ProgramSuccess");
				
				dsPkgAdmStatus.Tables.Add(dtPkgAdmStatus);
				
				string strSQLSelect = string.Format("SELECT * FROM SMS_AdvertisementStatusRootSummarizer WHERE PackageID = \"{0}\"", EscapeWql(PackageID) );
				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( new ObjectQuery( strSQLSelect ) ); 
				objOMS.Scope = m_oConnection;

				ManagementObjectCollection objInstCollection =objOMS.Get();
				ArrayList arrAdvIds = new ArrayList( 100 );
				foreach( ManagementObject objInst in objInstCollection)
				{	
					DataRow drNewRow = null;
					try 
					{
						string strAdvertIsmentID = objInst["AdvertisementID"].ToString();
						// Later occurrences of an AdvertisementID already seen are skipped.
						// ArrayList.IndexOf is a linear scan, so each check costs more as the
						// number of advertisements grows.
						if( arrAdvIds.IndexOf( strAdvertIsmentID ) >= 0 )
						{
							continue;
						}
						arrAdvIds.Add( strAdvertIsmentID );
						drNewRow = dsPkgAdmStatus.Tables[0].NewRow();
						drNewRow["AdvID"] = strAdvertIsmentID;
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					try 
					{
						drNewRow["AdvName"] = objInst["AdvertisementName"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}
					try 
					{
						string strSrcSiteId = objInst["SourceSite"].ToString();
						string strSiteName = GetSiteName(strSrcSiteId);
						drNewRow["Site"] = strSrcSiteId + "-" + strSiteName;
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}
					try 
					{
						drNewRow["TargetCollection"] = objInst["CollectionName"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}
					try 
					{
						drNewRow["Program"] = objInst["ProgramName"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}
			
					try 
					{
						string strPresentTime = objInst["PresentTime"].ToString();
						strPresentTime = strPresentTime.Substring(4, 2) + "/" + strPresentTime.Substring(6, 2) + "/" + strPresentTime.Substring(0, 4) + " " + strPresentTime.Substring(8, 2) + ":" + strPresentTime.Substring(10, 2) + ":" + strPresentTime.Substring(12, 2);
						strPresentTime = Convert.ToDateTime(strPresentTime).ToLongTimeString() + " " + Convert.ToDateTime(strPresentTime).ToShortDateString();

						drNewRow["AvailableAfter"] = strPresentTime;
					}
					catch( Exception )
					{
						// If reformatting fails, the raw WMI datetime string is shown instead.
						drNewRow["AvailableAfter"] = objInst["PresentTime"].ToString();
					}

					try
					{
						string strExpiryTime = objInst["ExpirationTime"].ToString();
						// This exact value is treated as no expiry and shown as "Never". Any other
						// value is reformatted, and a failure leaves the cell empty.
						if( strExpiryTime.Equals("19900101000000.000000+***") )
						{
							drNewRow["ExpiresAfter"] = "Never";
						}
						else
						{
							strExpiryTime = strExpiryTime.Substring(4, 2) + "/" + strExpiryTime.Substring(6, 2) + "/" + strExpiryTime.Substring(0, 4) + " " + strExpiryTime.Substring(8, 2) + ":" + strExpiryTime.Substring(10, 2) + ":" + strExpiryTime.Substring(12, 2);
							strExpiryTime = Convert.ToDateTime(strExpiryTime).ToLongTimeString() + " " + Convert.ToDateTime(strExpiryTime).ToShortDateString();
							drNewRow["ExpiresAfter"] = strExpiryTime;
						}
					}
					catch( Exception e)
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}
					
					try 
					{
						drNewRow["Received"] = objInst["AdvertisementsReceived"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					try 
					{
						drNewRow["Failures"] = objInst["AdvertisementsFailed"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					try 
					{
						drNewRow["ProgramsStarted"] = objInst["ProgramsStarted"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					try 
					{
						drNewRow["ProgramErrors"] = objInst["ProgramsFailed"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					try 
					{
						drNewRow["ProgramSuccess"] = objInst["ProgramsSucceeded"];
					}
					catch( Exception e )
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", e.ToString() ) );
					}

					dsPkgAdmStatus.Tables[0].Rows.Add(drNewRow);
				}	
			}
			catch( Exception oException )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in GetPkgAdvertismentStatus() of SMSConfigure.cs", oException.ToString() ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return dsPkgAdmStatus;
		}

		/// <summary>
		/// Resolves a server PackageID to the package Name. The per-instance cache is checked
		/// before Connect, and misses are cached as empty strings as well.
		/// </summary>
		public string GetPackageName(string PackageID)
		{
			string strPkgName = "";

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in GetPackageName() of SMSConfigure.cs");

				try
				{
					if( m_hashtblPackageNameCache[PackageID] != null )
					{
						return Convert.ToString( m_hashtblPackageNameCache[PackageID] );
					}
				}
				catch( Exception )
				{
				}

				if( Connect() == false )
					return strPkgName;

				ManagementObjectSearcher objOMS = new ManagementObjectSearcher(new ObjectQuery(string.Format("SELECT Name FROM SMS_Package WHERE PackageID = \"{0}\"", EscapeWql(PackageID) ) ) ); 
				objOMS.Scope = m_oConnection;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					strPkgName = ((ManagementObject)objInst)["Name"].ToString() ?? "";
				}

				try
				{
					m_hashtblPackageNameCache[PackageID] = strPkgName;
				}
				catch( Exception )
				{
				}
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in GetPackageName() of SMSConfigure.cs" ,e.ToString() ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return strPkgName;
		}

		/// <summary>
		/// Used in GetPackageStatus()
		/// </summary>
		private string GetStateString(int stateCode)
		{
			string strState ="";
			// Codes outside 0 to 6 match no case and return the empty string.
			switch (stateCode)
			{
				case 0:
					strState = "Installed";
					break;
				case 1:
					strState = "Install Pending";
					break;
				case 2:
					strState = "Install Retrying";
					break;
				case 3:
					strState = "Install Failed";
					break;
				case 4:
					strState = "Removal Pending";
					break;
				case 5:
					strState = "Removal Retrying";
					break;
				case 6:
					strState = "Removal Failed";
					break;
			}
			return strState;
		}

		/// <summary>
		/// Loads a package definition file into the server and returns the PDFID it assigns, or 0
		/// on failure. The file text and path go to SMS_PDF_Package.LoadPDF, which answers with the
		/// names of the icon files it needs. Each icon is read from the PDF's own directory and
		/// sent with LoadIconForPDF. The ID is assigned before the icons are loaded, so a missing
		/// icon file still returns the nonzero ID while logging and appending an error line.
		/// </summary>
		public uint LoadPDF(string strPDFFileLoc )
		{
			uint uPDFID =0;
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in LoadPDF() of SMSConfigure.cs.  strPDFFIleLoc = {0}", strPDFFileLoc) );

				if( Connect() == false )
					return uPDFID;

				ManagementClass pdfPkgObj = new ManagementClass( "SMS_PDF_Package" );
				pdfPkgObj.Scope = m_oConnection;

				string strDir = Path.GetDirectoryName(strPDFFileLoc);

				ManagementBaseObject versionInParams = pdfPkgObj.GetMethodParameters("LoadPDF");
				versionInParams["PDFFileName"] = strPDFFileLoc;
				// The whole file is read as text; StreamReader detects a byte order mark and
				// otherwise uses UTF-8.
				StreamReader sr = new StreamReader( strPDFFileLoc );
				versionInParams["PDFFile"] =  sr.ReadToEnd();
				ManagementBaseObject outParams = pdfPkgObj.InvokeMethod("LoadPDF", versionInParams, null);
				uPDFID = (uint)outParams["PDFID"];

				string[] arrIconNames = (string[])outParams["RequiredIconNames"];
				int nd1 = arrIconNames.GetLowerBound(0);
				int nd2 = arrIconNames.GetUpperBound(0);
				int i =0;
				long nSize = 0;

				for( i = nd1; i <= nd2; i++)
				{
					BinaryReader  icoReader = new BinaryReader(new System.IO.FileStream( Path.Combine( strDir, arrIconNames[i] ), FileMode.Open, FileAccess.Read ) );
					nSize = icoReader.BaseStream.Length;
					byte[] byteIco = new Byte[nSize];
					icoReader.BaseStream.Read(byteIco, 0, (int)nSize);
      					
					// InvokeMethod with an object array passes arguments by position: the PDFID,
					// the icon file name and the icon bytes, in that order.
					object[] oIcoData = new object[3];
					oIcoData[0] = uPDFID;
					oIcoData[1] = arrIconNames[i];
					oIcoData[2] = byteIco;

					pdfPkgObj.InvokeMethod( "LoadIconForPDF", oIcoData);
				}
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in LoadPDF() of SMSConfigure.cs",e.ToString() ) );

				m_sErrorMessage += "Error in loading PDF Data into Configuration Manager\r\n";
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return uPDFID;
		}

		/// <summary>
		/// Copies the package and program data of a loaded PDF into the AMS tables. GetPDFData
		/// returns the package as an embedded PackageData object and the programs as a ProgramData
		/// array. The package row for nPackageInternalID is overwritten with the PDF's values and
		/// icon, and only if exactly one row changes are the programs inserted. The program
		/// import's result is ignored, so true means the package row was updated.
		/// </summary>
		public bool UpdatePackagewithPDFData(int nPackageInternalID, uint nPDFID)
		{
			bool bRetVal = false;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in UpdatePackagewithPDFData() of SMSConfigure.cs. nPackageInternalID={0}, nPDFID={1}", nPackageInternalID, nPDFID) );

				if( Connect() == false )
					return bRetVal;

				DBProvider dbProvider = GetDBProvider();
				if( dbProvider == null )
					return bRetVal;

				ManagementClass pdfPkgObj = new ManagementClass( "SMS_PDF_Package" );
				pdfPkgObj.Scope = m_oConnection;
			
				ManagementBaseObject versionInParams = pdfPkgObj.GetMethodParameters("GetPDFData");
				versionInParams["PDFID"] = nPDFID;
				ManagementBaseObject outParams0 = pdfPkgObj.InvokeMethod("GetPDFData", versionInParams, null);
				
				// A null PackageData skips both the package update and the program import, and the
				// method still returns true.
				ManagementBaseObject outParams = (ManagementBaseObject)outParams0["PackageData"];
				if(outParams != null)
				{
					byte[] objIco = (byte[])outParams["Icon"];
					int nIcoSize = Convert.ToInt32(outParams["IconSize"]);

					IDataParameter[] parameters = null;
					object oObject = DBNull.Value;
					// A null Icon is stored as DBNull, while IconSize still comes from the PDF's
					// own IconSize value.
					if(objIco != null)
					{
						oObject = objIco;
					}

					string sqlIcoTxt ="";
					// Oracle binds the icon as :Icon with a parameter of that name. Other
					// providers bind @IcoData, whose placeholder text is inserted through the {20}
					// slot. Boolean properties are stored as 0 or 1 through Convert.ToByte, and
					// every string goes through EscapeSql. Only the Oracle variant writes Language
					// without the N prefix.
					if( m_dsType == DBEntityBase.enDataSourceType.Oracle )
					{
						parameters = new IDataParameter[1];
					
						IDataParameter param = dbProvider.CreateParameter("Icon", DbType.Binary, nIcoSize, ParameterDirection.Input, "Icon");
						param.SourceVersion = DataRowVersion.Current;
						param.Value = oObject;
						parameters[0] = param;
					
						sqlIcoTxt = string.Format("UPDATE AMS_SMSPackageProperties SET Description=N'{0}', ForcedDisconnectDelay={1}, ForcedDisconnectEnabled={2}, ForcedDisconnectNumRetries={3}, IconSize={4}, IgnoreAddressSchedule={5}, Language='{6}', Manufacturer=N'{7}', MIFFilename=N'{8}', MIFName=N'{9}', MIFPublisher=N'{10}', MIFVersion=N'{11}', \"Name\"=N'{12}', PkgFlags={13}, PreferredAddressType=N'{14}', Priority={15}, RefreshPkgSourceFlag={16}, ShareName=N'{17}', ShareType={18}, Version=N'{19}', Icon=:Icon WHERE PackageInternalID={20}", EscapeSql(outParams["Description"]), outParams["ForcedDisconnectDelay"], Convert.ToByte(outParams["ForcedDisconnectEnabled"]), outParams["ForcedDisconnectNumRetries"], nIcoSize, Convert.ToByte(outParams["IgnoreAddressSchedule"]), EscapeSql(outParams["Language"]), EscapeSql(outParams["Manufacturer"]), EscapeSql(outParams["MIFFilename"]), EscapeSql(outParams["MIFName"]), EscapeSql(outParams["MIFPublisher"]), EscapeSql(outParams["MIFVersion"]), EscapeSql(outParams["Name"]), outParams["PkgFlags"], EscapeSql(outParams["PreferredAddressType"]), outParams["Priority"], Convert.ToByte(outParams["RefreshPkgSourceFlag"]), EscapeSql(outParams["ShareName"]), outParams["ShareType"], EscapeSql(outParams["Version"]), nPackageInternalID );
					}
					else
					{
						parameters = new IDataParameter[1];
						IDataParameter param = dbProvider.CreateParameter("IcoData", DbType.Binary, nIcoSize, ParameterDirection.Input, "Icon");
						param.SourceVersion = DataRowVersion.Current;
						param.Value = oObject;
						parameters[0] = param;

						sqlIcoTxt = string.Format("UPDATE AMS_SMSPackageProperties SET Description=N'{0}', ForcedDisconnectDelay={1}, ForcedDisconnectEnabled={2}, ForcedDisconnectNumRetries={3}, IconSize={4}, IgnoreAddressSchedule={5}, Language=N'{6}', Manufacturer=N'{7}', MIFFilename=N'{8}', MIFName=N'{9}', MIFPublisher=N'{10}', MIFVersion=N'{11}', \"Name\"=N'{12}', PkgFlags={13}, PreferredAddressType=N'{14}', Priority={15}, RefreshPkgSourceFlag={16}, ShareName=N'{17}', ShareType={18}, Version=N'{19}', Icon={20} WHERE PackageInternalID={21}", EscapeSql(outParams["Description"]), outParams["ForcedDisconnectDelay"], Convert.ToByte(outParams["ForcedDisconnectEnabled"]), outParams["ForcedDisconnectNumRetries"], nIcoSize, Convert.ToByte(outParams["IgnoreAddressSchedule"]), EscapeSql(outParams["Language"]), EscapeSql(outParams["Manufacturer"]), EscapeSql(outParams["MIFFilename"]), EscapeSql(outParams["MIFName"]), EscapeSql(outParams["MIFPublisher"]), EscapeSql(outParams["MIFVersion"]), EscapeSql(outParams["Name"]), outParams["PkgFlags"], EscapeSql(outParams["PreferredAddressType"]), outParams["Priority"], Convert.ToByte(outParams["RefreshPkgSourceFlag"]), EscapeSql(outParams["ShareName"]), outParams["ShareType"], EscapeSql(outParams["Version"]), "@IcoData", nPackageInternalID );
					}

					if( dbProvider.ExecuteNonQuery( CommandType.Text, sqlIcoTxt, parameters ) != 1 )
					{
						m_sErrorMessage += "Error in retrieving PDF information from Configuration Manager\r\n";
						return bRetVal;
					}
					
					// ProgramData is read from the outer method result, not from PackageData.
					ManagementBaseObject[] oPrograms = (ManagementBaseObject[])outParams0["ProgramData"];
					UpdateProgramsArrayFromPDFData(oPrograms, nPackageInternalID, dbProvider);

				}
				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in UpdatePackagewithPDFData() of SMSConfigure.cs",e.ToString() ) );

				m_sErrorMessage += "Error in retrieving PDF information from Configuration Manager\r\n";
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Inserts one AMS_SMSPrograms row per PDF program, marked IsDirty 1 and IsDeleted 0. It
		/// then inserts one AMS_SMSProgramOSDetails row per supported platform, keyed by the new
		/// program ID. Strings are quoted by doubling single quotes inline. A null program array
		/// returns false; an insert that returns 0 is logged and its platforms are skipped.
		/// </summary>
		private bool UpdateProgramsArrayFromPDFData(ManagementBaseObject[] arrPrograms, int nPackageInternalID, DBProvider dbProvider)
		{
			bool	bRetVal = false;
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in UpdateProgramsArrayFromPDFData() of SMSConfigure.cs. nPackageInternalID={0}", nPackageInternalID ) );

				
				if( arrPrograms == null)
				{
					if( m_traceObj != null )
						m_traceObj.LogInfo( string.Format("No Programs found in UpdateProgramsArrayFromPDFData() of SMSConfigure.cs. nPackageInternalID={0}", nPackageInternalID ) );
					return bRetVal;
				}

				int nd1 = arrPrograms.GetLowerBound(0);
				int nd2 = arrPrograms.GetUpperBound(0);
				int i = 0;
				int nProgramInternalID = 0;
				int nIcoSize = 0;

				for( i = nd1; i <= nd2; i++)
				{
					// IconSize is read even when Icon is null, and it is used both as the stored
					// IconSize and as the size of the binary parameter.
					nIcoSize = Convert.ToInt32(arrPrograms[i]["IconSize"]);

					string sqlText ="";
					
					byte[] objIco = (byte[])arrPrograms[i]["Icon"];

					IDataParameter[] parameters = null;
					object oObject = DBNull.Value;
					if(objIco != null)
					{
						oObject = objIco;
					}

					if( m_dsType == DBEntityBase.enDataSourceType.Oracle )
					{
						parameters = new IDataParameter[1];
						IDataParameter param = dbProvider.CreateParameter("Icon", DbType.Binary, nIcoSize, ParameterDirection.Input, "Icon");
						param.SourceVersion = DataRowVersion.Current;
						param.Value = oObject;
						parameters[0] = param;
					
						sqlText = string.Format("INSERT INTO AMS_SMSPrograms(PackageInternalID_, CommandLine, \"Comment\", DependentProgram, Description, DiskSpaceReq, DriveLetter, Duration, IconSize, ProgramFlags, ProgramName, Requirements, WorkingDirectory, IsDirty, IsDeleted, RemovalKey,Icon) VALUES ({0}, N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', {7}, {8}, {9}, N'{10}', N'{11}', N'{12}', 1, 0, N'{13}',:Icon)",nPackageInternalID,  arrPrograms[i]["CommandLine"].ToString().Replace("'", "''"), arrPrograms[i]["Comment"].ToString().Replace("'", "''"), arrPrograms[i]["DependentProgram"].ToString().Replace("'", "''"), arrPrograms[i]["Description"].ToString().Replace("'", "''"), arrPrograms[i]["DiskSpaceReq"].ToString().Replace("'", "''"), arrPrograms[i]["DriveLetter"].ToString().Replace("'", "''"), arrPrograms[i]["Duration"], nIcoSize, arrPrograms[i]["ProgramFlags"], arrPrograms[i]["ProgramName"].ToString().Replace("'", "''"), arrPrograms[i]["Requirements"].ToString().Replace("'", "''"), arrPrograms[i]["WorkingDirectory"].ToString().Replace("'", "''"), arrPrograms[i]["RemovalKey"].ToString().Replace("'", "''") );
					}
					else
					{
						parameters = new IDataParameter[1];
						IDataParameter param = dbProvider.CreateParameter("IcoData", DbType.Binary, nIcoSize, ParameterDirection.Input, "Icon");
						param.SourceVersion = DataRowVersion.Current;
						param.Value = oObject;
						parameters[0] = param;

						sqlText = string.Format("INSERT INTO AMS_SMSPrograms(PackageInternalID_, CommandLine, Comment, DependentProgram, Description, DiskSpaceReq, DriveLetter, Duration, IconSize, ProgramFlags, ProgramName, Requirements, WorkingDirectory, Icon, IsDirty, IsDeleted, RemovalKey) VALUES ({0}, N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', {7}, {8}, {9}, N'{10}', N'{11}', N'{12}', {13}, 1, 0, N'{14}')",nPackageInternalID,  arrPrograms[i]["CommandLine"].ToString().Replace("'", "''"), arrPrograms[i]["Comment"].ToString().Replace("'", "''"), arrPrograms[i]["DependentProgram"].ToString().Replace("'", "''"), arrPrograms[i]["Description"].ToString().Replace("'", "''"), arrPrograms[i]["DiskSpaceReq"].ToString().Replace("'", "''"), arrPrograms[i]["DriveLetter"].ToString().Replace("'", "''"), arrPrograms[i]["Duration"], nIcoSize, arrPrograms[i]["ProgramFlags"], arrPrograms[i]["ProgramName"].ToString().Replace("'", "''"), arrPrograms[i]["Requirements"].ToString().Replace("'", "''"), arrPrograms[i]["WorkingDirectory"].ToString().Replace("'", "''"), "@IcoData", arrPrograms[i]["RemovalKey"].ToString().Replace("'", "''") );
					}

					// The returned value is used as the new ProgramInternalID for the platform
					// rows below, and 0 is treated as a failed insert.
					nProgramInternalID = Convert.ToInt32(dbProvider.InsertRowinTableWithIdentityColumn(CommandType.Text, sqlText, parameters));

					if(nProgramInternalID == 0)
					{
						if( m_traceObj != null )
							m_traceObj.LogError( string.Format("Error in loading program entry for Program:{0} in UpdatePackagewithPDFData() of SMSConfigure.cs", arrPrograms[i]["ProgramName"] ));
					}
					else
					{
						ManagementBaseObject[] oarrOS = (ManagementBaseObject[])arrPrograms[i]["SupportedOperatingSystems"];
						if( oarrOS != null && oarrOS.Length > 0 )
						{
							int nOSeNd1 = oarrOS.GetLowerBound(0);
							int nOSeNd2 = oarrOS.GetUpperBound(0);
							string stOSDisplayName = null;

							// The fallback display text is the Name, then " (Platform)" when
							// present, then two spaces and MinVersion, then "-MaxVersion", or only
							// "+" when MaxVersion is 99.99.9999.9999. Example: Name N, Platform P,
							// MinVersion A and MaxVersion B give "N (P)  A-B". A matching
							// platform's DisplayText replaces it, so ConfigureProgramEntry can
							// find the platform again by the stored text.
							for(int j = nOSeNd1; j <= nOSeNd2; j++)
							{
								stOSDisplayName = oarrOS[j]["Name"].ToString();

								if(oarrOS[j]["Platform"] != null &&  oarrOS[j]["Platform"].ToString().Length > 0 )
								{
									stOSDisplayName = stOSDisplayName  + " (" + oarrOS[j]["Platform"].ToString() + ")";
								}
				
								if( oarrOS[j]["MinVersion"] != null && oarrOS[j]["MinVersion"].ToString().Length > 0 )
								{
									stOSDisplayName = stOSDisplayName + "  " + oarrOS[j]["MinVersion"].ToString();
								}
					
								if( oarrOS[j]["MaxVersion"] != null )
								{
									string strMaxVer = oarrOS[j]["MaxVersion"].ToString();
									if( strMaxVer.Length > 0 )
									{
										if( strMaxVer.Equals("99.99.9999.9999") )
										{
											stOSDisplayName +="+";
										}
										else
										{
											stOSDisplayName = stOSDisplayName + "-" + oarrOS[j]["MaxVersion"].ToString();
										}
									}
								}
		
								//Because ubyte[] fields are not passed in the instances, we need to retrieve it 
								//by a seperate query and pass it to the package
								sqlText = string.Format("SELECT * FROM SMS_SupportedPlatforms WHERE OSMaxVersion='{0}' AND OSMinVersion='{1}' AND OSName='{2}' AND OSPlatform= '{3}'", EscapeWql(oarrOS[j]["MaxVersion"]), EscapeWql(oarrOS[j]["MinVersion"]), EscapeWql(oarrOS[j]["Name"]), EscapeWql(oarrOS[j]["Platform"]));
								ManagementObjectSearcher objOMS = new ManagementObjectSearcher(sqlText);
								objOMS.Scope = m_oConnection;
								foreach (ManagementObject objInst in objOMS.Get())
								{
									stOSDisplayName =  (string)((ManagementObject)objInst).GetPropertyValue("DisplayText");
								}
								
								sqlText = string.Format("INSERT INTO AMS_SMSProgramOSDetails(PROGRAMINTERNALID_, OSDisplayText) VALUES ({0}, N'{1}')", nProgramInternalID, EscapeSql(stOSDisplayName));
								if( dbProvider.ExecuteNonQuery( CommandType.Text, sqlText ) != 1 && m_traceObj != null )
									m_traceObj.LogError( string.Format("Unable to create OS entry for program  in UpdatePackagewithPDFData() of SMSConfigure.cs. ProgramName:'{0}', OSName:'{1}'", arrPrograms[i]["ProgramName"], oarrOS[j]["Name"] )); 
							}
						}
					}
				}
				bRetVal = true;
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in UpdateProgramsArrayFromPDFData() of SMSConfigure.cs" , e.ToString() ) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Returns the DBProvider stored in the web session under DbProvider, after checking that
		/// m_dsType is a valid data source. Either failure appends an error line and returns null.
		/// Outside a request HttpContext.Current is null, and the exception is logged, also giving
		/// null.
		/// </summary>
		private DBProvider GetDBProvider()
		{
            DBProvider dbProvider = null;

			try
			{
				if( DBEntityBase.IsValidDataSource( m_dsType ) == false )
				{
					m_sErrorMessage += "Invalid DataSrcType in GetDBProvider() of SMSConfigure.cs\r\n";
					if( m_traceObj != null )
					m_traceObj.LogError("Invalid DataSrcType in GetDBProvider() of SMSConfigure.cs" );
					return dbProvider;
				}
				dbProvider = (DBProvider)HttpContext.Current.Session["DbProvider"];
				
				if(dbProvider == null)
					m_sErrorMessage +="Error in accessing Database\r\n";
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception: {0} in GetDBProvider() of SMSConfigure.cs", e.Message) );
			}

			return dbProvider;
		}

		/// <summary>
		/// Resolves a collection ID to its name through the per-instance cache, which is checked
		/// before logging or connecting. Misses are cached as empty strings.
		/// </summary>
		public string GetCollectionName(string strCollID)
		{
			string strCollectionName = "";
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_hashtblCollNameCache[strCollID] != null )
				{
					return m_hashtblCollNameCache[strCollID].ToString();
				}
				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in GetCollectionName() of SMSConfigure.cs. strCollID='{0}'", strCollID) );

				if( Connect() == false )
					return strCollectionName;

				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( string.Format("SELECT Name FROM SMS_Collection WHERE CollectionID='{0}'", EscapeWql(strCollID) ) ); 
				objOMS.Scope = m_oConnection;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					strCollectionName = ((ManagementObject)objInst)["Name"].ToString();
				}
						
				m_hashtblCollNameCache[strCollID] = strCollectionName;
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} occurred in GetCollectionName() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			if( m_traceObj != null )
				m_traceObj.LogVerbose( string.Format("Value returned from GetCollectionName() of SMSConfigure.cs is:'{0}' for strCollID='{1}'", strCollectionName, strCollID ) );

			return strCollectionName;
		}

		/// <summary>
		/// Returns the direct children of the root collection COLLROOT as CollectionProperties with
		/// ID and name. Deeper levels are not read here, and each entry's child list starts empty.
		/// The list is created up front, so callers get an empty list, never null, when Connect
		/// fails or a query throws.
		/// </summary>
		public ArrayList BrowseCollections()
		{
			ArrayList sarrCollProps = null;
			sarrCollProps = new ArrayList();
			if( m_traceObj != null )
				m_traceObj.LogAlways( "Entered BrowseCollections, initialised array" );

			try
			{
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in BrowseCollections() of SMSConfigure.cs");

				if(Connect())
				{
					// bConnectAgain is false because Connect has just succeeded on the shared
					// scope.
					BrowseChildrenofParentCollection("COLLROOT", ref sarrCollProps, false);
				}
			}
			catch( Exception oException )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} occurred in BrowseCollections() of SMSConfigure.cs",oException.Message) );
			}
			return sarrCollProps;
		}

		/// <summary>
		/// Appends to arrList one CollectionProperties per subcollection of strParentCollID,
		/// reading its name with a second query per child. Pass bConnectAgain as true when the
		/// shared scope may not be open yet. Entries added before an exception stay in the list.
		/// </summary>
		public void BrowseChildrenofParentCollection(string strParentCollID, ref ArrayList arrList, bool bConnectAgain)
		{
			bool bImpersonate = false;

			try
			{
				if(CheckDomain())
					bImpersonate = ImpersonateUser.impersonateValidUser(m_UserName,m_DomainName,m_sPassword);

				if( bConnectAgain && !Connect() )
					return;

				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( string.Format("SELECT * FROM SMS_CollectToSubCollect WHERE parentCollectionID='{0}'", EscapeWql(strParentCollID)) ); 
				objOMS.Scope = m_oConnection;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					CollectionProperties cprop = new CollectionProperties();
					cprop.m_arrChildColl = new ArrayList();
					cprop.m_strCollID = objInst["subCollectionID"].ToString();

					ManagementObjectSearcher objChildOMS = new ManagementObjectSearcher( string.Format("SELECT Name FROM SMS_Collection where CollectionID='{0}'", EscapeWql(cprop.m_strCollID)) ); 
					objChildOMS.Scope = m_oConnection;
				
					foreach (ManagementObject chldObjInst in objChildOMS.Get())
					{
						cprop.m_strCollName = chldObjInst["Name"].ToString();
					}
					arrList.Add(cprop); 
				}
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in BrowseChildrenofParentCollection() of SMSConfigure.cs",e.Message));
			}
			finally
			{
				if(bImpersonate)
					ImpersonateUser.undoImpersonation();
			}
		}

		/// <summary>
		/// Packs the display qualifiers, NAL type, network OS path and connection qualifiers into a
		/// NAL path string through SMS_NAL_Methods.PackNALPath. Returns empty on any failure;
		/// UnPackNALPath does the reverse.
		/// </summary>
		public string GetNALPath(string[] strDisplay, string strNALType, string strOSPath, string[] strNetConn)
		{
			string strNALPath = "";
			
			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				
				if( m_traceObj != null )
					m_traceObj.LogVerbose("Entered in GetNALPath()of SMSConfigure.cs.");

				if( Connect() == false )
					return strNALPath;

				ManagementClass NALMethod = new ManagementClass("SMS_NAL_Methods"); 
				NALMethod.Scope = m_oConnection;
				ManagementBaseObject NALParams = NALMethod.GetMethodParameters("PackNALPath");
				NALParams["DisplayQualifiers"] = strDisplay;
				NALParams["NALType"] = strNALType;
				NALParams["NetworkOSPath"] = strOSPath ;
				NALParams["NetworkConnectionQualifiers"] = strNetConn;
				ManagementBaseObject outParams = NALMethod.InvokeMethod("PackNALPath", NALParams, null);
				strNALPath = outParams["NALPath"].ToString();
			}
			catch( Exception e )
			{
				if( m_traceObj != null )
					m_traceObj.LogError(string.Format("Exception:{0} in GetNALPath() of SMSConfigure.cs",e.Message ));
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}
			return strNALPath;
		}

		/// <summary>
		/// Splits a NAL path into its parts through SMS_NAL_Methods.UnPackNALPath on the server, so
		/// even this parsing needs a working connection. The outputs are assigned in order, so on
		/// failure the refs assigned before the exception keep their new values while the result is
		/// false.
		/// </summary>
		public bool UnPackNALPath(string strNALPath, ref string[] strDisplay, ref string strNALType, ref string strNetworkOSPath, ref string[] strNetworkConnectionQualifiers)
		{
			bool bRetVal = false;

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in UnPackNALPath()of SMSConfigure.cs. strNALPath={0}", strNALPath) );

				if( Connect() == false )
					return bRetVal;

				ManagementClass NALMethod = new ManagementClass("SMS_NAL_Methods"); 
				NALMethod.Scope = m_oConnection;

				ManagementBaseObject NALParams = NALMethod.GetMethodParameters("UnPackNALPath");
				NALParams["NALPath"] = strNALPath;
				ManagementBaseObject outParams = NALMethod.InvokeMethod("UnPackNALPath", NALParams, null);

				strDisplay =   (string[])outParams["DisplayQualifiers"];
				strNALType = outParams["NALType"].ToString();
				strNetworkOSPath = outParams["NetworkOSPath"].ToString();
				strNetworkConnectionQualifiers = (string[])outParams["NetworkConnectionQualifiers"];
			
				bRetVal = true;
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} in UnPackNALPath() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return bRetVal;
		}

		/// <summary>
		/// Looks up a collection ID by name. If several collections share the name, the last one
		/// returned is used. Not cached, unlike GetCollectionName.
		/// </summary>
		public string GetCollectionID(string strCollName)
		{
			string strCollID = "";

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( string.Format("Entered in GetCollectionID() of SMSConfigure.cs. strCollName='{0}'", strCollName) );

				if( Connect() == false )
					return strCollID;
				
				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( string.Format("SELECT CollectionID FROM SMS_Collection WHERE Name='{0}'", EscapeWql(strCollName) ) ); 

				objOMS.Scope = m_oConnection;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					strCollID = ((ManagementObject)objInst)["CollectionID"].ToString();
				}
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} occurred in GetCollectionID() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			if( m_traceObj != null )
				m_traceObj.LogVerbose( string.Format("Value returned from GetCollectionID() of SMSConfigure.cs is:'{0}' for strCollName='{1}'", strCollID, strCollName) );

			return strCollID;
		}

		/// <summary>
		/// Returns the ResourceType of the distribution point in this instance's site whose NALPath
		/// equals strNALPath exactly, stopping at the first match. Returns empty when none matches
		/// or a step fails.
		/// </summary>
		public string GetDistributionType(string strNALPath)
		{
			string strDistType = "";

			bool impersonate_success = false;

			try
			{
				if( CheckDomain() )
					impersonate_success = ImpersonateUser.impersonateValidUser( m_UserName, m_DomainName, m_sPassword );

				if( m_traceObj != null )
					m_traceObj.LogVerbose( "Entered in GetDistributionType() of SMSConfigure.cs" );

				if( Connect() == false )
					return strDistType;

				ManagementObjectSearcher objOMS = new ManagementObjectSearcher( string.Format("SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND SiteCode='{0}'", EscapeWql(m_sSiteCode)) ); 
				objOMS.Scope = m_oConnection;

				foreach (ManagementObject objInst in objOMS.Get())
				{
					if( ((ManagementObject)objInst)["NALPath"].ToString().Equals(strNALPath) )
					{
						strDistType = ((ManagementObject)objInst)["ResourceType"].ToString();
						break;
					}
				}
			}
			catch( Exception e)
			{
				if( m_traceObj != null )
					m_traceObj.LogError( string.Format("Exception:{0} occurred in GetDistributionType() of SMSConfigure.cs", e.Message) );
			}
			finally
			{
				if( impersonate_success )
					ImpersonateUser.undoImpersonation();
			}

			return strDistType;
		}
	}
}
