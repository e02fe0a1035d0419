namespace AMSBusinessLayer
{
	/// <summary>A person row as the people search reads it, with the connection of its directory service.</summary>
	public class PersonInfo
	{
		public string PersonID { get; set; }
		public string CompanyID { get; set; }
		public string UserName { get; set; }
		public string FullName { get; set; }
		public string DistinguishedName { get; set; }
		public string DirectoryServiceID { get; set; }
		public DirectoryServiceConnection DirectoryServiceConnection { get; set; }
		/// <summary>
		/// A group row stands for a directory group; the people search lists its members from the
		/// directory instead of this row.
		/// </summary>
		public bool IsGroup { get; set; }
		public bool IsAutoImported { get; set; }
		public bool IsDisabled { get; set; }
		public int AssignedAppCount { get; set; }
	}
}
