/*
 * Plain data holder for one user or group record; every field starts as an empty string or false,
 * so no field is null unless a caller assigns null.
 */
using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for User.
	/// </summary>
	public class AsUser
	{
		public string personID = string.Empty;
		public string companyID = string.Empty;
		public string userName = string.Empty;
		public string password = string.Empty;
		public string email = string.Empty;
		public string location = string.Empty;
		public string directoryServiceID = string.Empty;
		public string distinguishedName = string.Empty;
		public bool isDisabled = false;
		public bool isAutoImported = false;
		public bool isGroup = false;
	}	
}
