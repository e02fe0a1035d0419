using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Reflection;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// A bound connection to an LDAP directory at one distinguished name (the RootNode).
	/// </summary>
	public class LdapConnection : IDisposable
	{
		private DirectoryEntry		m_oRootNode;

		public LdapConnection( String strHostName, int nHostPort )
		{
			HostName			= strHostName;
			HostPort			= nHostPort;
			// Anonymous, as no credentials are given.
			AuthenticationMode	= AuthenticationTypes.Anonymous;
		}

		public LdapConnection( String strHostName, int nHostPort, String strUserName, String strPassword, AuthenticationTypes eAuthenticationMode )
		{
			HostName			= strHostName;
			HostPort			= nHostPort;
			UserName			= strUserName;
			Password			= strPassword;
			AuthenticationMode	= eAuthenticationMode;
		}

		public String				HostName			{ get; set; }
		public int					HostPort			{ get; set; }
		public String				DistinguishedName	{ get; set; }
		public String				UserName			{ get; set; }
		public String				Password			{ get; set; }
		public AuthenticationTypes	AuthenticationMode	{ get; set; }
		public String				ErrorMessage		{ get; private set; }

		/// <summary>The entry at DistinguishedName, bound by Connect.</summary>
		public DirectoryEntry RootNode
		{
			// Null before Connect succeeds and after Close.
			get { return m_oRootNode; }
		}

		public String Path
		{
			get
			{
				String strServer = HostPort > 0 ? String.Format( "{0}:{1}", HostName, HostPort ) : HostName;
				return String.IsNullOrEmpty( DistinguishedName ) ? String.Format( "LDAP://{0}", strServer ) : String.Format( "LDAP://{0}/{1}", strServer, DistinguishedName );
			}
		}

		/// <summary>
		/// Binds to the directory at DistinguishedName with the credentials given; false (and ErrorMessage) when the
		/// server can't be reached, the credentials are refused or the entry does not exist.
		/// </summary>
		public bool Connect()
		{
			// Releases the previous root node first. On failure, RootNode stays null.
			Close();
			ErrorMessage		= null;
			try
			{
				// Bind and read the entry once (a wrong password or a missing entry fails here); the root node is a
				// fresh entry with the same credentials, as a read closes the connection it was made on.
				DirectoryEntry oProbe = CreateEntry();
				try
				{
					oProbe.RefreshCache();
				}
				finally
				{
					Release( oProbe );
				}
				m_oRootNode		= CreateEntry();
				return true;
			}
			catch( Exception ex )
			{
				ErrorMessage	= ex.Message;
			}
			return false;
		}

		private DirectoryEntry CreateEntry()
		{
			return OpenEntry( Path );
		}

		/// <summary>An entry of this directory (by its LDAP path) opened with this connection's credentials.</summary>
		public DirectoryEntry OpenEntry( String strPath )
		{
			// Without a user name, the bind is anonymous, and Password and AuthenticationMode are
			// ignored.
			if ( String.IsNullOrEmpty( UserName ) )
				return new DirectoryEntry( strPath, null, null, AuthenticationTypes.Anonymous );
			return new DirectoryEntry( strPath, UserName, Password, AuthenticationMode );
		}

		public void Close()
		{
			if ( m_oRootNode != null )
			{
				Release( m_oRootNode );
				m_oRootNode	= null;
			}
		}

		/// <summary>
		/// Disposes an entry or searcher and the connection it opened. Mono's LDAP client (its private _conn), closing a connection
		/// bound with a name and password, sends an unbind and closes the socket under its own reader thread, which then dies of an
		/// ObjectDisposedException (or the closing thread of a NullReferenceException, or the runtime of a segfault) and takes the
		/// process down; bound anonymously first, the connection has nothing to unbind and closes cleanly.
		/// A bind's reply (a refused one's too) can reach the caller while the reader thread still handles it; a dispose (or the
		/// client's synchronous Bind itself) then clears the request under that thread (NullReferenceException in Message.putReply).
		/// So the anonymous bind is sent without taking its reply, and a read of the root entry goes out before the dispose: its
		/// request waits for the bind's write lock, which the reader frees when done with the bind.
		/// </summary>
		internal static void Release( Component oDirectoryObject )
		{
			// An object with no _conn field, or whose connection is not open, is only disposed.
			FieldInfo oField	= oDirectoryObject.GetType().GetField( "_conn", BindingFlags.Instance | BindingFlags.NonPublic );
			object oConnection	= oField != null ? oField.GetValue( oDirectoryObject ) : null;
			if ( oConnection != null && (bool)oConnection.GetType().GetProperty( "Connected" ).GetValue( oConnection, null ) )
			{
				Type oType	= oConnection.GetType();
				try
				{
					if ( (bool)oType.GetProperty( "Bound" ).GetValue( oConnection, null ) )
						oType.GetMethod( "Bind", new[] { typeof( int ), typeof( String ), typeof( sbyte[] ), oType.Assembly.GetType( "Novell.Directory.Ldap.LdapResponseQueue" ) } ).Invoke( oConnection, new object[] { 3, null, null, null } );
					// The empty DN reads the root entry.
					oType.GetMethod( "Read", new[] { typeof( String ) } ).Invoke( oConnection, new object[] { "" } );
				}
				catch( TargetInvocationException ) { }
			}
			// Runs on every path.
			oDirectoryObject.Dispose();
		}

		/// <summary>For a using block around an entry or searcher that another using disposes plainly: releases it (Release) first.</summary>
		internal static IDisposable Releasing( Component oDirectoryObject )
		{
			// The Releaser calls Release when the using block ends.
			return new Releaser( oDirectoryObject );
		}

		private sealed class Releaser : IDisposable
		{
			private readonly Component m_oDirectoryObject;
			public Releaser( Component oDirectoryObject ) { m_oDirectoryObject = oDirectoryObject; }
			public void Dispose() { Release( m_oDirectoryObject ); }
		}

		public void Dispose()
		{
			// Releases only the root node. Entries from OpenEntry stay the caller's to release.
			Close();
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
