namespace AMSBusinessLayer
{
	/// <summary>
	/// AuditTypeCode: which operation created the Entity.
	/// </summary>
	public enum AuditTypeCode:int
	{
		FielsChanged = 1,
		
		// WFStep
		WFStep_Begin = 90,
		WFStep_Complete = 100,
		WFStep_Cancel = 110,
		/// <summary>
		/// Rollback values 101 and 102 sit between WFStep_Complete and WFStep_Cancel, so
		/// declaration order does not match numeric order.
		/// </summary>
		WFStepRollback_User = 101,
		WFStepRollback_System = 102,

		// Email
		EmailIssue = 201,
        EmailWFRollback = 202,
        EmailDataUnlockOrReject = 203,
        EmailWFAdvance = 204,
        EmailIssueRespond = 205,


        DataChange = 300,
        /// <summary>
        /// Begin codes 291 and 292 fall below DataChange 300, each nine or ten below its matching
        /// completion code.
        /// </summary>
        DataSubmit_Begin = 291,
        DataSubmit_Complete = 301,
        DataAccept_Begin = 292,
        DataAccept_Complete = 302,
        DataAccept_Cancel = 312,


        
        // Data 
        DataUnlock = 303,
		DataReject = 304,
		AppNameChange = 305,
		DataEdit = 306,

        // SLA 
        SLA_Start = 400,
		SLA_Stop = 401,

        // WFPhase (next actionstep level)
        WFPhase_Begin = 500,
		WFPhase_Complete = 501,
		WFPhase_Cancel = 502,

		// 600-699 resevered for User/Group/Role management
		UserManagement = 600,

        // 700-799 Work assignment
        WorkAssignment = 700,

        Workflow_Step_Approved = 800,
        Workflow_Step_Rejected = 801,
    }
}
