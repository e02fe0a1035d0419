using System;
using System.Security.Cryptography;

namespace AdminStudio.Public.Security
{
    public class Encryptor
    {
         /// <summary>
         /// Only the low 8 bits of each UTF-16 char are hashed, so the output equals SHA-1 over
         /// single-byte text. The result is always 40 lowercase hex chars, from the 20-byte digest.
         /// </summary>
         internal string EncodeSha1(string strIn)
        {
            int length = strIn.Length;
            char[] temp = new char[length];
            temp = strIn.ToCharArray();

            byte[] strBytes = new byte[length]; 

            // Keep this byte conversion as it is. Any other encoding changes every hash, and
            // stored hashes would no longer match.
            for (int i = 0; i < length; i++ )
                strBytes[i] = (byte)(temp[i]);

            SHA1CryptoServiceProvider sCSP = new SHA1CryptoServiceProvider();

            // The ToLower Part had been added because we are constructing the data from 
            // the DataSet rather than fetching it from the Database.. Databases seemed to be case insensitiv
            // so the HashPassword would return lower case hashes.. but in the DataSet case, 
            // we are rturning values upper cased becuase they have different casings in the Stored Procedure.
            // This change is strictly for being forward compatible.
            return BitConverter.ToString(sCSP.ComputeHash(strBytes)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Result is SHA-1(SHA-1(password) + salt), and the new salt is returned through SaltUsed.
        /// A null password returns null and leaves SaltUsed untouched.
        /// </summary>
        public string HashPassword(string Password, ref string SaltUsed)
        {
            if (Password != null)
            {
                Password = EncodeSha1(Password);

                //salt it..
                string strSalt = Guid.NewGuid().ToString();
                // The default Guid format leaves 32 lowercase hex chars once the hyphens are gone.
                strSalt = strSalt.Replace("-", "");
                strSalt = strSalt.Replace("{", "");
                strSalt = strSalt.Replace("}", "");

                SaltUsed = strSalt;

                Password += strSalt;
                return EncodeSha1(Password);
            }

            return null;
        }

        /// <summary>
        /// This must repeat HashPassword's steps exactly so a stored salt reproduces the stored
        /// hash. A null, empty or whitespace salt returns null.
        /// </summary>
        internal string HashPasswordEx(string Password, string SaltUsed)
        {
            if (SaltUsed == null)
                return null;

            if (SaltUsed.Trim().Length == 0)
                return null;

            if (Password != null)
            {
                Password = EncodeSha1(Password);
                Password += SaltUsed;
                return EncodeSha1(Password);
            }

            return null;
        }

    }


    [Serializable]
    internal class UserCertificate
    {
        bool _Expired = true;

        string _CertKey = string.Empty;
        string _UserName = string.Empty;
        string _PersonID = string.Empty;

        internal UserCertificate(string Key, string PersonID)
        {
            _CertKey = Key;
            _Expired = false;
            _PersonID = PersonID;
        }

        internal bool Expired
        {
            get { return _Expired; }
        }

        internal string CertKey
        {
            get { return _CertKey; }
        }
        internal string PersonID
        {
            get { return _PersonID; }
        }
    }

}
