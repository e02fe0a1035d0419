namespace AdminStudio.Data
{
	/// <summary>How a user signs in (AuthenticateFactory picks the authenticator by it). The eut.. and the
	/// Windows/AES names are the names other callers use for the same kinds.</summary>
	public enum EUserType
	{
		eAMSUser = 0,
		eLdapUser = 1,
		eGuestUser = 2,
		eSSOUser = 3,
		eSSODBUser = 4,
		eSSOinDBUser = 5,
		/// <summary>
		/// The aliases share values, so eutSQL, eAMSUser and AESUser are the same value. A switch
		/// cannot have case labels for two of them.
		/// </summary>
		eutSQL = eAMSUser,
		eutLDAP = eLdapUser,
		eutGuest = eGuestUser,
		AESUser = eAMSUser,
		WindowsUser = eSSOUser
	}
}
