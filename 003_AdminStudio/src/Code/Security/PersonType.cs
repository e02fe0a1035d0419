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

	public enum SearchType:int
	{
		estDatabase,
		estDirectoryService	
	}

	public enum PersonType:int
	{
		eptDatabase,
		eptDirectoryServiceUser,
		eptDirectoryServiceGroup
	}

	public enum InformationLevel:int
	{
		eilUser,
		eilDetailed
	}
}
