/*
 * A struct of string fields that bundles user, application, item and company identifiers with the
 * new file's server path, client path and type.
 */
namespace AdminStudio.Web.FileShare
{
	public struct ProcessInfo
	{
		public string strUserID;
		public string strAppItemID;
		public string strServiceCompany;
		public string strCustomerCompany;
		public string strMinorItemID;
		public string strAppName;
		public string guidApp;

		public string strNewFileServerPath;
		public string strNewFileClientPath;
		public string strNewFileType;
	}
}
