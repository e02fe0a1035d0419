/*
 * Holds one provider's configuration and lazily creates its provider object by loading the named
 * class from the configured assembly file. ProviderBrowser fills the properties from a config file
 * and calls IsProviderInfoValid before registering the object.
 */
using System;
using System.Runtime.Remoting;
using System.Reflection;
using AdminStudio.Trace;

namespace AdminStudio.ProviderBase
{
	public class ProviderInfo
	{
		#region member data
		private string	m_strDisplayName;
		private string	m_strAssemblyPath;
		private string	m_strProvClassName;
		private DistributionProvider	m_PrvObject = null;
		private int	m_nProviderID = 0;
		private	WebTrace	m_traceObj;
		#endregion

		public string DisplayName
		{
			get {return m_strDisplayName;}	
			set {m_strDisplayName = value;}
		}

		public string AssemblyPath
		{
			get { return m_strAssemblyPath; }
			set { m_strAssemblyPath = value; }
		}

		public int ProviderID
		{
			get { return m_nProviderID; }
			set { m_nProviderID = value; }
		}

		public string ProviderClassName
		{
			get { return m_strProvClassName; }
			set { m_strProvClassName = value; }
		}

		public DistributionProvider ProviderObject
		{
			get
			{
				try
				{
					if (m_traceObj != null)
						m_traceObj.LogVerbose("Entered in get_ProviderObject() method in ProviderInfo.cs");
					// The instance is created once and cached. If creation fails, the field stays
					// null, so the next access tries again.
					if(m_PrvObject == null)
					{
						ObjectHandle	objHandle  =  Activator.CreateInstanceFrom(m_strAssemblyPath,
							m_strProvClassName);
						// The cast throws InvalidCastException when the class does not derive from
						// DistributionProvider. The catch logs it and null is returned.
						m_PrvObject = (DistributionProvider)objHandle.Unwrap();
					}
					if (m_PrvObject == null && m_traceObj != null)
						m_traceObj.LogError(string.Format("get_ProviderObject() in ProviderInfo.cs - Invalid DistributionProvider Object. Provider AssemblyPath: {0}, Provider Class Name: {1}",m_strAssemblyPath,m_strProvClassName));
				}
				catch(Exception exc)
				{
					if (m_traceObj != null)
						m_traceObj.LogError(string.Format("Exception:{0} in ProviderInfo::get_ProviderObject - Provider AssemblyPath: {1}, Provider Class Name: {2}",exc.Message, m_strAssemblyPath, m_strProvClassName));
				}
				return m_PrvObject; 
			}
		}

		public	bool	IsProviderInfoValid()
		{
			// A string property that was never set is null here and Length throws, so callers must
			// catch. An ID of zero or below is rejected.
			if (m_strDisplayName.Length > 0 && m_strAssemblyPath.Length > 0 &&
				m_strProvClassName.Length > 0 && m_nProviderID > 0)
				return true;
			else
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("ProviderInfo::IsProviderInfoValid -  Invalid Provider. DisplayName: {0} AssemblyPath: {1} ProviderID: {2}, ProviderClassName: {3}", m_strDisplayName, m_strAssemblyPath, m_nProviderID, m_strProvClassName));
			}
			return false;
		}

		public	ProviderInfo()
		{
			m_nProviderID = 0;
			m_traceObj = WebTrace.Instance;
		}
	}
}
