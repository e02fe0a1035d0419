/*
 * Types for people search: a PERSON record whose fields are all text except isGroup and type, and
 * enums for the search source, person kind and detail level.
 */
namespace AdminStudio.Search.People
{
	/// <summary>
	/// Summary description for SubscriberType.
	/// </summary>
	public struct PERSON
	{
		public string identifier;
		public string name;
		public string applicationcount;
		public string emailAddress;
		public bool isGroup;
		public PersonType type;
		public string fullName;
	}

	/// <summary>
	/// Users, StartsWith and Anywhere all equal estDatabase (0), so a value cannot show which of
	/// them was meant.
	/// </summary>
	public enum SearchType:int
	{
		estDatabase,
		estDirectoryService,
		Users = estDatabase,
		StartsWith = estDatabase,
		Anywhere = estDatabase
	}

	public enum PersonType:int
	{
		eptDatabase,
		eptDirectoryServiceUser,
		eptDirectoryServiceGroup,
		DatabaseUser = eptDatabase,
		LDAPUser = eptDirectoryServiceUser,
		LdapUser = eptDirectoryServiceUser,
		WindowsUser = eptDatabase,
		LDAPGroup = eptDirectoryServiceGroup,
		LdapGroup = eptDirectoryServiceGroup
	}

	public enum InformationLevel:int
	{
		eilUser,
		eilDetailed,
		NamePlusEmail,
		NamesAndEmail,
		NamePlusEmailPlusUserIdentifier,
		Append = eilDetailed   // ProjectService asks it and reads the appended AppAssignedCount
	}
}
