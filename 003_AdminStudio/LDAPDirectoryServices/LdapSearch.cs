using System;
using System.Collections;
using System.DirectoryServices;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// A search below a connection's RootNode; the results are LdapEntry objects.
	/// </summary>
	public class LdapSearch
	{
		public LdapSearch()
		{
			// Defaults are every object and the whole subtree; a SizeLimit of 0 leaves both the
			// searcher and the loop below unlimited.
			Filter		= "(objectClass=*)";
			Scope		= SearchScope.Subtree;
		}

		public String		Filter		{ get; set; }
		public SearchScope	Scope		{ get; set; }
		public int			SizeLimit	{ get; set; }

		/// <summary>The matching entries (LdapEntry), or null when the connection is not bound.</summary>
		public ArrayList Search( LdapConnection oConnection )
		{
			if ( oConnection == null || oConnection.RootNode == null )
				return null;

			ArrayList oResults = new ArrayList();
			DirectorySearcher oSearcher = new DirectorySearcher( oConnection.RootNode, Filter );
			try
			{
				oSearcher.SearchScope	= Scope;
				if ( SizeLimit > 0 )
					oSearcher.SizeLimit	= SizeLimit;

				using (SearchResultCollection oFound = oSearcher.FindAll())
				{
					foreach( SearchResult oResult in oFound )
					{
						// Read here (attributes and name) and released: the callers keep the entries, not their connections.
						DirectoryEntry oEntry = oConnection.OpenEntry( oResult.Path );
						try
						{
							// Attributes and name are loaded before the release, so the LdapEntry
							// built below works from these cached values.
							oEntry.RefreshCache();
							String strName = oEntry.Name;
						}
						finally
						{
							LdapConnection.Release( oEntry );
						}
						oResults.Add( new LdapEntry( oEntry ) );
						if ( SizeLimit > 0 && oResults.Count >= SizeLimit )
							break;
					}
				}
			}
			finally
			{
				// The searcher is released even when FindAll or a read throws.
				LdapConnection.Release( oSearcher );
			}
			return oResults;
		}
	}
}
