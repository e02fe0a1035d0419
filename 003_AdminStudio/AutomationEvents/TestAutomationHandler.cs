/*
 * Declares a class whose private constructor prevents creating it from outside.
 */
namespace AdminStudio.AutomationEvents
{
	public class TestAutomationEvents
	{
		private TestAutomationEvents()
		{
		}
	}
}
