namespace LDAPDirectoryServices
{
	/// <summary>
	/// Kind of directory service; the number is what AMS_DirectoryServices.DirectoryServiceType stores
	/// (1 Active Directory, 2 Novell eDirectory, as WFMEnums.EDirectoryServiceType lists them).
	/// </summary>
	public enum EDirectoryServiceType
	{
		AD					= 1,
		/// <summary>
		/// Alias of AD, so it stores the same number, 1.
		/// </summary>
		eActiveDirectory	= AD,
		NSDS				= 2,
		ADAM				= 3
	}
}
