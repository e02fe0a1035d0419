namespace EncryptionUtility
{
    /// <summary>
    /// Encrypts the connection information WFM sends to the AdminStudio server (the ConnectionInfo header of
    /// its API calls): Encryptor under the key both sides share.
    /// </summary>
    public class EncryptionUtility : Encryptor
    {
        /// <summary>
        /// Fixed arguments, so every instance gets the same Encryptor setup.
        /// </summary>
        public EncryptionUtility() : base("AdminStudio", "ConnectionInfo") { }
    }
}
