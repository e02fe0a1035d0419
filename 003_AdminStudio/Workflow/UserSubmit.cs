/*
 * Declares the contract for submitting application data. It covers loading the application
 * DataSet, building views over its item tables, saving changed tables, counting finished and
 * required items, writing audit trail entries and submitting the request.
 */
using System;
using System.Collections;
using System.Data;

using AMSBusinessLayer;
using AdminStudio.Data.BusinessLayer;

namespace AdminStudio.Workflow
{
	/// <summary>
	/// Summary description for IDataSubmission.
	/// </summary>
	public interface IDataSubmission
	{
		DataSet GetApplicationDataSet();
		void CallUpdateTable(string TableName, DataSet dsChange);
		void UpdateFields();

		DataView GetDataMajorItemsView(DataSet dsLocal, bool SortByID);
		DataView GetDataMinorItemsView(DataSet dsLocal, bool SortByID);
		DataView GetWFMinorItemsView(DataSet dsLocal, bool SortByID);
		DataTable GetDataTableChanges(string TableName, DataSet AppDS);
		/// <summary>
		/// FinishedCount, ReqCount, MissingSummary and PreMajor are ref parameters, so callers must
		/// assign them before the call and read the results from them afterwards.
		/// </summary>
		bool GetMajorFinishedReqCount(string ApplicationItemID, DataSet AppDataSet, string MajorItem, string MajorItemId, bool bFinished, 
			ref int FinishedCount, ref int ReqCount, ref ArrayList MissingSummary, ref string PreMajor);
		bool IsAppReqDataDone(DataSet AppDataSet, bool Finished, ref ArrayList MissingSummary, ref string PreMajor);
		bool CreateAuditTrail(AuditTypeCode TypeCode, string CurrentAppItemID, string LoggedPersonID, string OldValue, string NewValue);
		bool CreateAuditTrail(AuditTypeCode TypeCode, string CurrentAppItemID, string LoggedPersonID);
		/// <summary>
		/// ChangesConditions is passed by ref in every update method here, so callers must assign
		/// it before the call and read the result from it afterwards.
		/// </summary>
		bool UpdateRecord(DataSet AppDataSet, string MinorItemID, string LoggedPersonID, string sValue, ref bool ChangesConditions);
		bool UpdateRecord(DataSet dsApp, string LoggedPersonID, string sValue, DataRowView dr,
			ref bool ChangesConditions);
		bool UpdateWFRecord(DataSet AppDataSet, string MinorItemID, string LoggedPersonID, string sValue, ref bool ChangesConditions);
		string SubmitApplicationRequestEx(DataSet AppDataSet, string strLoggedPersonID);

	}
}
