/*
 * Supplies the SMS back end's page paths, all under /ASDistribution/SMS/. Settings go to
 * SMSSettings.aspx, while creation, modification, status and deletion all share SMSMain.aspx.
 */
using System;
using System.Web;
using AdminStudio.ProviderBase;

namespace AdminStudio.SMS
{
	public class SMSProvider:DistributionProvider
	{

		#region private members
		private string m_strAppRootPath;
		#endregion

		//constructor
		public SMSProvider()
		{
			// Reads HttpContext.Current.Session, so the object must be built during a request with
			// session state or this line throws.
			if (HttpContext.Current.Session["AMS"] != null && 
				HttpContext.Current.Session["AMS"].ToString().Equals("true"))
			{
				m_strAppRootPath = "/ASDistribution/SMS/";
			}
			else
			{
				m_strAppRootPath = "/ASDistribution/SMS/";
			}

		}
		
		#region Public functions
		public override string GetProviderSettingsPage()
		{
			return m_strAppRootPath + "SMSSettings.aspx";
		}

		public override string GetPackageCreationPage()
		{
			return m_strAppRootPath + "SMSMain.aspx";
		}

		public override string GetPackageModifyPage()
		{
			return m_strAppRootPath + "SMSMain.aspx";
		}

		public override string GetPackageStatusPage()
		{
			return m_strAppRootPath + "SMSMain.aspx";
		}

		public override string GetPackageDeletePage()
		{
			return m_strAppRootPath + "SMSMain.aspx";
		}
		#endregion

	}//class ends
}//namespace ends
