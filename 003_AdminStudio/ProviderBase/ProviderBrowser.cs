/*
 * Builds one registry of distribution providers from config files on disk and hands out their
 * descriptions and objects by integer ID. The constructor scans each subfolder of
 * ASDistribution/SMS under the application root and passes a config file named after that folder
 * to ProcessProviderInfo. ProcessProviderInfo reads the file's attributes into a ProviderInfo and
 * adds it to the table if it is valid. GetProviderObject looks up that ProviderInfo and asks it
 * for its cached or newly created provider object.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using AdminStudio.Trace;
using AdminStudio.ProviderBase;
using System.Xml;


namespace AdminStudio.ProviderBase
{
	public sealed class ProviderBrowser
	{
		#region member data
		/// <summary>
		/// The static initializer runs the constructor, which reads HttpContext.Current.Session, so
		/// the class must first be used inside a request with session state. A missing provider
		/// folder makes type initialization fail.
		/// </summary>
		public static readonly ProviderBrowser Instance = new ProviderBrowser();

		/// <summary>
		/// Keys are boxed provider IDs and values are ProviderInfo objects. An int passed to
		/// ContainsKey matches them because boxed ints compare by value.
		/// </summary>
		private Hashtable  prvColl = new Hashtable();
		private WebTrace m_traceObj;
		#endregion

		//constructor
		private	ProviderBrowser()
		{
			m_traceObj = WebTrace.Instance;

			if (m_traceObj != null)
				m_traceObj.LogVerbose("Entered in ProviderBrowser constructor in ProviderBrowser.cs");
			
			string strSubDir = null;
			
			if (HttpContext.Current.Session["AMS"] != null && 
				HttpContext.Current.Session["AMS"].ToString().Equals("true"))
				strSubDir = Path.Combine(HttpRuntime.AppDomainAppPath, "ASDistribution", "SMS");
			else
				strSubDir = Path.Combine(HttpRuntime.AppDomainAppPath, "ASDistribution", "SMS");

			//GetSubDirectories
			string[] arrSubDirs= System.IO.Directory.GetDirectories(strSubDir);

			if (m_traceObj != null)
				m_traceObj.LogInfo(string.Format("ProviderBrowser Constructor - No. of SubDirs found: {0}", arrSubDirs.Length));

			foreach (string strDirectory in arrSubDirs)
			{
				string shortDirName=Path.GetFileName(strDirectory);
				// For example, a folder named Foo is read only if it contains Foo.config.
				string strConfigFile = Path.Combine(strDirectory, shortDirName + ".config");
				
				if(File.Exists(strConfigFile))
					ProcessProviderInfo(strConfigFile);
			}
		}

		
		//member functions

		public	ProviderInfo	GetProviderInfo(int prvId)
		{
			if (m_traceObj != null)
				m_traceObj.LogVerbose(string.Format("Entered in GetProviderInfo() of ProviderBrowser.cs. prvId={0}",prvId));
            if (prvColl.ContainsKey(prvId))
				return ((ProviderInfo)prvColl[prvId]);

			else 
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("GetProviderInfo() in ProviderBrowser.cs -  Unable to find provider info for Provider id: {0}",prvId));
			}
			return null;
		}


		public	Hashtable	GetProvidersCollection()
		{
			if (m_traceObj != null)
				m_traceObj.LogVerbose("Entered in GetProvidersCollection() of ProviderBrowser.cs");
			// Returns the live table, not a copy.
			return prvColl;
		}

		public	DistributionProvider	GetProviderObject(int	prvId)
		{
			if (m_traceObj != null)
				m_traceObj.LogVerbose(string.Format("Entered in GetProviderObject() of ProviderBrowser.cs. prvId={0}",prvId));
			ProviderInfo	prvInfo = GetProviderInfo(prvId);
			if (prvInfo != null)
				return prvInfo.ProviderObject;
			else
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("ProviderBrowser::GetProviderObject - Invalid ProviderInfo object for ProviderKey: {0}",prvId));
			}
			return null;
		}


		private void ProcessProviderInfo(string strConfigFile)
		{
			if (m_traceObj != null)
				m_traceObj.LogVerbose(string.Format("Entered in ProcessProviderInfo() of ProviderBrowser.cs - ConfigFile: {0}", strConfigFile));
			XmlTextReader xtReader = new XmlTextReader(strConfigFile);
			xtReader.XmlResolver = null;
			try
			{
				ProviderInfo prvInfo = new ProviderInfo();

				while(xtReader.Read())
				{
					// All ProviderSettings elements in the file fill the same ProviderInfo, so
					// when an attribute repeats, the last value wins. Other elements are ignored.
					if(xtReader.LocalName.Equals("ProviderSettings"))
					{
						while(xtReader.MoveToNextAttribute())
						{
							switch(xtReader.Name)
							{
								case "DisplayName":
									prvInfo.DisplayName = xtReader.Value;
									break;

								case "AssemblyPath": 
									prvInfo.AssemblyPath = HttpRuntime.BinDirectory + xtReader.Value;
									break;
							
								case "ProviderClass":
									prvInfo.ProviderClassName = xtReader.Value;
									break;

								case "ProvId":
									prvInfo.ProviderID = Convert.ToInt32(xtReader.Value, 10);
									break;
							}
						}
					}
				}// end while reader.read
				// Validation throws NullReferenceException when an attribute is absent, Add throws
				// ArgumentException for a ProvId already loaded, and a non-numeric ProvId throws
				// earlier. All of these land in the general catch, so the file is logged and
				// skipped and any earlier provider stays.
				if(prvInfo.IsProviderInfoValid())
					prvColl.Add(prvInfo.ProviderID, prvInfo);
			}
			catch (XmlException exc)
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("Caught XMLException in ProcessProviderInfo() of ProviderBrowser.cs . Message: {0}", exc.Message));
			}
			catch(Exception exc)
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("Caught Exception in ProcessProviderInfo() of ProviderBrowser.cs. Message: {0}", exc.Message));
			}
			finally
			{
				xtReader.Close();
			}
		}
	}// end class
} // end namespace
