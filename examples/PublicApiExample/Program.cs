using System;
using System.Configuration;
using AdminStudio.Public.Session;
using AdminStudio.Public.WorkflowManager;

namespace PublicApiExample
{
    /// <summary>
    /// Signs in to the Workflow Manager database through the public API, creates an application request
    /// in a project, fills in one data item, submits it and prints the request's id and current step.
    /// Usage: PublicApiExample.exe [connection string] [user] [password]
    /// (defaults: App.config's DefaultConnectionString and its ExampleUser/ExamplePassword settings).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string connection = args.Length > 0 ? args[0] : ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;
            string user = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["ExampleUser"];
            string password = args.Length > 2 ? args[2] : ConfigurationManager.AppSettings["ExamplePassword"];
            string project = ConfigurationManager.AppSettings["ExampleProject"];

            try
            {
                AesSession session = new AesSession(connection);
                if (!session.AuthenticateUser(user, password))
                {
                    Console.Error.WriteLine("Sign-in refused for user '{0}'.", user);
                    return 1;
                }

                ApplicationRequest request = ApplicationRequest.Create(session, project, "Example request " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                request.SetDataItem(ConfigurationManager.AppSettings["ExampleDataItem"], ConfigurationManager.AppSettings["ExampleDataGroup"], "Notepad++ 8.6");
                request.Save(); // Save submits the request data (Submit(false)).

                Console.WriteLine("Application request: {0} ({1})", request.ID, request.Name);
                Console.WriteLine("Current workflow step: {0} ({1})", request.CurrentWorkflowStepName, request.CurrentWorkflowStepID);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 2;
            }
        }
    }
}
