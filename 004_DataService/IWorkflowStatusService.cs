namespace WFM.DataService
{
    using System.Collections.Generic;
    using WFM.Data.ViewModels;
    
    /// <summary>
    /// Workflow Status CRUD Operation
    /// </summary>    
    public interface IWorkflowStatusService : ILogicService
    {
        /// <summary>
        /// Get the Workflow status.
        /// </summary>
        /// <returns>List containing status</returns>
        IEnumerable<WorkflowStatusList> GetWorkflowStatus();

        /// <summary>
        /// Get the edit page.
        /// </summary>
        /// <param name="statusId">selected status id</param>
        /// <returns>workflow status edit model</returns>
        WorkflowStatusEdit Edit(string statusId);

        /// <summary>
        /// Save the data
        /// </summary>
        /// <param name="workflowStatusEdit">workflow status edit value to save</param>
        /// <returns>True when save successful. False when updation failed.</returns>
        bool Save(WorkflowStatusEdit workflowStatusEdit);

        /// <summary>
        /// Delete the selected data
        /// </summary>
        /// <param name="workflowStatusEdit">workflow status edit value to delete</param>
        /// <returns>True when delete successful. False when deletion failed.</returns>
        bool Delete(WorkflowStatusEdit workflowStatusEdit);
    }
}
