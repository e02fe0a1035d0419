using System;
using System.Collections;

namespace AdminStudio.Workflow
{
	[Serializable]	
	public class WorkflowSubject
	{
		// The following variables are for the Observer Pattern

		// Any number of Observers may observe a subject.
		ArrayList WorkflowObservers = new ArrayList();

		// For the convenience of all observers
		internal WokflowState State;  

		public WorkflowSubject()
		{			
		}

		// Attach an observer to the subject.
		public void Attach( IWorkflowObserver observer )
		{
			if(!WorkflowObservers.Contains(observer))
			{
				WorkflowObservers.Add( observer );
			}
		}

		// 	Detach an observer from the subject.
		public void Detach( IWorkflowObserver observer )
		{
			if(WorkflowObservers.Contains(observer))
			{
				WorkflowObservers.Remove( observer );
			}
		}

		// Notify all observers about an event.
		public	void Notify()
		{
			// An observer that calls Attach or Detach from Update changes the list mid-loop, and
			// the enumerator then throws InvalidOperationException.
			foreach ( IWorkflowObserver observer in WorkflowObservers )
			{
				// Attach does not reject null, so a null entry may be in the list.
				if ( observer != null )
				{
					observer.Update( this, State );
				}
			}
		}
	}
}
