/*
 * Observer contract: Update receives the WorkflowSubject and a serializable WokflowState wrapping
 * the application DataSet.
 */
using System.Data;
using System;

namespace AdminStudio.Workflow
{
	/// <summary>
	/// Summary description for WorkflowObserver.
	/// </summary>
	public interface IWorkflowObserver
	{
		void Update(WorkflowSubject workflow, WokflowState  State);
		
	}

	[Serializable]
	public struct WokflowState
	{
		public DataSet ApplicationDataSet;
	}
}
