/*
 * Answers directory questions for the business layer from one set of directory settings. It checks
 * passwords with a second bind, lists users and groups, turns names into formatted names, reads
 * e-mail and name attributes, and walks group membership. Most methods build a fresh connection
 * through GetConnection, bind at a base distinguished name, search or read the entry there, and
 * dispose the connection. Failures are caught and their message kept for ErrorMessage; the method
 * then returns null, false or an empty collection. The group walks share the sortedList field,
 * which GetGroupsRecursively resets before the walk fills it. Primary-group matches rely on
 * turning SIDs into RIDs or into escaped binary filter tokens.
 */
using System;
using AdminStudio.Trace;
using System.Collections;
using LDAPDirectoryServices;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Configuration;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Each method builds its own connection from m_oDSConnection rather than sharing one, so the
	/// same instance serves many independent lookups.
	/// </summary>
	public class LdapUtil
	{
		/// <summary>
		/// Directory settings (host, port, base DN, service account, schema mapping) read by every
		/// method. Many public methods check it for null and then return null, false or an empty
		/// result without connecting.
		/// </summary>
		DirectoryServiceConnection	m_oDSConnection;
		/// <summary>
		/// Message of the latest failure, exposed by ErrorMessage. It is only ever overwritten,
		/// never cleared, so after a later successful call it still holds the older failure text.
		/// </summary>
		String						m_strErrorMessage;
		/// <summary>
		/// Result list shared by GetGroupsRecursively, RecursivelyEnumerateSubgroups and
		/// EnumerateGroupMembers, keyed by distinguished name. It stays null until
		/// GetGroupsRecursively creates it, so EnumerateGroupMembers depends on that call having
		/// run first on this instance.
		/// </summary>
		SortedList					sortedList;

		/// <summary>
		/// Only stores the settings; nothing connects until a method runs.
		/// </summary>
		public LdapUtil( DirectoryServiceConnection oDSConnection )
		{
			m_oDSConnection				= oDSConnection;
		}

		/// <summary>
		/// Checks a password in two binds. The service account searches the subtree under the base
		/// DN for an entry of the user class whose name attribute equals the escaped user name. A
		/// second connection then binds as that entry with the given password, and the result of
		/// that bind is returned. Only the first search hit is tried, because the loop returns on
		/// its first pass. No hit, a failed service bind or any exception gives false.
		/// </summary>
		public bool AuthenticateUser( String strUserName, String strPassword )
		{
			try
			{
				if ( m_oDSConnection == null )
					return false;

				using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
				{
					oLDAPConnection.DistinguishedName		= m_oDSConnection.DistinguishedName;

					if ( !oLDAPConnection.Connect() )
						return false;

					ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;

					// With ObjectClass 'objectClass', UserClassNameAttribute 'person',
					// UserNameAttribute 'uid' and user 'j*', the filter is
					// (&(objectClass=person)(uid=j\2a)). Escaping keeps asterisks or parentheses
					// in the typed name from acting as filter syntax.
					String		strFilter				= String.Format( "(&({0}={1})({2}={3}))", 
															oSchemaObject.ObjectClass, oSchemaObject.UserClassNameAttribute, oSchemaObject.UserNameAttribute, EscapeLdapFilterValue( strUserName ) );

					LdapSearch	oLDAPSearch				= new LdapSearch();
					oLDAPSearch.Filter					= strFilter;
					oLDAPSearch.Scope					= System.DirectoryServices.SearchScope.Subtree;

					ArrayList	oSearchResults			= oLDAPSearch.Search( oLDAPConnection );
					if ( null == oSearchResults || oSearchResults.Count <= 0 )
						return false;

					foreach( LdapEntry entry in oSearchResults )
					{
						// The second bind keeps the service base DN; only the bind user name
						// changes, formatted from the found entry by the schema object.
						String	strUserDistinguishedName = m_oDSConnection.DistinguishedName;
						// Built directly instead of through GetConnection so that no service
						// credentials are attached; the user's own name and password take their
						// place.
						using (LdapConnection oLDAPConnection2 = new LdapConnection( m_oDSConnection.HostName, m_oDSConnection.HostPort ))
						{
							oLDAPConnection2.DistinguishedName	= strUserDistinguishedName;
							oLDAPConnection2.UserName			= oSchemaObject.GetFormattedUserName( strUserDistinguishedName, entry );
							oLDAPConnection2.Password			= strPassword;
							oLDAPConnection2.AuthenticationMode	= m_oDSConnection.AuthenticationMode;
							return oLDAPConnection2.Connect();
						}
					}
				}
			}
			catch( Exception ex )
			{
				// Exceptions from either bind or the search land here, and the method falls
				// through to false.
				m_strErrorMessage = ex.Message;
			}

			return false;
		}

		/// <summary>
		/// Lists every group-class entry under the base DN, keyed 'DirectoryServiceName\groupName'
		/// with the schema-formatted name as value. Entries lacking the group-name attribute are
		/// skipped. Two groups with the same name share one key, and the indexer lets the later one
		/// overwrite the earlier. Returns null when settings are missing, the bind fails (error
		/// text kept) or nothing matches, and a partly filled list if an exception interrupts the
		/// loop.
		/// </summary>
		public SortedList GetAllGroups()
		{
			SortedList oAllGroups = null;

			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName		= m_oDSConnection.DistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
	
							String		strFilter				= String.Format( "({0}={1})", 
																			oSchemaObject.ObjectClass, m_oDSConnection.GroupClass );
							LdapSearch	oLDAPSearch				= new LdapSearch();
							oLDAPSearch.Filter					= strFilter;
							oLDAPSearch.Scope					= System.DirectoryServices.SearchScope.Subtree;

							ArrayList	oSearchResults			= oLDAPSearch.Search( oLDAPConnection );
							if ( oSearchResults != null && oSearchResults.Count > 0 )
							{
								oAllGroups	= new SortedList();

								foreach( LdapEntry entry in oSearchResults )
								{
									String	sortKey = entry[oSchemaObject.GroupNameAttribute];
									if ( sortKey != null && sortKey.Length > 0 )
									{
										String sortValue	= oSchemaObject.GetFormattedUserName(m_oDSConnection.DistinguishedName, entry);
										// Example: service name 'DIR' and group name 'Sales' give
										// the key 'DIR\Sales'.
										oAllGroups[m_oDSConnection.DirectoryServiceName + "\\" + sortKey]	= sortValue;
									}
								}
							}
						}
						else
						{
							m_strErrorMessage		= oLDAPConnection.ErrorMessage;
						}
					}
				}
			}
			catch( Exception ex )
			{
				m_strErrorMessage	= ex.Message;
			}

			return oAllGroups;
		}

		/// <summary>
		/// Binds with the user's DN as base and reads that entry's member-of values, then appends
		/// the DN of the user's primary group found by GetPrimaryGroup. Returns the member-of array
		/// alone when no primary group is found. Returns null when neither exists, the bind fails
		/// or an exception occurs; the bind failure also keeps the connection's error text.
		/// </summary>
		public String[] GetUserGroups( String strUserDistinguishedName )
		{
			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName	= strUserDistinguishedName;
						bool bConneced = oLDAPConnection.Connect();

						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Connected to Ldap using '{0}'", strUserDistinguishedName ) );

						if ( bConneced )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;

							WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got LdapSchemaObject '{0}'", oSchemaObject.ToString() ) );

							LdapEntry		entry					= new LdapEntry( oLDAPConnection.RootNode );

							WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got LdapEntry '{0}'", entry.ToString() ) );

							String[]  oGroupMemberArray				= entry.GetPropertyValues( oSchemaObject.UserNameMemberOfAttribute );

							if ( oGroupMemberArray != null )
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got '{0}' 'memberof' groups.", oGroupMemberArray.Length ) );
							}
							else
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got NULL for 'memberof' groups." ) );
							}

							WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Trying to get PrimaryGroups for '{0}'", entry.Name ) );

							// GetPrimaryGroup opens its own service-account connection; any
							// exception it throws is caught by this method's catch below.
							String primaryGroup						= GetPrimaryGroup( entry );

							if ( primaryGroup != null )
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got primarygroup '{0}'", primaryGroup ) );
							}
							else
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Got NULL for primarygroup" ) );
							}

							if ( primaryGroup != null )
							{
								int numberOfGroups							= 0;
								if ( oGroupMemberArray != null )
									numberOfGroups							= oGroupMemberArray.Length;

								// Example: two member-of values plus a primary group give a
								// three-slot array with the primary group DN at index 2; with no
								// member-of values the array holds only the primary group.
								String[] newResults							= new String[numberOfGroups + 1];

								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : newResults length is '{0}'", newResults.Length ) );

								if ( oGroupMemberArray != null )
									oGroupMemberArray.CopyTo( newResults, 0 );

								newResults[newResults.Length - 1]			= primaryGroup;

								return newResults;
							}

							if ( oGroupMemberArray != null )
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Returning '{0}' Groups.", oGroupMemberArray.Length ) );
							}
							else
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Returning 0 Groups." ) );
							}

							// Can be null here when the member-of attribute was absent and no
							// primary group was found.
							return oGroupMemberArray;
						}

						m_strErrorMessage						= oLDAPConnection.ErrorMessage;

						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : NOT CONNECTED: '{0}'", m_strErrorMessage ) );
					}
				}
			}
			catch( Exception ex )
			{
				m_strErrorMessage	= ex.Message;
			
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserGroups : Exception encountered: '{0}'", m_strErrorMessage ) );
			}

			return null;
		}

		/// <summary>
		/// Finds the DN of the user's primary group. It takes the first primary-group ID value and
		/// puts it in place of the last part of the user's objectSid string, which gives the group
		/// SID. That SID is converted to an escaped binary token, and the search looks for the
		/// single object with that objectSid under the base DN. Returns null when the schema has no
		/// primary-group attribute name, the user has no ID, or the bind fails. Also null when the
		/// search returns nothing. Exceptions are left to the caller.
		/// </summary>
		private string GetPrimaryGroup( LdapEntry userEntry )
		{
			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Entering LdapUtil::GetPrimaryGroup" ) );

			// An empty attribute name in the schema mapping means primary groups are not
			// supported, so no lookup is attempted.
			if ( m_oDSConnection.LdapSchemaObject.PrimaryGroupIdAttribute == "" )
			{
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Returning NULL as PrimaryGroups Not Supported" ) );

				return null;
			}

			String[] IDs					= userEntry.GetPropertyValues( m_oDSConnection.LdapSchemaObject.PrimaryGroupIdAttribute );

			if ( IDs != null && IDs.Length > 0 )
			{
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Formatting PrimaryGroups." ) );

				byte[]	 userSid											= userEntry.GetPropertyBytes( "objectSid" );
				// objectSid is read as raw bytes and parsed from offset 0 into its S-1-... string
				// form.
				System.Security.Principal.SecurityIdentifier UserSid	= new System.Security.Principal.SecurityIdentifier( userSid, 0 );
				string UserStringSid									= UserSid.ToString();

				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Got UserStringSid '{0}'.", UserStringSid ) );

				// Example: user SID S-1-5-21-10-20-30-1105 and ID 700. LastIndexOf finds the last
				// '-', the prefix S-1-5-21-10-20-30- is kept and 700 appended, giving
				// S-1-5-21-10-20-30-700.
				int userRid												= UserStringSid.LastIndexOf( '-' );

				string groupStringSid									= UserStringSid.Substring( 0, userRid + 1 );
				groupStringSid											+= IDs[0];

				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Got GroupStringSid '{0}'.", groupStringSid ) );

				// The string SID goes back to binary because objectSid is stored as bytes;
				// ConvertToSearchString then writes each byte as an escaped hex pair usable in a
				// filter.
				System.Security.Principal.SecurityIdentifier groupSid	= new System.Security.Principal.SecurityIdentifier( groupStringSid );
				byte[] groupByteSID										= new byte[ groupSid.BinaryLength ];
				groupSid.GetBinaryForm( groupByteSID, 0 );

				string searchToken										= ConvertToSearchString( groupByteSID );

				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Got SearchToken '{0}'.", searchToken ) );

				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Opening Ldap Connection to search for PrimaryGroup(s) using '{0}'.", m_oDSConnection.DistinguishedName ) );

				using (LdapConnection ldapCon							= GetConnection())
				{
					ldapCon.DistinguishedName							= m_oDSConnection.DistinguishedName;

					if ( !ldapCon.Connect() )
					{
						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Failed opening Ldap Connection using '{0}'.", m_oDSConnection.DistinguishedName ) );

						return null;
					}

					String strFilter									= String.Format( "({0}={1})", "objectSid", searchToken);

					LdapSearch search									= new LdapSearch();
					search.Filter										= strFilter;
					search.Scope										= System.DirectoryServices.SearchScope.Subtree;
					// A SID names one object, so one result is enough.
					search.SizeLimit									= 1;

					WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Using '{0}' to search for primary group.", strFilter ) );

					ArrayList searchResults								= search.Search( ldapCon );

					if ( searchResults != null && searchResults.Count > 0 )
					{
						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Got '{0}' SearchResults.", searchResults.Count ) );

						using (LdapEntry oLDAPEntry							= searchResults[0] as LdapEntry)
						{
							if ( oLDAPEntry == null )
							{
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Failed to get primarygroupentry from '{0}'.", searchResults[0].ToString() ) );
							}

							return oLDAPEntry["distinguishedname"];
						}
					}
				}
			}

			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetPrimaryGroup : Returning NULL as unable to find PrimaryGroups." ) );

			return null;
		}
    
		/// <summary>
		/// Escapes every byte as a backslash and two upper-case hex digits, the filter form for
		/// binary values: bytes 0x01 0x05 0xAB become \01\05\AB. An empty array gives an empty
		/// string.
		/// </summary>
		private String ConvertToSearchString( byte[] inBytes )
		{
			System.Text.StringBuilder strBuilder	= new System.Text.StringBuilder();

			for ( int i = 0; i < inBytes.Length; i++ )
			{
				strBuilder.Append( @"\" );
				strBuilder.Append( inBytes[i].ToString( "X2" ) );     
 			}

			return strBuilder.ToString();
		}

		/// <summary>
		/// Replaces backslash, asterisk, both parentheses and NUL with backslash hex escapes so a
		/// value is matched literally: 'a*(b)' becomes 'a\2a\28b\29'. A literal backslash becomes
		/// \5c, so input '\2a' turns into '\5c2a' rather than passing through as an escape. Null
		/// and empty input are returned unchanged.
		/// </summary>
		private static String EscapeLdapFilterValue( String value )
		{
			if ( String.IsNullOrEmpty( value ) )
				return value;

			System.Text.StringBuilder strBuilder	= new System.Text.StringBuilder();

			foreach ( char c in value )
			{
				switch ( c )
				{
					case '\\':	strBuilder.Append( @"\5c" );	break;
					case '*':	strBuilder.Append( @"\2a" );	break;
					case '(':	strBuilder.Append( @"\28" );	break;
					case ')':	strBuilder.Append( @"\29" );	break;
					case '\0':	strBuilder.Append( @"\00" );	break;
					default:	strBuilder.Append( c );			break;
				}
			}

			return strBuilder.ToString();
		}

		/// <summary>
		/// An empty member filter means every user member of the group, without recursing into
		/// nested groups.
		/// </summary>
		public String[] GetGroupMembers( String strGroupDistinguishedName )
		{
			return GetGroupMembers( strGroupDistinguishedName, "" );
		}

		/// <summary>
		/// Maps the group's members to user distinguished names and drops members that are not
		/// UserPrincipal, such as groups. Unless exactMatch is set, a non-empty filter without a
		/// trailing '%' or '*' gets '%' appended. GetGroupMembersR2 reads that as a substring
		/// match: 'jo' becomes 'jo%' and matches any account or display name containing 'jo'.
		/// Returns null, not an empty array, when no principals come back; when every principal is
		/// a non-user, the array is empty.
		/// </summary>
		public String[] GetGroupMembers( String strGroupDistinguishedName, string memberFilter, Boolean recurse, bool exactMatch = false )
		{
			if ( !exactMatch )
			{
				if ( !String.IsNullOrEmpty( memberFilter ) && ( !memberFilter.EndsWith("%") && !memberFilter.EndsWith("*") ) )
				{
					memberFilter += "%";
				}
			}

			List< Principal > principals = GetGroupMembersR2( strGroupDistinguishedName, memberFilter, recurse );
			if ( principals != null && principals.Count > 0 )
			{
				List< string > distinguishedNames = new List<string>();

				foreach( Principal principal in principals )
				{
					UserPrincipal user = principal as UserPrincipal;
					if ( user != null )
						distinguishedNames.Add( user.DistinguishedName );
				}

				return distinguishedNames.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Non-recursive, non-exact form: a bare filter text becomes a substring match.
		/// </summary>
		public String[] GetGroupMembers( String strGroupDistinguishedName, string memberFilter )
		{
			return GetGroupMembers( strGroupDistinguishedName, memberFilter, false, false );
		}

		/// <summary>
		/// Binds with the user DN as base and returns the schema's e-mail attribute of that entry.
		/// Returns null when settings are missing, the bind fails (error text kept) or an exception
		/// occurs. The nested using blocks dispose the entry before the connection.
		/// </summary>
		public String GetEmailAddress( String strUserDistinguishedName )
		{
			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName	= strUserDistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
							using (LDAPDirectoryServices.LdapEntry entry = new LDAPDirectoryServices.LdapEntry( oLDAPConnection.RootNode))
								return entry[ oSchemaObject.EmailAddress ];
						}
						else
							m_strErrorMessage						= oLDAPConnection.ErrorMessage;
					}
				}
			}
			catch( Exception ex )
			{
				m_strErrorMessage	= ex.Message;
			}

			return null;
		}

		/// <summary>
		/// Returns the entry built on the connection's root node for the given DN, or null on
		/// missing settings, a failed bind or an exception.
		/// </summary>
		public LdapEntry GetUserObject( String strUserDistinguishedName )
		{
			try
			{
				if ( m_oDSConnection != null )
				{
					LDAPDirectoryServices.LdapConnection oLDAPConnection	= GetConnection();
					oLDAPConnection.DistinguishedName					= strUserDistinguishedName;
					if ( oLDAPConnection.Connect() )
					{
						return new LDAPDirectoryServices.LdapEntry( oLDAPConnection.RootNode);
					}
					else
						m_strErrorMessage						= oLDAPConnection.ErrorMessage;
				}
			}
			catch( Exception ex )
			{
				m_strErrorMessage	= ex.Message;
			}

			return null;
		}
		/// <summary>
		/// Same pattern as GetEmailAddress but returns the schema's user-name attribute. The group
		/// walks also call it on group DNs to get the value they store for each group.
		/// </summary>
		public String GetUserName( String strUserDistinguishedName )
		{
			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName		= strUserDistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
							using (LDAPDirectoryServices.LdapEntry entry = new LDAPDirectoryServices.LdapEntry( oLDAPConnection.RootNode))
								return entry[ oSchemaObject.UserNameAttribute ];
						}
						else
							m_strErrorMessage						= oLDAPConnection.ErrorMessage;
					}
				}
			}
			catch( Exception ex )
			{
				m_strErrorMessage	= ex.Message;
			}

			return null;
		}
		public SortedList GetAllUsersNew()
		{
			SortedList oAllUsers = null;

			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName		= m_oDSConnection.DistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;

							String		strFilter				= String.Format( "({0}={1})", oSchemaObject.ObjectClass, m_oDSConnection.UserClass );
							LdapSearch	oLDAPSearch				= new LdapSearch();
							oLDAPSearch.Filter					= strFilter;
							oLDAPSearch.Scope					= System.DirectoryServices.SearchScope.Subtree;

							ArrayList	oSearchResults			= oLDAPSearch.Search( oLDAPConnection );
							if ( oSearchResults != null && oSearchResults.Count > 0 )
							{
								oAllUsers						= new SortedList();

								foreach( LdapEntry entry in oSearchResults)
								{
									string userName				= entry[oSchemaObject.UserNameAttribute];
									string fullName = entry[oSchemaObject.FullName];

                                    // Example: service 'DIR' and user 'jdoe' give 'DIR\jdoe'; an
                                    // entry without the user-name attribute gives 'DIR\'.
                                    string strTempFullName = m_oDSConnection.DirectoryServiceName + "\\" + userName;

                                    if ( !String.IsNullOrEmpty( strTempFullName ) )
									{
										string sortValue		= oSchemaObject.GetFormattedUserName(m_oDSConnection.DistinguishedName, entry);
										if (!oAllUsers.Contains(strTempFullName))
											oAllUsers.Add(strTempFullName, sortValue);
									}
								}
							}
						}
						else
						{
							m_strErrorMessage		= oLDAPConnection.ErrorMessage;
						}
					}
				}
			}
			catch( Exception e )
			{
				m_strErrorMessage	= e.Message;
			}

			return oAllUsers;
		}

		/// <summary>
		/// Returns the value side of the first hit from GetUserOrGroupFilterData, which is the
		/// schema-formatted name of the entry. The name is escaped first so its special characters
		/// match literally. With several hits, the one whose key sorts first wins; with none the
		/// result is null.
		/// </summary>
		public String GetUserDistinguishedName( String strUserName )
		{
			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserDistinguishedName : Getting Users and Sub-Groups for '{0}'", strUserName ) );

			SortedList users = GetUserOrGroupFilterData( false, EscapeLdapFilterValue( strUserName ) );

			if ( users != null && users.Count > 0 )
			{
				IDictionaryEnumerator enumerator	= users.GetEnumerator();

				while ( enumerator.MoveNext() )
				{
					// Only the first pair in key order is ever read.
					return enumerator.Value.ToString();
				}
			}

			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserDistinguishedName : Returning Null." ) );

			return null;
		}

		/// <summary>
		/// Group counterpart of GetUserDistinguishedName: it searches the group class and
		/// group-name attribute instead.
		/// </summary>
		public String GetGroupDistinguishedName( String strGroupName )
		{
			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetGroupDistinguishedName : Getting Users and Sub-Groups for '{0}'", strGroupName ) );

			SortedList groups					= GetUserOrGroupFilterData( true, EscapeLdapFilterValue( strGroupName ) );

			if ( groups != null && groups.Count > 0 )
			{
				IDictionaryEnumerator enumerator	= groups.GetEnumerator();

				while ( enumerator.MoveNext() )
				{
					return enumerator.Value.ToString();
				}
			}

			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetGroupDistinguishedName : Returning Null." ) );

			return null;
		}

		/// <summary>
		/// Lists members of the group given by DN through AccountManagement, binding to host:port
		/// with the service account. Null, empty or '%' returns every member. A trailing '%' or '*'
		/// is removed and the rest matched as a case-insensitive substring of the SAM account name
		/// or display name. Any other filter must equal one of them, ignoring case. recurse goes to
		/// GetMembers to include nested groups. Exceptions are logged and the members collected so
		/// far are returned, so the list is never null.
		/// </summary>
		public List< Principal > GetGroupMembersR2( String groupDN, String userFilter, Boolean recurse )
		{
			List< Principal > results			= new List< Principal >();
			results.Clear();

			Boolean startsWithSearch			= false;

			try
			{
				string connectionString				= m_oDSConnection.HostName + ":" + m_oDSConnection.HostPort;

				PrincipalContext context			= new PrincipalContext( ContextType.Domain,
														connectionString,
														m_oDSConnection.DistinguishedName,
														m_oDSConnection.AdminUserName,
														m_oDSConnection.AdminPassword );

				// Example: 'smi%' becomes 'smi' with startsWithSearch set, and IndexOf then
				// matches 'smi' anywhere, so 'osmith' matches too. '*' alone is trimmed to empty
				// and then reset to '*', meaning every member.
				if ( String.IsNullOrEmpty( userFilter ) || userFilter == "%" )
				{
					userFilter						= String.Empty;
				}
				else if ( userFilter.EndsWith( "%" ) || userFilter.EndsWith( "*" ) )
				{
					userFilter						= userFilter.Remove( userFilter.Length - 1 );
					startsWithSearch				= true;
				}

				if ( String.IsNullOrEmpty( userFilter ) )
					userFilter						= "*";

				if ( null != m_oDSConnection )
				{
					GroupPrincipal group			= GroupPrincipal.FindByIdentity( context, IdentityType.DistinguishedName, groupDN );

					foreach ( Principal p in group.GetMembers( recurse ) )
					{
						if ( userFilter == "*" )
						{
							results.Add( p );
						}
						else if ( startsWithSearch )
						{
							if ( p.SamAccountName.IndexOf( userFilter, StringComparison.InvariantCultureIgnoreCase ) != -1 ||
								( p.DisplayName != null && p.DisplayName.IndexOf( userFilter, StringComparison.InvariantCultureIgnoreCase ) != -1 ) )
							{
								results.Add( p );
							}
						}
						else if ( String.Equals( p.SamAccountName, userFilter, StringComparison.InvariantCultureIgnoreCase ) )
						{
							results.Add( p );
						}
						else if ( p.DisplayName != null && String.Equals( p.DisplayName, userFilter, StringComparison.InvariantCultureIgnoreCase ) )
						{
							results.Add( p );
						}
					}
				}
			}
			catch( Exception e )
			{
				m_strErrorMessage				= e.Message;
				WebTrace.Instance.LogError( String.Format( "LdapUtil::GetGroupMembersRecursivelyR2 : Exception {0}", m_strErrorMessage ) );
				WebTrace.Instance.LogError( String.Format( "LdapUtil::GetGroupMembersRecursivelyR2 : StackTrace {0}", e.StackTrace ) );
			}

			return results;
		}

		/// <summary>
		/// Runs GetUserOrGroupFilterDataNew and rebuilds the list with each key cut at its first
		/// '(' and each value turned to a string: 'DIR\jdoe(x)' becomes 'DIR\jdoe'. If two keys cut
		/// to the same text, SortedList.Add throws, and with no catch here the exception leaves
		/// this method. Null from the inner call stays null.
		/// </summary>
		public SortedList GetUserOrGroupFilterData( bool bIsGroup, String strFilter )
		{
			SortedList oNewList = GetUserOrGroupFilterDataNew( bIsGroup, strFilter );

			if ( null == oNewList )
				return null;

			IDictionaryEnumerator	enumerator = oNewList.GetEnumerator();
			SortedList				oReturnList = new SortedList();

			while ( enumerator.MoveNext() )
			{
				string returnKey;
				string tempKey	= enumerator.Key.ToString();

				if ( tempKey.Contains("(" ) )
				{
					int	paranthesisIndex	= tempKey.IndexOf( "(" );
					returnKey				= tempKey.Substring( 0, paranthesisIndex );
				}
				else
					returnKey				= tempKey;

				String returnValue			= enumerator.Value.ToString();

				oReturnList.Add( returnKey, returnValue );
			}

			return oReturnList;
		}

		/// <summary>
		/// Last recorded failure text; because nothing clears it, it may describe an earlier call.
		/// </summary>
		public String ErrorMessage
		{
			get
			{
				return m_strErrorMessage;
			}
		}

		/// <summary>
		/// Builds an LdapConnection from the settings without connecting it. A bare admin name is
		/// qualified with the domain: 'svc' with domain 'CORP' becomes 'CORP\svc'. 'CORP\svc' or a
		/// DN-style name such as 'cn=svc,...', detected by '=', stays as given. A positive
		/// AnonymousFlag gives a connection with no credentials. Callers set DistinguishedName,
		/// call Connect and dispose the connection.
		/// </summary>
		private LdapConnection GetConnection()
		{
			String strUserName	= m_oDSConnection.AdminUserName;
			if ( m_oDSConnection.AdminUserName.IndexOf( @"\" ) < 0 && !m_oDSConnection.AdminUserName.Contains( "=" ) )
				strUserName		= String.Format( @"{0}\{1}", m_oDSConnection.DomainName, m_oDSConnection.AdminUserName );

			if ( m_oDSConnection.AnonymousFlag > 0 )
				return new LdapConnection ( m_oDSConnection.HostName, m_oDSConnection.HostPort );

			return new LdapConnection ( m_oDSConnection.HostName, m_oDSConnection.HostPort, strUserName, m_oDSConnection.AdminPassword, m_oDSConnection.AuthenticationMode );
		}

		/// <summary>
		/// Gets the Distinguished Name for a Person from LDAP and updates the Dsitinguished Name
		/// if there is a mismatch.
		/// </summary>
		public bool SynchLDAPDetails(Person person)
		{
			// Returns true only when the DN differed and person.Update succeeded. A user not found
			// (null DN) or an unchanged DN returns false without touching the record.
			string dn = GetUserDistinguishedName(person.UserName);

			if (dn != null && person.DistinguishedName != dn)
			{
				WebTrace.Instance.LogAlways(string.Format("LdapUtil::SynchLDAPDetails : Synching Distinguished Name for user '{0}'. Old DB: {1}. New DN: {2}", person.UserNameEx, person.DistinguishedName, dn));

				person.DistinguishedName = dn;
				return person.Update();
			}
			return false;
		}

		/// <summary>
		/// Reads the group's direct member attribute and looks up each member's e-mail with
		/// GetEmailAddress, which opens its own connection per member, so a group of N members
		/// costs N+1 binds. Members with no address are skipped. The list is returned empty, never
		/// null, on missing settings, a failed bind or an exception.
		/// </summary>
		public ArrayList GetEmailAddressesOfGroupMembers( String strGroupDistinguishedName )
		{
			ArrayList			oEmailAddresses			= new ArrayList();
			try
			{
				if ( m_oDSConnection != null )
				{
					using (LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName	= strGroupDistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
							using (LDAPDirectoryServices.LdapEntry entry = new LDAPDirectoryServices.LdapEntry(oLDAPConnection.RootNode))
							{
								String[]	oGroupMemberArray		= entry.GetPropertyValues( oSchemaObject.GroupMemberAttribute );
								if ( oGroupMemberArray != null && oGroupMemberArray.Length > 0 )
								{
									foreach( String strDN in oGroupMemberArray )
									{
										String strEmailAddress	= GetEmailAddress( strDN );
										if ( strEmailAddress != null && strEmailAddress.Length > 0 )
											oEmailAddresses.Add( strEmailAddress );
									}
								}
							}
						}
						else
							m_strErrorMessage					= oLDAPConnection.ErrorMessage;
					}
				}
			}
			catch( Exception e )
			{
				m_strErrorMessage	= e.Message;
			}

			return oEmailAddresses;
		}

		/// <summary>
		/// Enumerates the members of a group and its subgroups.
		/// </summary>
		public List< Principal > GetGroupMembersRecursively( String mainGroupDN, String searchText )
		{
			// The search text goes through unchanged, so exact-match rules apply unless it ends in
			// '%' or '*'. This differs from GetGroupMembers, which appends '%'.
			return GetGroupMembersR2( mainGroupDN, searchText, true );
		}

		/// <summary>
		/// Adds user members of the group to sortedList as DN mapped to the user-name attribute, so
		/// GetGroupsRecursively must have created the list first. Each member DN from
		/// GetGroupMembers gets its own bind. Entries whose class equals the schema's group class
		/// are walked again with the same text. The rest are kept when their user name contains
		/// searchText (current culture, case ignored) and their DN is not yet listed.
		/// </summary>
		public void EnumerateGroupMembers( String mainGroupDN, String searchText )
		{
			// GetGroupMembers already applies searchText as a substring match on account or
			// display name; the check further down applies it again to the schema's user-name
			// attribute.
			String[] oGroupMemberArray = GetGroupMembers( mainGroupDN, searchText );

			if ( null == oGroupMemberArray )
				return;

			foreach( String strGroupMemberDN in oGroupMemberArray )
			{
				using (LdapConnection oLDAPConnection = GetConnection())
				{
					oLDAPConnection.DistinguishedName		= strGroupMemberDN;
					if ( oLDAPConnection.Connect() )
					{
						ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
						using (LdapEntry entry = new LdapEntry( oLDAPConnection.RootNode ))
						{
							if ( entry.SchemaClassName	== oSchemaObject.GroupClassNameAttribute )
							{
								EnumerateGroupMembers( strGroupMemberDN, searchText );
							}
							else
							{
								String strUserName		= entry[oSchemaObject.UserNameAttribute];
								bool bAddUser = true;

								if ( !String.IsNullOrEmpty(searchText) )
								{
									if (-1 != strUserName.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase))
									{
										bAddUser = true;
									}
									else
									{
										bAddUser = false;
									}
								}

								if ( bAddUser && !sortedList.Contains( strGroupMemberDN ) )
								sortedList.Add( strGroupMemberDN, strUserName );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a list a sorted list of all the groups that are members of the given group.
		/// </summary>
		public SortedList GetGroupsRecursively( String mainGroupDN )
		{
			// App setting 'RecurssiveGroupSearch' decides whether subgroups are walked; see the
			// test further down.
			String aSortEqual = null;
			if ( !String.IsNullOrEmpty( ConfigurationManager.AppSettings["RecurssiveGroupSearch"] ) )
			{
				aSortEqual = ConfigurationManager.AppSettings["RecurssiveGroupSearch"].ToString();
			}
		    
			// A new case-insensitive list on each call, keyed by DN. DNs differing only in case
			// count as one entry, and results of earlier calls are dropped.
			sortedList = new SortedList( StringComparer.CurrentCultureIgnoreCase );
			sortedList.Clear();

			using (LdapConnection oLDAPConnection = GetConnection())
			{
				oLDAPConnection.DistinguishedName		= mainGroupDN;
				if ( oLDAPConnection.Connect() )
				{
					using (LdapEntry entry = new LdapEntry( oLDAPConnection.RootNode ))
					{
						// The value stored is the group's user-name attribute, read through a
						// second connection by GetUserName.
						String strUserName = GetUserName(mainGroupDN);

						if ( !sortedList.Contains( mainGroupDN ) )
							sortedList.Add( mainGroupDN, strUserName );

						// Walks subgroups when the setting is absent, empty or exactly 'true'; any
						// other value, including 'True', returns only the main group.
						if ( aSortEqual == null | aSortEqual == "true" )
						{
							RecursivelyEnumerateSubgroups( entry );
						}
						return sortedList;
					}
				}
			}
			// Reached when the bind fails: the list comes back empty rather than null.
			return sortedList;
		}

		/// <summary>
		/// Recursively enumerate subgroups.
		/// </summary>
		private void RecursivelyEnumerateSubgroups( LdapEntry ldapGroupEntry )
		{
			// Depth-first walk over the group's member attribute. Each member DN is bound
			// separately, and entries that are not groups are ignored. A group is added and
			// descended into only if its DN is not yet in sortedList, which stops cycles such as A
			// containing B containing A. A member that fails to bind is skipped without recording
			// an error.
			ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;

			String[]		oGroupMemberArray		= ldapGroupEntry.GetPropertyValues( oSchemaObject.GroupMemberAttribute );
			if ( oGroupMemberArray == null )
				return;

			foreach( String strGroupMemberDN in oGroupMemberArray )
			{
				using (LdapConnection oLDAPConnection = GetConnection())
				{
					oLDAPConnection.DistinguishedName		= strGroupMemberDN;
					if ( oLDAPConnection.Connect() )
					{
						using (LdapEntry entry = new LdapEntry( oLDAPConnection.RootNode ))
						{
							if ( entry.SchemaClassName	== oSchemaObject.GroupClassNameAttribute )
							{
								String strUserName = GetUserName(strGroupMemberDN);

								if ( !sortedList.Contains( strGroupMemberDN ) )
								{
									sortedList.Add( strGroupMemberDN, strUserName );
									RecursivelyEnumerateSubgroups( entry );
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Retrieves the full name attribute of a user
        /// </summary>
        /// <param name="strUserDistinguishedName">The Distinguished Name</param>
        public string GetFullNameForLDAPUser( String strUserDistinguishedName )
        {
            // Same pattern as GetEmailAddress with the schema's full-name attribute; null when the
            // bind fails, with the error text kept.
            try
            {
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName		= strUserDistinguishedName;
						if ( oLDAPConnection.Connect() )
						{
							ILdapSchemaAttribute oSchemaObject	= m_oDSConnection.LdapSchemaObject;
							using (LDAPDirectoryServices.LdapEntry entry = new LDAPDirectoryServices.LdapEntry( oLDAPConnection.RootNode))
								return entry[ oSchemaObject.FullName ];
						}
						else
							m_strErrorMessage	= oLDAPConnection.ErrorMessage;
					}
				}
            }
            catch( Exception e )
            {
				m_strErrorMessage = e.Message;
            }

            return null;
        }

        /// <summary>
        /// Searches the base DN subtree for users or groups and returns 'DirectoryServiceName\name'
        /// mapped to the schema-formatted name, the first entry winning per key. Class value and
        /// key attribute come from the settings for the chosen kind; the display-name attribute
        /// comes from app setting 'GetDisplayName'. The filter text is inserted as given, so
        /// wildcards in it stay active; the two DN lookups escape before calling. Returns null when
        /// nothing matches or the bind fails, and a partial list if an exception interrupts the
        /// loop.
        /// </summary>
        public SortedList GetUserOrGroupFilterDataNew( bool bIsGroup, String strFilter )
		{
			SortedList oUsers = null;

			WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Getting Users/Sub-Groups for '{0}'", strFilter ) );

			try
			{
				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Got Ldap Connection '{0}'", oLDAPConnection.ToString() ) );

						oLDAPConnection.DistinguishedName		= m_oDSConnection.DistinguishedName;

						WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Connecting to Ldap using '{0}'", oLDAPConnection.DistinguishedName ) );

						if ( oLDAPConnection.Connect() )
						{
							WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Connected to Ldap !" ) );

							ILdapSchemaAttribute				oSchemaObject						= m_oDSConnection.LdapSchemaObject;
							string								displayNameAttribute				= System.Configuration.ConfigurationManager.AppSettings["GetDisplayName"];

							String								strObjectClassAttr					= oSchemaObject.ObjectClass;
							String								strFilterObjectClassValue			= bIsGroup ? m_oDSConnection.GroupClass : m_oDSConnection.UserClass;

							String								strFilterKeyAttribute				= bIsGroup ?
																										m_oDSConnection.GroupNameAttribute : m_oDSConnection.UserNameAttribute;

							String								strFilterAttribute					= null;

							if ( strFilter != null && strFilter.Length > 0 )
							{
								// Example with class attribute objectClass, class value user, key
								// attribute sAMAccountName, display attribute displayName and text
								// 'jdoe':
								// (|(&(objectClass=user)(sAMAccountName=jdoe))(&(objectClass=user)(displayName=jdoe))).
								// A match on either name attribute is returned.
								strFilterAttribute = String.Format( "(|(&({0}={1})({2}={3}))(&({0}={1})({4}={3})))", new object[]{strObjectClassAttr, strFilterObjectClassValue,
																			strFilterKeyAttribute, strFilter, displayNameAttribute});
							}
							else
							{
								// With no text the filter is the class test alone; String.Format
								// ignores the unused arguments.
								strFilterAttribute = String.Format( "({0}={1})", new object[]{strObjectClassAttr, strFilterObjectClassValue,
																			strFilterKeyAttribute, strFilter});
							}

							LdapSearch							oLDAPSearch							= new LdapSearch();
							oLDAPSearch.Filter														= strFilterAttribute;
							oLDAPSearch.Scope														= System.DirectoryServices.SearchScope.Subtree;

							ArrayList oSearchResults = oLDAPSearch.Search( oLDAPConnection );

							if ( oSearchResults != null )
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Search resulted in '{0}' results !", oSearchResults.Count ) );
							else
								WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Search resulted in 0 results !" ) );

							if ( oSearchResults != null && oSearchResults.Count > 0 )
							{
								oUsers = new SortedList();

								foreach(LdapEntry entry in oSearchResults)
								{
									WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Processing '{0}'", entry.Name ) );

									string	strName								= entry[strFilterKeyAttribute];
								    string fullName = entry[oSchemaObject.FullName];

                                    // Example: service 'DIR' and name 'jdoe' give 'DIR\jdoe'; a
                                    // missing name gives 'DIR\'.
                                    string strTempFullName = m_oDSConnection.DirectoryServiceName + "\\" + strName;

                                    if( strTempFullName != null && strTempFullName.Length > 0 )
									{
										String	strFullName						= oSchemaObject.GetFormattedUserName(m_oDSConnection.DistinguishedName, entry);

										if ( !oUsers.Contains( strTempFullName ) )
											oUsers.Add( strTempFullName, strFullName );
									}
									else
									{
										WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : LdapEntry '{0}' yielded NULL for '{1}'", entry.Name, strFilterKeyAttribute ) );
									}
								}
							}
						}
						else
						{
							WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Connection to Ldap failed: '{0}'", oLDAPConnection.ErrorMessage ) );

							m_strErrorMessage		= oLDAPConnection.ErrorMessage;
						}
					}
				}
			}
			catch( Exception e )
			{	
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Exception: '{0}'", e.Message ) );

				m_strErrorMessage	= e.Message;
			}

			if ( oUsers != null )
			{
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Returning '{0}' search results", oUsers.Count ) );
			}
			else
			{
				WebTrace.Instance.LogVerbose( String.Format( "LdapUtil::GetUserOrGroupFilterData : Search yielded nothing.Returning NULL" ) );
			}

			return oUsers;
		}

		/// <summary>
		/// Runs GetAllUsersNew and cuts each key at its first '(' like GetUserOrGroupFilterData, so
		/// 'DIR\jdoe(2)' becomes 'DIR\jdoe'. Two keys that cut to the same text make SortedList.Add
		/// throw out of this method.
		/// </summary>
		public SortedList GetAllUsers()
		{
			SortedList				oAllUsers = GetAllUsersNew();

			if ( null == oAllUsers )
				return null;

			IDictionaryEnumerator	enumerator = oAllUsers.GetEnumerator();
			SortedList				oReturnList = new SortedList();

			while ( enumerator.MoveNext() )
			{
				string returnKey;
				string tempKey	= enumerator.Key.ToString();

				if ( tempKey.Contains("(" ) )
				{
					int	paranthesisIndex	= tempKey.IndexOf( "(" );
					returnKey				= tempKey.Substring( 0, paranthesisIndex );
				}
				else
					returnKey				= tempKey;

				String returnValue			= enumerator.Value.ToString();

				oReturnList.Add( returnKey, returnValue );
			}

			return oReturnList;
		}

		/// <summary>
		/// Finds information about users with a given prefix.
		/// </summary>
		public Dictionary<string, LdapUser> FindUsers( string groupDN, string filter, int searchLimit )
		{
			// Returns users keyed by DN. The filter is normalised to a trailing-wildcard pattern:
			// null, empty or '%' become '*', 'jo%' and 'jo' become 'jo*', and 'jo*' stays as is. A
			// bare '*' lists the group's users through GetUsersRecursively. Anything else searches
			// displayName among the group's members, also counting users whose primary group it
			// is. Exceptions are logged and the users found so far returned.
			Dictionary<string, LdapUser> users = new Dictionary< string, LdapUser >();

			try
			{
				string nameFilter = filter;
				if ( string.IsNullOrEmpty( nameFilter ) || nameFilter == "%" )
				{
					nameFilter = "*";
				}
				else if ( nameFilter.EndsWith( "%" ) )
				{
					nameFilter = nameFilter.Remove( nameFilter.Length - 1 );
				}

				if ( string.IsNullOrEmpty( nameFilter ) )
					nameFilter = "*";

				if ( !nameFilter.EndsWith( "*" ) )
					nameFilter = nameFilter + "*";

				if ( m_oDSConnection != null )
				{
					using (LDAPDirectoryServices.LdapConnection oLDAPConnection = GetConnection())
					{
						oLDAPConnection.DistinguishedName = m_oDSConnection.DistinguishedName;

						if ( oLDAPConnection.Connect() )
						{
							if ( !nameFilter.Equals( "*" ) )
							{
								// The group's RID, or empty when its SID could not be read; then
								// the primaryGroupID clause is left out of the filter.
								string primaryGroupToken = GetPrimaryGroupToken( groupDN, oLDAPConnection.RootNode );

								using (var searcher = new DirectorySearcher( oLDAPConnection.RootNode ))
								using (LdapConnection.Releasing( searcher ))
								{
									string domainFilter		= string.Empty;

									// A 'DOMAIN\name' pattern is split. The part after the
									// backslash is searched, and the part before later filters
									// results by DN substring. Example: 'DOM\jo*' searches
									// displayName=jo* and keeps users whose DN contains 'DOM',
									// compared case-sensitively. Parts past the second are
									// dropped.
									if ( !String.IsNullOrEmpty( nameFilter ) && nameFilter.Contains( "\\" ) )
									{
										string[] splitName			= nameFilter.Split( '\\' );
										nameFilter					= splitName[1];
										domainFilter				= splitName[0];
									}

									bool trailingWildcard = nameFilter.EndsWith( "*" );
									// Everything except a trailing '*' is escaped, so 'a(b*'
									// becomes 'a\28b*' and only the final wildcard stays active.
									nameFilter = EscapeLdapFilterValue( trailingWildcard ? nameFilter.Remove( nameFilter.Length - 1 ) : nameFilter ) + ( trailingWildcard ? "*" : "" );

									if ( string.IsNullOrEmpty(primaryGroupToken) )
									{
										searcher.Filter = string.Format( "(&(objectCategory=person)(displayName={0})(memberOf:1.2.840.113556.1.4.1941:={1}))", nameFilter, groupDN );
									}
									else
									{
										// The primaryGroupID alternative adds users whose primary
										// group is this group, matched by the RID from
										// GetPrimaryGroupToken.
										searcher.Filter = string.Format( "(&(objectCategory=person)(displayName={0})(|(primaryGroupID={1})(memberOf:1.2.840.113556.1.4.1941:={2})))", nameFilter, primaryGroupToken, groupDN );
									}

									int pageSize = 0;
									// App setting 'LDAPSearchPageSize': a positive number turns on
									// paging and leaves SizeLimit unset, so searchLimit is not
									// applied. A missing, unparsable or non-positive value uses
									// searchLimit as the size limit instead.
									if ( !Int32.TryParse( System.Configuration.ConfigurationManager.AppSettings["LDAPSearchPageSize"], out pageSize ) )
									{
										pageSize = 0;
									}

									if ( pageSize > 0 )
									{
										searcher.PageSize = pageSize;
									}
									else
									{
										searcher.SizeLimit = searchLimit;
									}

									searcher.PropertiesToLoad.Add( "samaccountname" );
									searcher.PropertiesToLoad.Add( "distinguishedName" );
									searcher.PropertiesToLoad.Add( "mail" );
									searcher.PropertiesToLoad.Add( "displayname" );

									WebTrace.Instance.LogVerbose( String.Format( "Searching for user(s) with filter '{0}' in within group '{1}'. SearchLimit: {2}", nameFilter, groupDN, searchLimit ) );
									WebTrace.Instance.LogVerbose( String.Format( "Actual AD Filter: '{0}'. SearchLimit: {1}", searcher.Filter, searchLimit ) );

									// SafeFindAll disposes the result collection once this loop
									// ends.
									foreach( SearchResult result in SafeFindAll( searcher ) )
									{
										LdapUser user = ExtractLdapUserInfo( result );
										
										// With a domain part, a match is kept only when its DN
										// contains it. In both branches, entries without a DN and
										// repeated DNs are skipped.
										if ( !String.IsNullOrEmpty( domainFilter ) )
										{
											if ( !string.IsNullOrEmpty( user.DistinguishedName ) && !users.ContainsKey( user.DistinguishedName ) && user.DistinguishedName.Contains ( domainFilter ) )
											{
												users.Add( user.DistinguishedName, user );
											}
										}
										else
										{
											if ( !string.IsNullOrEmpty( user.DistinguishedName ) && !users.ContainsKey( user.DistinguishedName ) )
											{
												users.Add( user.DistinguishedName, user );
												WebTrace.Instance.LogVerbose( String.Format("Found: {0} ({1})", user.DisplayName, user.DistinguishedName) );
											}
										}

									}
								}

								WebTrace.Instance.LogVerbose( String.Format("Search returned {0} results", users.Count) );
							}
							else
							{
								WebTrace.Instance.LogVerbose( String.Format( "Searching for user(s) with NO_FILTER within group '{0}'. SearchLimit: {1}", groupDN, searchLimit ) );

								// GetUsersRecursively walks nested groups itself, and the same DN
								// can come back from several groups, hence the ContainsKey check.
								foreach( SearchResult result in GetUsersRecursively( oLDAPConnection.RootNode, groupDN, searchLimit ) )
								{
									LdapUser user = ExtractLdapUserInfo( result );

									if ( !string.IsNullOrEmpty( user.DistinguishedName ) && !users.ContainsKey( user.DistinguishedName ) )
									{
										users.Add( user.DistinguishedName, user );
										WebTrace.Instance.LogVerbose( String.Format("Found: {0} ({1})", user.DisplayName, user.DistinguishedName) );
									}
								}

								WebTrace.Instance.LogVerbose( String.Format("Search returned {0} results", users.Count) );
							}
						}
					}
				}
			}
			catch( Exception e )
			{
				WebTrace.Instance.LogVerbose( e.Message );
				WebTrace.Instance.LogVerbose( e.StackTrace );
			}

			return users;
		}

		/// <summary>
		/// Turns FindAll into a lazy sequence, so the SearchResultCollection is disposed when
		/// enumeration completes or the caller's foreach exits early. The search itself runs on the
		/// first MoveNext, not at the call.
		/// </summary>
		private IEnumerable< SearchResult > SafeFindAll( DirectorySearcher searcher )
		{
			using (var results = searcher.FindAll())
				foreach( SearchResult result in results )
					yield return result;
		}

		/// <summary>
		/// Lazily yields direct members of one group whose objectClass equals the given class.
		/// Members are matched by memberOf equal to the group DN or, when the group's RID is known,
		/// by primaryGroupID. Only five attributes are loaded, and at most sizeLimit entries are
		/// requested. The searcher and results are disposed when enumeration finishes, and the RID
		/// lookup runs only once enumeration starts.
		/// </summary>
		private IEnumerable< SearchResult > GetMembers( DirectoryEntry searchRoot, String groupDn, String objectClass, int sizeLimit )
		{
			using (var searcher = new DirectorySearcher( searchRoot ))
			using (LdapConnection.Releasing( searcher ))
			{
				string primaryGroupToken = GetPrimaryGroupToken( groupDn, searchRoot );

				if ( String.IsNullOrEmpty( primaryGroupToken ) )
				{
					searcher.Filter = String.Format( "(&(objectClass={0})(memberOf={1}))", objectClass, groupDn );
				}
				else
				{
					searcher.Filter = String.Format( "(&(objectClass={0})(|(primaryGroupID={1})(memberOf={2})))", objectClass, primaryGroupToken, groupDn );
				}

				searcher.PropertiesToLoad.Clear();
				searcher.PropertiesToLoad.AddRange( new[] { "objectGUID", "sAMAccountName", "distinguishedName", "mail", "displayname" } );

				searcher.SizeLimit = sizeLimit;

				using (var results = searcher.FindAll())
					foreach( SearchResult result in results )
						yield return result;
			}
		}

		/// <summary>
		/// Starts the walk with empty visited-group and found-user lists, which the recursive
		/// overload shares across every level.
		/// </summary>
		private IEnumerable<SearchResult> GetUsersRecursively( DirectoryEntry searchRoot, String groupDn, int searchLimit )
		{
			List< SearchResult > searchedGroups = new List< SearchResult >();
			List< SearchResult > searchedUsers = new List< SearchResult >();

			return GetUsersRecursively( searchRoot, groupDn, searchedGroups, searchedUsers, searchLimit );
		}
		
		/// <summary>
		/// Depth-first: the subgroups of groupDn are visited first, each at most once (DN compared
		/// ignoring case), then the group's own users are yielded. searchedUsers counts users
		/// across all levels, and once it exceeds searchLimit both loops stop. Example with
		/// searchLimit 2: two users are yielded, and the third is counted, making 3 &gt; 2. That
		/// third user is not yielded and no further group is descended into. A user found in
		/// several groups is counted each time.
		/// </summary>
		private IEnumerable< SearchResult > GetUsersRecursively( DirectoryEntry searchRoot, String groupDn, List< SearchResult > searchedGroups, List< SearchResult > searchedUsers, int searchLimit )
		{
			foreach( SearchResult result in GetMembers( searchRoot, groupDn, "group", searchLimit ) )
			{
				// distinguishedName is among the attributes GetMembers loads, so index 0 is the
				// subgroup's DN.
				string subGroupDn = (string)result.Properties["distinguishedName"][0];

				if ( searchedGroups.Exists( g => String.Equals( (string)g.Properties["distinguishedName"][0], subGroupDn, StringComparison.OrdinalIgnoreCase ) ) )
					continue;

				searchedGroups.Add( result );

				if ( searchedUsers.Count > searchLimit )
				{
			        break;
				}

				foreach( SearchResult subResult in GetUsersRecursively( searchRoot, subGroupDn, searchedGroups, searchedUsers, searchLimit ) )
				{
					yield return subResult;
				}
			}

			foreach( SearchResult result in GetMembers( searchRoot, groupDn, "user", searchLimit ) )
			{
				searchedUsers.Add( result );

		        if (searchedUsers.Count > searchLimit)
		        {
					break;
		        }

				yield return result;
			}
		}

		/// <summary>
		/// Looks up one account by sAMAccountName under the base DN. 'DOM\jdoe' searches 'jdoe'; a
		/// login that does not split into exactly two parts is searched whole. With
		/// populateTokenGroups, the entry is reopened at its AdsPath to read tokenGroups, using the
		/// raw admin name rather than the domain-qualified one from GetConnection. Each binary SID
		/// is stored in string form. Returns null when the bind fails or nothing matches;
		/// exceptions are not caught here.
		/// </summary>
		public LdapUser GetLdapUserInfo( String login, Boolean populateTokenGroups )
		{
			LdapUser ldapUser = null;

			using (LdapConnection oLDAPConnection = GetConnection())
			{
				string domainName		= string.Empty;
				string accountName		= string.Empty;
				string[] parseResult	= login.Split( new string[] {"\\"}, StringSplitOptions.RemoveEmptyEntries );

				if ( parseResult.Length == 2 )
				{
					domainName	= parseResult[0];
					accountName = parseResult[1];
				}
				else
				{
					accountName	= login;
				}

				oLDAPConnection.DistinguishedName = m_oDSConnection.DistinguishedName;
				WebTrace.Instance.LogVerbose( String.Format( "Connecting to AD: {0} to get user information for user: {1}", oLDAPConnection.DistinguishedName, login ) );

				if ( oLDAPConnection.Connect() )
				{
					WebTrace.Instance.LogVerbose( String.Format( "Connected to AD: {0}", oLDAPConnection.DistinguishedName ) );

					DirectorySearcher searcher	= new DirectorySearcher( oLDAPConnection.RootNode );
					// The account name is escaped, so 'j*' matches only an account literally named
					// 'j*'.
					searcher.Filter				= String.Format( "(samaccountname={0})", EscapeLdapFilterValue( accountName ) );

					searcher.PropertiesToLoad.Add( "samaccountname" );
					searcher.PropertiesToLoad.Add( "distinguishedName" );
					searcher.PropertiesToLoad.Add( "mail" );
					searcher.PropertiesToLoad.Add( "displayname" );

					WebTrace.Instance.LogVerbose( String.Format( "Searching for user '{0}' in directory service '{1}'", accountName, oLDAPConnection.DistinguishedName ) );

					SearchResult result = searcher.FindOne();
					LdapConnection.Release( searcher );
					if ( null != result )
					{
						ldapUser = ExtractLdapUserInfo( result );

						if ( populateTokenGroups && !string.IsNullOrEmpty(ldapUser.AdsPath) )
						{
							WebTrace.Instance.LogVerbose( String.Format( "Enumerating Token Groups for User {0}: ", ldapUser.SamAccountName ) );

							DirectoryEntry dirEntry = new DirectoryEntry( ldapUser.AdsPath, m_oDSConnection.AdminUserName, m_oDSConnection.AdminPassword );
							// tokenGroups is requested by name through RefreshCache before its
							// values are read.
							dirEntry.RefreshCache( new[] { "tokenGroups" } );

							WebTrace.Instance.LogVerbose( String.Format( "Found {0} Token Groups for User {1}: ", dirEntry.Properties["tokenGroups"].Count, ldapUser.SamAccountName ) );

							foreach( object access in LdapEntry.GetBinaryValues( dirEntry, ldapUser.DistinguishedName, "tokenGroups" ) )
							{
								// Each value is a binary SID; SecurityIdentifier turns it into the
								// S-1-... string stored in TokenGroups.
								System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier((byte[])access, 0);

								string stringSidTemp = sid.ToString();

								ldapUser.TokenGroups.Add( stringSidTemp );

								WebTrace.Instance.LogVerbose( stringSidTemp );
							}
							LdapConnection.Release( dirEntry );
						}

						if ( !string.IsNullOrEmpty( ldapUser.DistinguishedName ) )
						{
							WebTrace.Instance.LogVerbose( String.Format("Found: {0} ({1})", ldapUser.DisplayName, ldapUser.DistinguishedName ) );
						}
						else
						{
							WebTrace.Instance.LogVerbose( String.Format( "User {0} NOT FOUND as the DistinguishedName was empty", login ) );
						}
					}
					else
					{
						WebTrace.Instance.LogVerbose( String.Format( "Searching for user '{0}' in directory service '{1}' did NOT return any results", accountName, oLDAPConnection.DistinguishedName ) );
					}
				}
				else
				{
					WebTrace.Instance.LogVerbose( String.Format( "Could not connect to AD: {0}", oLDAPConnection.DistinguishedName ) );
				}
			}

			return ldapUser;
		}

		public LdapUser GetLdapUserInfo( String login )
		{
			return GetLdapUserInfo( login, false );
		}

		/// <summary>
		/// Copies five attributes into a new LdapUser by walking every returned property and
		/// matching names ignoring case, so 'distinguishedname' and 'distinguishedName' both fill
		/// the DN. For a multi-valued property the last non-null value wins. Properties that were
		/// not returned leave the user's defaults in place.
		/// </summary>
		private LdapUser ExtractLdapUserInfo( SearchResult result )
		{
			LdapUser user = new LdapUser();
			foreach (string propertyKeys in result.Properties.PropertyNames)
			{
				foreach ( object assignedValues in result.Properties[propertyKeys] )
				{
					if ( propertyKeys.Equals( "adspath", StringComparison.InvariantCultureIgnoreCase ) && assignedValues != null )
					{
						user.AdsPath = assignedValues.ToString();
						WebTrace.Instance.LogVerbose( String.Format("AdsPath: {0} ", user.AdsPath) );
					}
					if ( propertyKeys.Equals( "distinguishedName", StringComparison.InvariantCultureIgnoreCase ) && assignedValues != null )
					{
						user.DistinguishedName = assignedValues.ToString();
						WebTrace.Instance.LogVerbose( String.Format("DN: {0} ", user.DistinguishedName) );
					}
					if ( propertyKeys.Equals( "samaccountname", StringComparison.InvariantCultureIgnoreCase ) && assignedValues != null )
					{
						user.SamAccountName = assignedValues.ToString();
						WebTrace.Instance.LogVerbose( String.Format("samaccountname: {0} ", user.SamAccountName) );
					}
					if ( propertyKeys.Equals( "mail", StringComparison.InvariantCultureIgnoreCase ) && assignedValues != null )
					{
						user.EmailAddress = assignedValues.ToString();
						WebTrace.Instance.LogVerbose( String.Format("email: {0} ", user.EmailAddress) );
					}
					if ( propertyKeys.Equals( "displayname", StringComparison.InvariantCultureIgnoreCase ) && assignedValues != null )
					{
						user.DisplayName = assignedValues.ToString();
						WebTrace.Instance.LogVerbose( String.Format("displayname: {0} ", user.DisplayName) );
					}
				}
			}

			return user;
		}

		/// <summary>
		/// Returns the RID, the text after the last '-' of the group's SID: S-1-5-21-10-20-30-700
		/// gives '700'. It is empty when the SID lookup fails, and FindUsers and GetMembers then
		/// drop their primaryGroupID clause.
		/// </summary>
		private string GetPrimaryGroupToken( string groupDN, DirectoryEntry de )
		{
			string rid					= string.Empty;

			string groupTokenSid		= GetGroupTokenSid( groupDN, de );
			if ( !string.IsNullOrEmpty( groupTokenSid ) )
			{
				int pos					= groupTokenSid.LastIndexOf('-');
				rid						= groupTokenSid.Substring(pos+1);
	            WebTrace.Instance.LogVerbose( String.Format( "Primary Group Token {0} FOUND for group {1}", rid, groupDN ) );
			}

			return rid;
		}

		/// <summary>
		/// Searches below de for the object whose distinguishedName equals groupDN and converts its
		/// objectSid to string form. The SID bytes are read again through LdapEntry.GetBinaryValues
		/// rather than taken from the search value. Any failure, including no match, ends in the
		/// catch, is logged as an error and yields an empty string.
		/// </summary>
		private string GetGroupTokenSid( string groupDN, DirectoryEntry de )
		{
			string stringSid = string.Empty;

			try
			{
				WebTrace.Instance.LogVerbose( String.Format("Getting group token for group {0}", groupDN) );

				DirectorySearcher searcher		= new DirectorySearcher( de );
				searcher.Filter					= string.Format("(distinguishedName={0})", groupDN );
				searcher.PropertiesToLoad.Add("objectSid");
				SearchResult result				= searcher.FindOne();
				LdapConnection.Release( searcher );

				foreach (string propertyKeys in result.Properties.PropertyNames)
				{
					foreach (object assignedValues in result.Properties[propertyKeys])
					{
						if (propertyKeys.Equals("objectSid", StringComparison.InvariantCultureIgnoreCase) && assignedValues != null)
						{
							System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(LdapEntry.GetBinaryValues(de, groupDN, propertyKeys)[0], 0);
							stringSid = sid.ToString();

							WebTrace.Instance.LogVerbose( String.Format( "Group Token Sid {0} FOUND for group {1}", stringSid, groupDN ) );
							// break leaves only the value loop; the outer loop goes on over the
							// other property names, which do not match objectSid.
							break;
						}
					}
				}
			}
			catch ( Exception e )
			{
				WebTrace.Instance.LogError( String.Format( "Exception occurred in getting group token for group {0}. Will not be able to check primary group for user", groupDN ) );
				WebTrace.Instance.LogError( e );
				stringSid = string.Empty;
			}

			return stringSid;
		}

		/// <summary>
		/// Same SID lookup against a caller-supplied DirectoryServiceConnection instead of
		/// m_oDSConnection. The connection follows GetConnection's rules: domain-qualified admin
		/// name, and anonymous when AnonymousFlag &gt; 0. Returns the group SID string, or empty
		/// when the bind fails or anything throws.
		/// </summary>
		public string GetGroupTokenSid( string groupDN, DirectoryServiceConnection oDSConnection )
		{
			string stringSid = string.Empty;

			WebTrace.Instance.LogVerbose( String.Format( "Getting Group Token SID for group '{0}' using connection '{1}'", groupDN, oDSConnection.DistinguishedName ) );

			try
			{
				string strUserName	= oDSConnection.AdminUserName;
				if ( oDSConnection.AdminUserName.IndexOf( @"\" ) < 0 && !oDSConnection.AdminUserName.Contains( "=" ) )
					strUserName		= String.Format( @"{0}\{1}", oDSConnection.DomainName, oDSConnection.AdminUserName );

				LdapConnection oLDAPConnection;

				if ( oDSConnection.AnonymousFlag > 0 )
					oLDAPConnection = new LdapConnection( oDSConnection.HostName, oDSConnection.HostPort );
				else
					oLDAPConnection = new LdapConnection( oDSConnection.HostName, oDSConnection.HostPort, strUserName, oDSConnection.AdminPassword, oDSConnection.AuthenticationMode );

				// The connection is created before the using so that either constructor branch can
				// supply it; the using still disposes it.
				using (oLDAPConnection)
				{
					oLDAPConnection.DistinguishedName = oDSConnection.DistinguishedName;

					WebTrace.Instance.LogVerbose( String.Format( "Connecting to AD using Connection {0} using user '{1}'", oDSConnection.DistinguishedName, oDSConnection.AdminUserName ) );

					if ( oLDAPConnection.Connect() )
					{
						WebTrace.Instance.LogVerbose( String.Format( "CONNECTED to AD Connection {0} using user '{1}'", oDSConnection.DistinguishedName, oDSConnection.AdminUserName ) );

						stringSid = GetGroupTokenSid( groupDN, oLDAPConnection.RootNode );

						WebTrace.Instance.LogVerbose( String.Format( "Group Token SID '{0} retrieved for group '{1}'", stringSid, groupDN ) );
					}
					else
					{
						WebTrace.Instance.LogVerbose( String.Format( "Connection FAILED to AD Connection {0} using user '{1}'", oDSConnection.DistinguishedName, oDSConnection.AdminUserName ) );
					}
				}
			}
			catch ( Exception e )
			{
				WebTrace.Instance.LogError( e );
				stringSid = string.Empty;
			}

			return stringSid;
		}
	}
}
