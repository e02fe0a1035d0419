/*
 * Enumerations for notification events, application item kinds and impersonation modes, stored and
 * compared as their integer values.
 */
namespace AMSBusinessLayer
{
    public enum GeneralNotificationEvents : int
    {
        AppStatusChanged = 1,
        AppSubmission = 2,
        IssueRespond = 4,
        IssueSubmission = 8,
        SLABroken = 16,
    }

    public enum EAppItemType : int
    {
        eaitDataMajor = 0,
        eaitDataMinor = 1,
        eaitWFMajor = 2,
        eaitWFMinor = 3,
        eaitDataMajorInWF = 4,
        eaitBranchWF = 1000,   // compared with WFMajorItemType (Workflow.cs): a branch point's, AMS_WORKFLOW.WorkFlowItemType.BRANCHPOINT
        eaitDecisionWF = 6
    }

    public enum ImpersonationType:int
    {
        ANONYMOUS_USER,
        LOGGED_IN_USER,
        USE_PROVIDED_CREDENTIALS,
        USE_SYSTEM_ACCOUNT,
        /// <summary>
        /// These are aliases: Basic equals LOGGED_IN_USER (1), and System, Impersonate and
        /// ImpersonateSystemDefined all equal USE_SYSTEM_ACCOUNT (3), so they compare equal.
        /// </summary>
        Basic = LOGGED_IN_USER,
        Integrated = USE_PROVIDED_CREDENTIALS,
        Impersonate = USE_SYSTEM_ACCOUNT,
        System = USE_SYSTEM_ACCOUNT,
        ImpersonateSystemDefined = USE_SYSTEM_ACCOUNT
    }
}
