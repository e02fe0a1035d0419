/*
 * Supplies Active Directory attribute and class names to ILdapSchemaAttribute, along with its
 * naming-context look-ups, all of which read the server's root DSE through RootDse.Read. The
 * schema and base DN fall back to another root DSE attribute, or to a built path, when the
 * preferred attribute is missing. The NetBIOS name falls back to the first label of the domain's
 * DNS name. RootDse.Read tries two LDAP paths, releases each entry through LdapConnection.Release,
 * and turns every failure into null.
 */
using System;
using System.DirectoryServices;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// Active Directory: users (class user, sAMAccountName), groups (class group, member / memberOf),
	/// naming contexts read from the server's RootDSE.
	/// </summary>
	public class ADSchemaAttribute : ILdapSchemaAttribute
	{
		public String ObjectClass					{ get { return "objectClass"; } }
		public String UserClassNameAttribute		{ get { return "user"; } }
		public String UserNameAttribute				{ get { return "sAMAccountName"; } }
		public String FullName						{ get { return "displayName"; } }
		public String EmailAddress					{ get { return "mail"; } }
		public String GroupClassNameAttribute		{ get { return "group"; } }
		public String GroupNameAttribute			{ get { return "cn"; } }
		public String GroupMemberAttribute			{ get { return "member"; } }
		public String UserNameMemberOfAttribute		{ get { return "memberOf"; } }
		public String PrimaryGroupIdAttribute		{ get { return "primaryGroupID"; } }
		/// <summary>
		/// SSL binds add SecureSocketsLayer to Secure; non-SSL binds use Secure alone.
		/// </summary>
		public AuthenticationTypes SSLAuthType		{ get { return AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer; } }
		public AuthenticationTypes NonSSLAuthType	{ get { return AuthenticationTypes.Secure; } }
		public String[] PropertyNames				{ get { return new String[] { "mayContain", "mustContain", "systemMayContain", "systemMustContain" }; } }

		public String GetFormattedUserName( String strBaseDN, LdapEntry oEntry )
		{
			// Uses the entry's distinguishedName attribute; strBaseDN plays no part.
			return oEntry["distinguishedName"];
		}

		public String GetBSN( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			String strSchema = RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "schemaNamingContext" );
			// When schemaNamingContext can't be read, the path is built from the base DN, e.g.
			// DC=corp,DC=local gives CN=Schema,CN=Configuration,DC=corp,DC=local. The result is
			// null if the base DN is missing too.
			if ( String.IsNullOrEmpty( strSchema ) )
			{
				String strBase = GetBDN( strHostName, strHostPort, strUserName, strPassword );
				if ( !String.IsNullOrEmpty( strBase ) )
					strSchema	= "CN=Schema,CN=Configuration," + strBase;
			}
			return strSchema;
		}

		public String GetBDN( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			String strBase = RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "defaultNamingContext" );
			// Falls back to namingContexts, of which Read returns only the first value.
			return String.IsNullOrEmpty( strBase ) ? RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "namingContexts" ) : strBase;
		}

		public String GetHostName( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			String strHost = RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "dnsHostName" );
			// Uses dnsHostName when present, otherwise the name passed in.
			return String.IsNullOrEmpty( strHost ) ? strHostName : strHost;
		}

		/// <summary>NetBIOS name of a domain: the partition entry's nETBIOSName, else the first label of its DNS name.</summary>
		public String GetNetBiosName( String strDomainName, String strUserName, String strPassword )
		{
			if ( String.IsNullOrEmpty( strDomainName ) )
				return strDomainName;
			try
			{
				// The domain name serves as the host here, with no port.
				String strConfig = RootDse.Read( strDomainName, null, strUserName, strPassword, "configurationNamingContext" );
				if ( !String.IsNullOrEmpty( strConfig ) )
				{
					DirectoryEntry oPartitions = new DirectoryEntry( "LDAP://" + strDomainName + "/CN=Partitions," + strConfig, strUserName, strPassword );
					// Matches the partition entry whose dnsRoot equals the domain name; the name
					// is placed into the filter as given.
					DirectorySearcher oSearcher = new DirectorySearcher( oPartitions, "(&(nETBIOSName=*)(dnsRoot=" + strDomainName + "))", new[] { "nETBIOSName" } );
					try
					{
						SearchResult oResult = oSearcher.FindOne();
						if ( oResult != null && oResult.Properties["nETBIOSName"].Count > 0 )
							return oResult.Properties["nETBIOSName"][0].ToString();
					}
					finally
					{
						// Releasing in finally frees the searcher and entry even when FindOne
						// throws; the outer catch then leads to the fallback below.
						LdapConnection.Release( oSearcher );
						LdapConnection.Release( oPartitions );
					}
				}
			}
			catch( Exception ) { }
			// Fallback: the first DNS label in upper case, e.g. corp.example.com gives CORP.
			return strDomainName.Split( '.' )[0].ToUpperInvariant();
		}
	}

	internal static class RootDse
	{
		/// <summary>First value of an attribute of the server's root DSE; null when it can't be read.</summary>
		public static String Read( String strHostName, String strHostPort, String strUserName, String strPassword, String strAttribute )
		{
			try
			{
				// With a port, the server part becomes host:port, e.g. dc1:636.
				String strServer = String.IsNullOrEmpty( strHostPort ) ? strHostName : strHostName + ":" + strHostPort;
				// Windows names the root DSE "RootDSE"; Mono reads it at the server path with no DN.
				foreach( String strPath in new[] { "LDAP://" + strServer + "/RootDSE", "LDAP://" + strServer } )
				{
					DirectoryEntry oEntry = new DirectoryEntry( strPath, strUserName, strPassword );
					try
					{
						// Only the requested attribute is loaded; a failure on the first path
						// moves on to the second.
						oEntry.RefreshCache( new[] { strAttribute } );
						if ( oEntry.Properties.Contains( strAttribute ) && oEntry.Properties[strAttribute].Count > 0 )
							return Convert.ToString( oEntry.Properties[strAttribute][0] );
					}
					catch( Exception ) { }
					finally
					{
						LdapConnection.Release( oEntry );
					}
				}
			}
			catch( Exception ) { }
			return null;
		}
	}
}
