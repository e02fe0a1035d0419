namespace ISAMS
{
	/// <summary>
	/// Plug-in notified of request events (PlugInManager loads the classes implementing it from bin/Plugins).
	/// Each call gets the request id and an XML description of the event (ApplicationInfo).
	/// </summary>
	public interface IPlugin
	{
		/// <summary>
		/// Every plug-in method gets the request id first.
		/// </summary>
		void AppBinariesSubmitted( string strAppId, string strAppXmlInfo );
		void AppRequestSubmitted( string strAppId, string strAppXmlInfo );
		void AppWorkflowStepComplete( string strAppId, string strAppXmlInfo );
		void AppMetaDataChanged( string strAppId, string strAppXmlInfo );
		void AppRepackageApproved( string strAppId, string strAppXmlInfo );
	}

	/// <summary>Plug-in that is also told when a workflow step starts and when an asynchronous operation ends.</summary>
	public interface IPlugin2 : IPlugin
	{
		void AppWorkflowStepInitiated( string strAppId, string strAppXmlInfo );
		/// <summary>
		/// Unlike the others, this one gets the operation type and its results instead of the
		/// request XML.
		/// </summary>
		void AsyncOperationCompleted( string strAppId, string strOperationType, string strOperationResults );
	}

	/// <summary>Plug-in that also validates data groups and whole requests; it may rewrite the XML it is given.</summary>
	public interface IPlugin3 : IPlugin2
	{
		/// <summary>
		/// strAppXmlInfo is passed by ref, so XML rewritten by the plug-in replaces the caller's
		/// copy.
		/// </summary>
		bool ValidateDataGroup( string strAppId, ref string strAppXmlInfo );
		bool ValidateRequest( string strAppId, ref string strAppXmlInfo );
	}
}
