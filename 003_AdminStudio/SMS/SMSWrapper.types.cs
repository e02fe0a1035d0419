/*
 * Plain field structs for collections, distribution points and PDFProperties, plus the
 * IRightSidePane interface with SetKey and HideControl.
 */
using System.Collections;

namespace AdminStudio.SMS
{
	public struct CollectionProperties
	{
		public string m_strCollName;
		public string m_strCollID;
		/// <summary>
		/// This is an ArrayList, so child entries need a cast when read back.
		/// </summary>
		public ArrayList m_arrChildColl;
	}

	public struct DistributionPointProperties
	{
		public string m_strSiteCode;
		public string m_strNALPath;
		public string m_strDistName;
		public string m_strSiteName;
	}

	public struct PDFProperties
	{
		public string m_strPublisher;
		public string m_strName;
		public string m_strVersion;
		public string m_strLanguage;
		public uint m_nPDFID;
	}

	public interface IRightSidePane
	{
		void SetKey(string str);
		void HideControl();
	}
}
