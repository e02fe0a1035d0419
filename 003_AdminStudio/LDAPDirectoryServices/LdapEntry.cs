using System;
using System.Collections;
using System.DirectoryServices;
using System.Reflection;
using System.Text;

namespace LDAPDirectoryServices
{
	/// <summary>
	/// One directory object: its attributes by name (case-insensitive) as strings or bytes.
	/// </summary>
	public class LdapEntry : IDisposable
	{
		private DirectoryEntry	m_oEntry;

		/// <summary>
		/// The entry is held, not copied; Dispose hands it to LdapConnection.Release.
		/// </summary>
		public LdapEntry( DirectoryEntry oEntry )
		{
			m_oEntry	= oEntry;
		}

		/// <summary>Relative name, e.g. "cn=John Doe".</summary>
		public String Name
		{
			get { return m_oEntry.Name; }
		}

		public String SchemaClassName
		{
			get { return m_oEntry.SchemaClassName; }
		}

		/// <summary>The entry's distinguished name, read off its path.</summary>
		public String DistinguishedName
		{
			get
			{
				String strPath	= m_oEntry.Path ?? "";
				int nSchema		= strPath.IndexOf( "://", StringComparison.Ordinal );
				if ( nSchema < 0 )
					return strPath;
				int nSlash		= strPath.IndexOf( '/', nSchema + 3 );
				return nSlash < 0 ? "" : strPath.Substring( nSlash + 1 );
			}
		}

		/// <summary>First value of the attribute as a string; null when the entry has none.</summary>
		public String this[ String strAttribute ]
		{
			get
			{
				String[] aValues = GetPropertyValues( strAttribute );
				if ( aValues != null && aValues.Length > 0 )
					return aValues[0];
				// Only distinguishedName has a fallback, read off the path; every other absent
				// attribute reads as null.
				if ( String.Equals( strAttribute, "distinguishedName", StringComparison.OrdinalIgnoreCase ) )
					return DistinguishedName;
				return null;
			}
		}

		public String[] GetPropertyValues( String strAttribute )
		{
			if ( String.IsNullOrEmpty( strAttribute ) || !m_oEntry.Properties.Contains( strAttribute ) )
				return null;

			PropertyValueCollection oValues = m_oEntry.Properties[strAttribute];
			if ( oValues == null || oValues.Count == 0 )
				return null;

			String[] aValues = new String[oValues.Count];
			for ( int i = 0; i < oValues.Count; i++ )
			{
				byte[] aBytes	= oValues[i] as byte[];
				// Byte values are decoded as UTF-8; a null value becomes an empty string through
				// Convert.ToString.
				aValues[i]		= aBytes != null ? Encoding.UTF8.GetString( aBytes ) : Convert.ToString( oValues[i] );
			}
			return aValues;
		}

		public byte[] GetPropertyBytes( String strAttribute )
		{
			if ( String.IsNullOrEmpty( strAttribute ) || !m_oEntry.Properties.Contains( strAttribute ) )
				return null;

			object oValue = m_oEntry.Properties[strAttribute].Value;
			// A multi-valued attribute arrives as object[]; only its first value is used.
			if ( oValue is object[] )
				oValue	= ((object[])oValue)[0];
			byte[] aBytes = oValue as byte[];
			// A value that is not a byte array is read again from the server as raw bytes, first
			// value only.
			if ( aBytes == null && oValue != null )
				aBytes	= GetBinaryValues( m_oEntry, DistinguishedName, strAttribute )[0];
			return aBytes;
		}

		/// <summary>
		/// The values of a binary attribute (objectSid, tokenGroups) of the entry strDN, read through oEntry's connection, as byte[]s, as
		/// .NET hands them out. Mono's DirectoryEntry and DirectorySearcher give every value as text decoded from UTF-8, which loses the
		/// bytes of a SID; its LDAP client (the entry's internal conn, a Novell.Directory.Ldap.LdapConnection) has them as they came.
		/// </summary>
		internal static byte[][] GetBinaryValues( DirectoryEntry oEntry, String strDN, String strAttribute )
		{
			object oConnection	= typeof( DirectoryEntry ).GetProperty( "conn", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( oEntry, null );
			object oLdapEntry	= oConnection.GetType().GetMethod( "Read", new[] { typeof( String ), typeof( String[] ) } ).Invoke( oConnection, new object[] { strDN, new[] { strAttribute } } );
			object oAttribute	= oLdapEntry.GetType().GetMethod( "getAttribute", new[] { typeof( String ) } ).Invoke( oLdapEntry, new object[] { strAttribute } );
			if ( oAttribute == null )
				return new byte[0][];
			// Each sbyte[] is copied bit for bit, so -1 comes out as 255. An attribute the entry
			// lacks gives an empty array, not null.
			return Array.ConvertAll( (sbyte[][])oAttribute.GetType().GetProperty( "ByteValueArray" ).GetValue( oAttribute, null ), aValue =>
			{
				byte[] aBytes	= new byte[aValue.Length];
				Buffer.BlockCopy( aValue, 0, aBytes, 0, aValue.Length );
				return aBytes;
			} );
		}

		public String[] GetPropertyNames()
		{
			ArrayList oNames = new ArrayList();
			foreach( String strName in m_oEntry.Properties.PropertyNames )
				oNames.Add( strName );
			return (String[])oNames.ToArray( typeof( String ) );
		}

		public void Dispose()
		{
			if ( m_oEntry != null )
				LdapConnection.Release( m_oEntry );
		}

		public override string ToString()
		{
			return m_oEntry.Path;
		}
	}
}
