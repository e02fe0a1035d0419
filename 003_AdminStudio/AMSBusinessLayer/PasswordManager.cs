/*
 * Hashes a string with SHA-1 and returns the digest as 40 lowercase hex characters without dashes.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for PasswordManager.
	/// </summary>
	public class PasswordManager
	{
		public PasswordManager()
		{
		}
		//--------------------------------------------------------
		public static String  EncodeSha1( String strIn)
		{
			int nLen = strIn.Length;
			char[] cArray = new char[nLen];
			cArray = strIn.ToCharArray();

			byte[] mArray = new byte [nLen];
			for(int i =0; i< nLen; i++)
				mArray[i] = (byte)cArray[i];

			SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();

			return BitConverter.ToString (cryptoTransformSHA1.ComputeHash( mArray)).Replace("-","").ToLower();

		}
	}
}
