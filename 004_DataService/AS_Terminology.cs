/*
 * Keeps a fixed set of localized product terms as static string properties, and offers helpers
 * that swap hard-coded English words for their localized forms. A private static instance is
 * created during type initialization. Its constructor runs LoadTerms, which looks up each term
 * through AdminStudio.Globalization.Language.GetString with the language name "English" and stores
 * the result in a property with a private setter, so nothing outside this class can change it.
 * ProcessString and HandleTerminology stand apart from that cache: they call the one-argument
 * GetString overload on every call and use no state set by LoadTerms.
 */
using System;
using System.Linq;
using System.Text;
using AdminStudio.Globalization;

namespace WFM.DataService
{
   public class Terminology
    {
       #region Variables
       /// <summary>
       /// The instance is never read; building it in a static field initializer is what makes the
       /// private constructor, and so LoadTerms, run once as part of type initialization, before
       /// the backing fields of the term properties are first read.
       /// </summary>
       private static Terminology tSingleTon = new Terminology();
       #endregion
       #region Properties
       /// <summary>
       /// Each term property below is assigned only inside LoadTerms, so callers always read the
       /// value fixed when the type was initialized.
       /// </summary>
       public static string ApplicationRequest
       { get; private set; }
       public static string ApplicationRequests
       { get; private set; }
       public static string Project
       { get; private set; }
       public static string Projects
       { get; private set; }
       public static string Rollback
       { get; private set; }

       public static string Data
       { get; private set; }
       public static string Application
       { get; private set; }
       public static string Applications
       { get; private set; }
       public static string AdminStudioWorkflow
       { get; private set; }
       public static string ApplicationComplete
       { get; private set; }
       public static string ApplicationFamilies
       { get; private set; }
       public static string ApplicationFamily
       { get; private set; }
       public static string ApplicationName
       { get; private set; }
       public static string ARSequenceNumber
       { get; private set; }
       public static string BranchPoint
       { get; private set; }
       public static string Companies
       { get; private set; }
       public static string Company
       { get; private set; }
       public static string Critical
       { get; private set; }
       public static string CustomerAcceptancePhase
       { get; private set; }
       public static string Customer
       { get; private set; }
       public static string Customers
       { get; private set; }
       public static string DataMinorItem
       { get; private set; }
       public static string DataMinorItems
       { get; private set; }
       public static string DataEntryPhase
       { get; private set; }
       public static string DataMajorItem
       { get; private set; }
       public static string DataMajorItems
       { get; private set; }
       public static string Deployment
       { get; private set; }
       public static string Email
       { get; private set; }
       public static string KnowledgeBase
       { get; private set; }
       public static string LastPhase
       { get; private set; }
       public static string MergingWorkflowSteps
       { get; private set; }
       public static string Servicer
       { get; private set; }
       public static string Servicers
       { get; private set; }
       public static string Site
       { get; private set; }
       public static string Sites
       { get; private set; }
       public static string Template
       { get; private set; }
       public static string Templates
       { get; private set; }
       public static string WorkPhase
       { get; private set; }
       public static string WorkflowMajorItem
       { get; private set; }
       public static string WorkflowMajorItems
       { get; private set; }
       public static string WorkflowMinorItem
       { get; private set; }
       public static string WorkflowMinorItems
       { get; private set; }
       public static string Workflow
       { get; private set; }
       public static string Workflows
       { get; private set; }
       #endregion
       #region Constructors
       /// <summary>
       /// Private, so tSingleTon is the only instance; building it is the side effect that fills
       /// the static properties.
       /// </summary>
       private Terminology()
       {
           LoadTerms();
       }

       #endregion
       private static string strLanguage = null;
       /// <summary>
       /// Every lookup passes "English" explicitly rather than using the one-argument overload that
       /// ProcessString calls. Most keys carry the TERM_ prefix, while others such as "Rollback" or
       /// "Application Name" are plain phrases; each property simply holds whatever GetString
       /// returns for its key.
       /// </summary>
       private static void LoadTerms()
       {
           strLanguage = "English";
           ApplicationRequest = AdminStudio.Globalization.Language.GetString("TERM_Application_Request", strLanguage);
           ApplicationRequests = AdminStudio.Globalization.Language.GetString("TERM_Application_Requests", strLanguage);
           Project = AdminStudio.Globalization.Language.GetString("TERM_Project", strLanguage);
           Projects = AdminStudio.Globalization.Language.GetString("TERM_Projects", strLanguage);
           Rollback = AdminStudio.Globalization.Language.GetString("Rollback", strLanguage );
           Data = AdminStudio.Globalization.Language.GetString( "TERM_Data", strLanguage);
           Application = AdminStudio.Globalization.Language.GetString("TERM_Application", strLanguage );
           Applications = AdminStudio.Globalization.Language.GetString("TERM_Applications", strLanguage );
           AdminStudioWorkflow = AdminStudio.Globalization.Language.GetString("AdminStudio Workflow", strLanguage);
           ApplicationComplete = AdminStudio.Globalization.Language.GetString("Application Complete", strLanguage);
           ApplicationFamilies = AdminStudio.Globalization.Language.GetString("TERM_Application_Families", strLanguage );
           ApplicationFamily = AdminStudio.Globalization.Language.GetString("TERM_Application_Family", strLanguage );
           ApplicationName = AdminStudio.Globalization.Language.GetString("Application Name", strLanguage);
           ARSequenceNumber = AdminStudio.Globalization.Language.GetString("AR_Sequence_Number", strLanguage );
           BranchPoint = AdminStudio.Globalization.Language.GetString("Branch Point", strLanguage);
           Companies = AdminStudio.Globalization.Language.GetString("TERM_Companies", strLanguage );
           Company = AdminStudio.Globalization.Language.GetString("TERM_Company", strLanguage );
           Critical = AdminStudio.Globalization.Language.GetString("Critical", strLanguage);
           CustomerAcceptancePhase = AdminStudio.Globalization.Language.GetString("Customer Acceptance Phase", strLanguage);
           Customer = AdminStudio.Globalization.Language.GetString("TERM_Customer", strLanguage );
           Customers = AdminStudio.Globalization.Language.GetString("TERM_Customers", strLanguage );
           DataMinorItem = AdminStudio.Globalization.Language.GetString("Data_Minor_Item", strLanguage );
           DataMinorItems = AdminStudio.Globalization.Language.GetString("Data_Minor_Items", strLanguage);
           DataEntryPhase = AdminStudio.Globalization.Language.GetString("Data Entry Phase", strLanguage );
           DataMajorItem = AdminStudio.Globalization.Language.GetString("Data_Major_Item", strLanguage);
           DataMajorItems = AdminStudio.Globalization.Language.GetString("Data_Major_Items", strLanguage);
           Deployment = AdminStudio.Globalization.Language.GetString("TERM_Deployment", strLanguage);
           Email = AdminStudio.Globalization.Language.GetString("E-mail", strLanguage);
           KnowledgeBase = AdminStudio.Globalization.Language.GetString("Knowledge Base", strLanguage);
           LastPhase = AdminStudio.Globalization.Language.GetString("Last Phase", strLanguage);
           MergingWorkflowSteps = AdminStudio.Globalization.Language.GetString("Merging Workflow Steps", strLanguage);
           Servicer = AdminStudio.Globalization.Language.GetString("TERM_Servicer", strLanguage );
           Servicers = AdminStudio.Globalization.Language.GetString("TERM_Servicers", strLanguage );
           Site = AdminStudio.Globalization.Language.GetString("TERM_Site", strLanguage );
           Sites = AdminStudio.Globalization.Language.GetString("TERM_Sites", strLanguage );
           Template = AdminStudio.Globalization.Language.GetString("TERM_Template", strLanguage );
           Templates = AdminStudio.Globalization.Language.GetString("TERM_Templates", strLanguage );
           WorkPhase = AdminStudio.Globalization.Language.GetString("Work Phase", strLanguage);
           WorkflowMajorItem = AdminStudio.Globalization.Language.GetString("Workflow_Major_Item", strLanguage);
           WorkflowMajorItems = AdminStudio.Globalization.Language.GetString("Workflow_Major_Items", strLanguage);
           WorkflowMinorItem = AdminStudio.Globalization.Language.GetString("Workflow_Minor_Item", strLanguage );
           WorkflowMinorItems = AdminStudio.Globalization.Language.GetString("Workflow_Minor_Items", strLanguage);
           Workflow = AdminStudio.Globalization.Language.GetString("TERM_Workflow", strLanguage);
           Workflows = AdminStudio.Globalization.Language.GetString("TERM_Workflows", strLanguage);
       }
       /// <summary>
       /// A thin wrapper over the one-argument GetString overload. HandleTerminology calls it with
       /// plain keys such as "Application" or "Company", which differ from the TERM_ keys LoadTerms
       /// uses.
       /// </summary>
       public static string ProcessString(string ResourceString)
       {
           return AdminStudio.Globalization.Language.GetString(ResourceString);
       }
       /// <summary>
       /// Replaces known English words inside strTerm with their localized forms, checking them in
       /// a fixed order. Contains and Replace are ordinal and case-sensitive, so "application" in
       /// lower case is left alone. A null strTerm throws NullReferenceException at the first
       /// Contains. Example: "Company Name" fails the "Companies" check, matches "Company", and
       /// returns ProcessString("Company") followed by " Name".
       /// </summary>
       public static string HandleTerminology(string strTerm)
       {
           if (strTerm.Contains("Application"))
           {
               strTerm = strTerm.Replace("Application", ProcessString("Application"));
           }
           // Companies is checked before Company because the singular is a prefix of the plural.
           // If the singular ran first on "Companies", it would leave "ies" stuck to the localized
           // singular.
           if (strTerm.Contains("Companies"))
           {
               strTerm = strTerm.Replace("Companies", ProcessString("Companies"));
           }
           if (strTerm.Contains("Company"))
           {
               strTerm = strTerm.Replace("Company", ProcessString("Company"));
           }
           if (strTerm.Contains("Project"))
           {
               strTerm = strTerm.Replace("Project", ProcessString("Project"));
           }
           if (strTerm.Contains("Projects"))
           {
               strTerm = strTerm.Replace("Projects", ProcessString("Projects"));
           }
           // Built from the Application lookup plus a literal " Number". The earlier Application
           // step never touches this phrase, because "AR Number" does not contain "Application".
           if (strTerm.Contains("AR Number"))
           {
               strTerm = strTerm.Replace("AR Number", ProcessString("Application") + " Number");
           }
           // When none of the words occur, including for an empty string, the input comes back
           // unchanged.
           return strTerm;
       }
   }
}
