using System;
using System.DirectoryServices;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// The attribute and class names of one kind of directory (Active Directory, eDirectory), and the look-ups
	/// that differ between them.
	/// </summary>
	public interface ILdapSchemaAttribute
	{
		String ObjectClass					{ get; }
		String UserClassNameAttribute		{ get; }
		String UserNameAttribute			{ get; }
		String FullName						{ get; }
		String EmailAddress					{ get; }
		String GroupClassNameAttribute		{ get; }
		String GroupNameAttribute			{ get; }
		String GroupMemberAttribute			{ get; }
		String UserNameMemberOfAttribute	{ get; }
		/// <summary>Attribute holding the RID of a user's primary group; "" when the directory has none.</summary>
		String PrimaryGroupIdAttribute		{ get; }
		AuthenticationTypes SSLAuthType		{ get; }
		AuthenticationTypes NonSSLAuthType	{ get; }
		/// <summary>Attributes of a schema class entry that list the attributes a user may carry.</summary>
		String[] PropertyNames				{ get; }

		/// <summary>The name to bind as (or to list) for a directory entry found below strBaseDN.</summary>
		String GetFormattedUserName( String strBaseDN, LdapEntry oEntry );
		/// <summary>
		/// DN of the schema, or null when it can't be read.
		/// </summary>
		String GetBSN( String strHostName, String strHostPort, String strUserName, String strPassword );
		/// <summary>
		/// Base DN to search under, or null when it can't be read.
		/// </summary>
		String GetBDN( String strHostName, String strHostPort, String strUserName, String strPassword );
		/// <summary>
		/// Host name to connect to; both implementations fall back to strHostName.
		/// </summary>
		String GetHostName( String strHostName, String strHostPort, String strUserName, String strPassword );
		/// <summary>
		/// A null or empty domain name is returned unchanged.
		/// </summary>
		String GetNetBiosName( String strDomainName, String strUserName, String strPassword );
	}
}
