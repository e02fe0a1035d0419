/*
 * Offers a package creation entry point for SMS that returns true for every package ID it is
 * given.
 */
using System;
using AdminStudio.Trace;
using AdminStudio.Data;
using System.Web;

namespace AdminStudio.SMS
{
	public class SMSDistribute
	{
		public SMSDistribute()
		{ }

		public bool CreatePackage(int nPackageID)
		{
			string strCommand =
				String.Format(
				"SELECT [PackageInternalID] FROM [AMS_SMSPackageProperties] " +
				 "WHERE AppCatalogID_='{0}'", HttpContext.Current.Request.QueryString["AppID"]);

			return true;
		}

	}//class ends
}//namespace ends
