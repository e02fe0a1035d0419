/*
 * Supplies Novell eDirectory attribute and class names to ILdapSchemaAttribute. Each server
 * look-up reads one root DSE attribute through RootDse.Read with no fallback, while the host and
 * NetBIOS names come from the input without contacting the server.
 */
using System;
using System.DirectoryServices;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// Novell eDirectory: users (inetOrgPerson, cn), groups (groupOfNames, member / groupMembership), no primary groups.
	/// </summary>
	public class EDirectorySchemaAttribute : ILdapSchemaAttribute
	{
		public String ObjectClass					{ get { return "objectClass"; } }
		public String UserClassNameAttribute		{ get { return "inetOrgPerson"; } }
		public String UserNameAttribute				{ get { return "cn"; } }
		public String FullName						{ get { return "fullName"; } }
		public String EmailAddress					{ get { return "mail"; } }
		public String GroupClassNameAttribute		{ get { return "groupOfNames"; } }
		public String GroupNameAttribute			{ get { return "cn"; } }
		public String GroupMemberAttribute			{ get { return "member"; } }
		public String UserNameMemberOfAttribute		{ get { return "groupMembership"; } }
		/// <summary>
		/// An empty name means there is no primary group attribute; PropertyNames likewise returns
		/// null.
		/// </summary>
		public String PrimaryGroupIdAttribute		{ get { return ""; } }
		public AuthenticationTypes SSLAuthType		{ get { return AuthenticationTypes.SecureSocketsLayer; } }
		public AuthenticationTypes NonSSLAuthType	{ get { return AuthenticationTypes.None; } }
		public String[] PropertyNames				{ get { return null; } }

		public String GetFormattedUserName( String strBaseDN, LdapEntry oEntry )
		{
			// Uses the entry's DistinguishedName property rather than an attribute; strBaseDN
			// plays no part.
			return oEntry.DistinguishedName;
		}

		public String GetBSN( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			return RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "subschemaSubentry" );
		}

		public String GetBDN( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			// Returns only the first value of namingContexts, or null when it can't be read.
			return RootDse.Read( strHostName, strHostPort, strUserName, strPassword, "namingContexts" );
		}

		public String GetHostName( String strHostName, String strHostPort, String strUserName, String strPassword )
		{
			return strHostName;
		}

		public String GetNetBiosName( String strDomainName, String strUserName, String strPassword )
		{
			// The first DNS label in upper case, e.g. tree.example.org gives TREE; null or empty
			// input is returned as is.
			return String.IsNullOrEmpty( strDomainName ) ? strDomainName : strDomainName.Split( '.' )[0].ToUpperInvariant();
		}
	}
}
