namespace AdminStudio.Global
{
    /// <summary>The codes the AMS tables store (AMS_Application, AMS_ApplicationItem, AMS_UploadedFiles, AMS_Issues, AMS_SETTINGS...).</summary>
    public class AMS_ENUM
    {
        /// <summary>Global e-mail events (bit flags of AMS_GlobalEmail / AMS_ApplicationEmails.EventType).</summary>
        public enum EventTypeID
        {
            /// <summary>
            /// Powers of two, so one stored EventType can hold several events. GetEventType splits
            /// a sum such as 13 back into 8, 4 and 1.
            /// </summary>
            AppStatusChanged = 1,
            AppSubmission = 2,
            IssueRespond = 4,
            IssueSubmission = 8,
            SLABroken = 16
        }

        /// <summary>
        /// Workflow phase kinds (AMS_WFMajorItemTpl types, AMS_Application.StatusSummary) and the item notification
        /// events (bit flags: step initiated, rolled back, edited, completed).
        /// </summary>
        public enum WFType
        {
            /// <summary>
            /// The phase codes must stay equal to AppStatusSummary, because GetStatusSummaryDesc
            /// turns a StatusSummary into text by looking it up under these values.
            /// </summary>
            Base = 0,
            Initial = 10,
            Acceptance = 20,
            Final = 30,
            AdminStudioAssess = 40,
            Closed = 90,
            Merge = 1010,

            /// <summary>
            /// The notification flags share this enum with the phase codes, so
            /// Enum.GetValues(WFType) returns both kinds in one list sorted by value: 0, 1, 2, 4,
            /// 8, 10, ... 1010.
            /// </summary>
            WFAdvance = 1,
            WFRollback = 2,
            WFEdited = 4,
            WFCompleted = 8
        }

        /// <summary>AMS_Application.StatusSummary: the phase a request is in.</summary>
        public enum AppStatusSummary
        {
            /// <summary>
            /// Same numbers as the WFType phase codes; a request's phase is stored as that code.
            /// </summary>
            DataEntryPhase = 0,
            WorkPhase = 10,
            AcceptancePhase = 20,
            CloseOutPhase = 30,
            AdminStudioStep = 40,
            Completed = 90,
            MergingWorkflowStep = 1010
        }

        /// <summary>AMS_UploadedFiles.FileType (several names per code, as the upload pages name them).</summary>
        public enum FILE_TYPE
        {
            /// <summary>
            /// Several names per code. Compare by value; ToString on a code may return any one of
            /// its names.
            /// </summary>
            APP = 1, APP_FILE = 1, Application = 1,
            DEP = 2, DEP_FILE = 2, Deployment = 2,
            DOC = 3, DOC_FILE = 3, Document = 3,
            Unknown4 = 4,
            Downloadable = 5,
            IssueUpload = 6, USER_UPLOAD = 6, UploadedForIssue = 6,
            CustDownload = 7, CUSTOMER_DOWNLOAD = 7, UploadedByCust = 7,
            PACKAGE = 8
        }

        /// <summary>AMS_UploadedFiles.Status.</summary>
        public enum FILE_STATUS
        {
            Uploaded = 1, UPLOADED = 1,
            Deleted = 2, DELETED = 2,
            External = 3, EXTERNAL = 3,
            Purged = 4
        }

        /// <summary>AMS_Issues.IssueType.</summary>
        public enum IssueType
        {
            /// <summary>
            /// Aliases share codes. GetIssueType labels 2 and 3 as "Email" whichever alias was
            /// meant, and 9 as "Unknown".
            /// </summary>
            Note = 1,
            Ext_Email = 2,
            Question = 2,
            Email = 3,
            Approval = 3,
            LogHistory = 4,
            DataIssue = 5,
            Problem = 5,
            Rollback = 6,
            Response = 7,
            Reply = 7,
            Critical = 8,
            Enhancement = 9
        }

        /// <summary>AMS_Issues.Status.</summary>
        public enum IssueStatus
        {
            /// <summary>
            /// CheckForCriticalIssues writes 3 (Closed) and 8 (IssueType.Critical) literally in its
            /// query, so renumbering either needs that query changed too.
            /// </summary>
            Open = 0,
            RequestIssue_Pending = 0,
            Read = 1,
            Responded = 2,
            RequestIssue_Denied = 2,
            Closed = 3,
            RESOLVLED = 3
        }

        /// <summary>AMS_SETTINGS.SETTINGCODE of a project's SLA settings.</summary>
        public enum AMSSettings
        {
            Work_Day_Length = 1,
            Exclude_Weekends = 2
        }

        /// <summary>AMS_Application.ApplicationType.</summary>
        public enum ApplicationType
        {
            /// <summary>
            /// Deployment (2) selects the separate session slot in GetRightAppSet; every other
            /// value shares one slot.
            /// </summary>
            Defined = 1,
            Deployment = 2,
            TestApplication = 3
        }

        public enum APPLICATION_TYPE
        {
            Application = 1,
            Deployment = 2
        }

        /// <summary>Which application data set AMS_FUNCTION.GetRightAppSet loads.</summary>
        public enum GetRightSetType
        {
            GetApplicationData = 1
        }

        /// <summary>AMS_Application.WFIterationCount of a running workflow.</summary>
        public enum WFSTATUS
        {
            InProgress = 1
        }

        /// <summary>AMS_AuditTrail.AuditTypeCode of a changed field.</summary>
        public enum AuditActionType
        {
            Update = 1
        }

        /// <summary>AMS_Permission.PermissionID values (the ids are those of the permission table).</summary>
        public enum Permission
        {
        }
    }
}
