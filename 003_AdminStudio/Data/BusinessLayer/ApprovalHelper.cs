/*
 * Turns approval workflow steps into events. Each public method packs its arguments into an
 * ApprovalEventArgs and raises one matching event through a protected virtual On method, so
 * handlers run on the caller's thread before the method returns. The class keeps no state besides
 * its subscriber lists, so calls may come in any order, and a step with no subscribers does
 * nothing. Subclasses can override the On methods to act before raising the event or instead of
 * raising it.
 */
using AdminStudio.Data.Model.RelationalObjects;

namespace AdminStudio.Data.BusinessLayer
{
    public class ApprovalHelper
    {
        #region ---========== Approval Away Zone ==========---
        #region Events

        //Delegates
        public delegate void ApprovalInitializedEventHandler(object sender, ApprovalEventArgs e);
        public delegate void ApprovalReceivedEventHandler(object sender, ApprovalEventArgs e);
        public delegate void RejectionReceivedEventHandler(object sender, ApprovalEventArgs e);
        public delegate void ApprovalCompletedEventHandler(object sender, ApprovalEventArgs e);
        public delegate void ApprovalEmailSentEventHandler(object sender, ApprovalEventArgs e);

        //Events
        public event ApprovalInitializedEventHandler ApprovalInitialized;
        public event ApprovalReceivedEventHandler Approved;
        public event RejectionReceivedEventHandler Rejected;
        public event ApprovalCompletedEventHandler ApprovalCompleted;
        public event ApprovalEmailSentEventHandler SendApprovalEmail;

        //Event Handlers
        protected virtual void OnApprovalInitialized(ApprovalEventArgs e)
        {
            // The null test skips raising when nobody has subscribed, because invoking a null
            // delegate would throw NullReferenceException. The other On methods follow the same
            // pattern.
            if (ApprovalInitialized != null)
            {
                ApprovalInitialized(this, e);
            }
        }

        protected virtual void OnApproved(ApprovalEventArgs e)
        {
            if (Approved != null)
            {
                Approved(this, e);
            }
        }

        protected virtual void OnRejected(ApprovalEventArgs e)
        {
            if (Rejected != null)
            {
                Rejected(this, e);
            }
        }

        protected virtual void OnApprovalCompleted(ApprovalEventArgs e)
        {
            if (ApprovalCompleted != null)
            {
                ApprovalCompleted(this, e);
            }
        }

        protected virtual void OnSendApprovalEmail(ApprovalEventArgs e)
        {
            if (SendApprovalEmail != null)
            {
                SendApprovalEmail(this, e);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialization and completion carry the three IDs, and the approver and name properties
        /// of the arguments stay null.
        /// </summary>
        public void InitApproval(string approvalID, string wfMinorItemID, string applicationID)
        {
            ApprovalEventArgs args = new ApprovalEventArgs(approvalID, wfMinorItemID, applicationID);
            OnApprovalInitialized(args);
        }

        /// <summary>
        /// Approve and Reject pass only the approver record, so the ID properties of the arguments
        /// are null for these events.
        /// </summary>
        public void Approve(ApplicationItemApprover approvalStatusByApproverInApplicationItem)
        {
            ApprovalEventArgs args = new ApprovalEventArgs(approvalStatusByApproverInApplicationItem);
            OnApproved(args);
        }

        public void Reject(ApplicationItemApprover rejectionStatusByApproverInApplicationItem)
        {
            ApprovalEventArgs args = new ApprovalEventArgs(rejectionStatusByApproverInApplicationItem);
            OnRejected(args);
        }

        public void CompleteApproval(string approvalID, string wfMinorItemID, string applicationID)
        {
            ApprovalEventArgs args = new ApprovalEventArgs(approvalID, wfMinorItemID, applicationID);
            OnApprovalCompleted(args);
        }

        /// <summary>
        /// Only ApprovalName is filled for the email event.
        /// </summary>
        public void SendEmail(string approvalName)
        {
            ApprovalEventArgs args = new ApprovalEventArgs(approvalName);
            OnSendApprovalEmail(args);
        }
        #endregion
        #endregion

    }
    #region Args
    /// <summary>
    /// Each constructor fills one group of properties and leaves the rest null, so a handler should
    /// read the group that matches the event it handles.
    /// </summary>
    public class ApprovalEventArgs
    {
        public string ApprovalName { get; set; }
        public string ApprovalID { get; set; }

        /// <summary>
        /// None of the constructors sets this property, so it holds a value only if something
        /// assigns it through the setter.
        /// </summary>
        public string ApplicationItemID { get; set; }
        public string ApplicationID { get; set; }
        public string WFMinorItemID { get; set; }
        public ApplicationItemApprover ApproversInApplicationItem { get; set; }

        public ApprovalEventArgs(string approvalName)
        {
            this.ApprovalName = approvalName;
        }

        public ApprovalEventArgs(string approvalID, string wfMinorItemID, string applicationID)
        {
            this.ApplicationID = applicationID;
            this.WFMinorItemID = wfMinorItemID;
            this.ApprovalID = approvalID;
        }

        public ApprovalEventArgs(ApplicationItemApprover approvalStatus)
        {
            this.ApproversInApplicationItem = approvalStatus;
        }
    }
    #endregion
}
