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
			using (DirectorySearcher oSearcher = new DirectorySearcher( oConnection.RootNode, Filter ))
			{
				oSearcher.SearchScope	= Scope;
				if ( SizeLimit > 0 )
					oSearcher.SizeLimit	= SizeLimit;

				using (SearchResultCollection oFound = oSearcher.FindAll())
				{
					foreach( SearchResult oResult in oFound )
					{
						oResults.Add( new LdapEntry( oConnection.OpenEntry( oResult.Path ) ) );
						if ( SizeLimit > 0 && oResults.Count >= SizeLimit )
							break;
					}
				}
			}
			return oResults;
		}
	}
}
