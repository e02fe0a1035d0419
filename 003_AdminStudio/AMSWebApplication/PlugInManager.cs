/*
 * Finds plugin classes in the web application's bin folders and forwards application events and
 * validation requests to them. On first use the singleton scans the assemblies, under an
 * impersonated user, and keeps every exported class that implements IPlugin, IPlugin2 or IPlugin3.
 * Each public Run or Validate method then creates a fresh instance of every kept type, builds an
 * ApplicationInfo XML document from database queries, and passes the application id and that XML
 * to the matching plugin method. A failure in one plugin is logged and the loop moves on to the
 * next type. The database provider is taken from the session of the request that first touches the
 * class, and every later query uses that same provider.
 */
#region Imported Namespaces
using AdminStudio.Data;
using AdminStudio.Mail;
using AdminStudio.Trace;
using AMSBusinessLayer;
using ISAMS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Xml;

#endregion Imported Namespaces
namespace AMSWebApplication
{
    /// <summary>
    /// Sealed singleton: the only instance is the static Instance field, because the constructor is
    /// private. The list of plugin types is filled once, when that instance is built, and is never
    /// changed afterwards.
    /// </summary>
    public sealed class PlugInManager
    {
        /// <summary>
        /// Built by the type initializer the first time the class is touched. The constructor reads
        /// HttpContext.Current.Session, so that first access must happen inside a request with
        /// session state; otherwise the lookup throws inside LoadTypes, the error is logged, and
        /// the list stays empty for the rest of the AppDomain's life.
        /// </summary>
        public static readonly PlugInManager Instance = new PlugInManager();

        #region Private Fields

        /// <summary>
        /// Holds System.Type objects, not instances, for every exported class that implements at
        /// least one plugin interface. The Run and Validate methods call Activator.CreateInstance
        /// on each entry per event, so each plugin needs a public parameterless constructor.
        /// </summary>
        private ArrayList m_types = new ArrayList();
        /// <summary>
        /// Set once from the return value of LoadTypes, so it equals m_types.Count as it stood at
        /// construction.
        /// </summary>
        private int m_nTypeCount;
        /// <summary>
        /// Provider from the "DbProvider" session entry of the first request. It is shared by every
        /// later call, whichever session that call comes from, and is passed to the impersonation
        /// helper, the emailer and every query method.
        /// </summary>
        private DBProvider m_oDbProvider;
        #endregion

        #region Public Properties

        /// <summary>
        /// Get the number of loaded types.
        /// </summary>
        public int TypeCount
        {
            get
            {
                return m_nTypeCount;
            }
        }

        #endregion

        #region Constructor & Private Methods

        /// <summary>
        /// Creates a PlugInManager instance and gets the types that
        /// implement a plugin interface.
        /// </summary>
        private PlugInManager()
        {
            // Scanning happens here, once. Plugin files added to the folders later are not seen
            // until the AppDomain restarts.
            m_nTypeCount = LoadTypes();
        }

        /// <summary>
        /// Gets exported types which are defined within assembly modules.
        /// </summary>
        /// <returns>The no of types(classes) found implementing a plugin interface.</returns>
        private int LoadTypes()
        {
            // Declared outside the try so the finally block can undo impersonation whatever path
            // the loading takes.
            ImpersonateUser oAmsImpersonatedUser = null;

            try
            {
                //Get the database provider and the application directory.
                m_oDbProvider = HttpContext.Current.Session["DbProvider"] as DBProvider;
                // Physical root of the web application; both searches below are relative to it.
                string strPath = HttpRuntime.AppDomainAppPath;
                //Load the .dll files from the Plugins folder and the "Iplugin." files from the bin folder.
                List<string> files = new List<string>();
                // Every .dll in bin\Plugins. Directory.GetFiles throws DirectoryNotFoundException
                // when the folder is missing, and the outer catch takes that exception, so then no
                // plugin is loaded at all, not even the Iplugin files from bin.
                files.AddRange(Directory.GetFiles(Path.Combine(strPath, "bin", "Plugins"), "*.dll"));
                // Only files named Iplugin.*.dll directly under bin; other assemblies there are
                // not scanned. GetFiles searches only the top directory by default, so the files
                // in bin\Plugins are not picked up a second time.
                files.AddRange(Directory.GetFiles(Path.Combine(strPath, "bin"), "Iplugin.*.dll"));
                string[] strFiles = files.ToArray();
                int nCount = strFiles.Length;
                WebTrace.Instance.LogAlways("PluginManager files found to load:" + nCount);
                // With no files found, no impersonation is attempted and the method returns 0.
                if (nCount > 0)
                {
                    oAmsImpersonatedUser = new ImpersonateUser(m_oDbProvider);
                    WebTrace.Instance.LogInfo("PluginManager impersonate user:" + oAmsImpersonatedUser.UserName);
                    // Assemblies are loaded only while the impersonated identity is active. If
                    // impersonation fails, nothing is loaded and the count stays 0.
                    if (oAmsImpersonatedUser.Impersonate())
                    {


                        // Files are tried one by one in the order found; types from the files that
                        // succeed are kept even when a later file fails.
                        foreach (string s in strFiles)
                        {
                            // Per-file guard: an unreadable or non-.NET file, or one whose types
                            // cannot be loaded, is logged and skipped. GetExportedTypes throws
                            // before any type from that file is added, so a failing file adds
                            // nothing.
                            try
                            {
                                WebTrace.Instance.LogAlways("PluginManager attempting to load:" + s);
                                //Loop through the exported types in each .dll file.
                                Type[] types = Assembly.LoadFrom(s).GetExportedTypes();
                                foreach (Type t in types)
                                {
                                    // Only classes are kept; exported interfaces, enums and
                                    // structs are skipped without being logged.
                                    if (t.IsClass)
                                    {
                                        //Check for the interface.
                                        if (null != t.GetInterface(typeof(IPlugin).FullName) ||
                                            null != t.GetInterface(typeof(IPlugin2).FullName) ||
                                            null != t.GetInterface(typeof(IPlugin3).FullName))
                                        {
                                            // A class that implements any one of the three
                                            // interfaces is kept, even if it lacks the interface a
                                            // later Run method casts to. Those methods catch the
                                            // resulting InvalidCastException per type.
                                            m_types.Add(t);
                                            WebTrace.Instance.LogAlways("PluginManager loading:" + t.AssemblyQualifiedName + "-->" + t.ToString());
                                        }
                                        else
                                        {
                                            // Logged for every exported class without a plugin
                                            // interface, so helper classes in plugin assemblies
                                            // show up in this trace.
                                            WebTrace.Instance.LogAlways("PluginManager no iplugin or iplugin2 interfaces found: " + t.AssemblyQualifiedName + "-->" + t.ToString());
                                        }
                                    }
                                }
                            }
                            catch (BadImageFormatException ebadImgEx)
                            {
                                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", ebadImgEx.Message, ebadImgEx.Source, ebadImgEx.TargetSite, "AMS Web Application PluginManager Exception-BadImageFormatException:LoadTypes()"));
                            }
                            catch (ReflectionTypeLoadException eTypeEx)
                            {
                                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eTypeEx.Message, eTypeEx.Source, eTypeEx.TargetSite, "AMS Web Application PluginManager Exception-ReflectionTypeLoadException:LoadTypes()"));
                            }
                            catch (DirectoryNotFoundException eDirEx)
                            {
                                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eDirEx.Message, eDirEx.Source, eDirEx.TargetSite, "AMS Web Application PluginManager Exception-DirectoryNotFoundException:LoadTypes()"));
                            }
                            catch (Exception eEx)
                            {
                                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:LoadTypes()"));
                            }
                        }
                    }
                    else
                    {
                        WebTrace.Instance.LogInfo("PluginManager impersonate user failed");
                    }
                }
            }
            catch (BadImageFormatException ebadImgEx)
            {
                // The outer catches handle failures before or around the file loop: a missing
                // HttpContext or session, a missing bin\Plugins folder, or a failure while
                // impersonating. Any types already added stay in the list.
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", ebadImgEx.Message, ebadImgEx.Source, ebadImgEx.TargetSite, "AMS Web Application PluginManager Exception-BadImageFormatException:LoadTypes()"));
            }
            catch (ReflectionTypeLoadException eTypeEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eTypeEx.Message, eTypeEx.Source, eTypeEx.TargetSite, "AMS Web Application PluginManager Exception-ReflectionTypeLoadException:LoadTypes()"));
            }
            catch (DirectoryNotFoundException eDirEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eDirEx.Message, eDirEx.Source, eDirEx.TargetSite, "AMS Web Application PluginManager Exception-DirectoryNotFoundException:LoadTypes()"));
            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:LoadTypes()"));
            }
            finally
            {
                // Runs on every path, including exceptions, so the thread does not keep the
                // impersonated identity. It only runs when an impersonation object was created,
                // which needs at least one file.
                if (oAmsImpersonatedUser != null)
                {
                    oAmsImpersonatedUser.UndoImpersonation();
                }
            }
            // Count after all files were tried. It is 0 on any early failure.
            return m_types.Count;
        }
        #endregion //Constructor & Private Methods

        #region Public Methods

        /// <summary>
        /// Notifies each plugin that application binaries were submitted.
        /// </summary>
        public void RunAppBinariesSubmitted(string strAppId, string strAppSName, string strUserName, int nUploadedCount)
        {
            string AppXMLInfo;
            // Each registered type gets a new instance for this single event. Types that do not
            // implement IPlugin fail the cast, which is logged, and the loop continues.
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin plugin = (IPlugin)(Activator.CreateInstance(t));

                        // nUploadedCount limits the BinaryFiles section to the first
                        // nUploadedCount rows. The file query orders by UploadDate descending, so
                        // these are the most recent uploads. For example, with 5 stored files and
                        // nUploadedCount 2, only the two newest files are listed.
                        AppXMLInfo = XMLConstructor(strAppId, strUserName, nUploadedCount, string.Empty, string.Empty, string.Empty, string.Empty);

                        // The XML is rebuilt for every plugin, so one plugin cannot change what
                        // the next one receives.
                        plugin.AppBinariesSubmitted(strAppId, AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    // Covers a failed cast, a failed constructor, a database or XML error and an
                    // exception thrown by the plugin. Each is logged and the remaining plugins
                    // still run.
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppBinariesSubmitted()"));
                }
            }
        }

        /// <summary>
        /// Notifies each plugin that an application request was submitted.
        /// </summary>
        public void RunAppRequestSubmitted(string strAppId, string strAppSName, string strUserName)
        {
            string AppXMLInfo;
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin plugin = (IPlugin)(Activator.CreateInstance(t));

                        // A count of 0 lists every uploaded file. The step fields are empty
                        // because no workflow step is involved in this event.
                        AppXMLInfo = XMLConstructor(strAppId, strUserName, 0, string.Empty, string.Empty, string.Empty, string.Empty);

                        //Call the plugin method.
                        plugin.AppRequestSubmitted(strAppId, AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppRequestSubmitted()"));
                }
            }
        }

        /// <summary>
        /// Notifies each plugin that a workflow step was completed.
        /// </summary>
        public void RunAppWorkflowStepComplete(string strAppId, string strUserName, string stepID)
        {
            try
            {
                // With no plugins loaded, no XML is built and no database query runs.
                if (m_types.Count > 0)
                {
                    string AppXMLInfo;
                    foreach (Type t in m_types)
                    {
                        try
                        {
                            if (t.IsClass)
                            {
                                //Instantiate the object.
                                IPlugin plugin = (IPlugin)(Activator.CreateInstance(t));

                                // Built from the stepID passed in, not from the application's
                                // current step, and rebuilt for each plugin.
                                AppXMLInfo = GetWorkflowStepCompleteDetails(strAppId, strUserName, stepID);

                                //Call the plugin method.
                                plugin.AppWorkflowStepComplete(strAppId, AppXMLInfo);
                            }
                        }
                        catch (Exception eEx)
                        {
                            WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppWorkflowStepComplete()"));
                        }
                    }
                }
            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppWorkflowStepComplete()"));
            }
        }

        /// <summary>
        /// Notifies each plugin that a workflow step was initiated.
        /// </summary>
        public void RunAppWorkflowStepInitiated(string ApplicationID, string UserName)
        {
            try
            {
                // With no plugins loaded, the custom-task email below is not sent either, because
                // it is sent only from inside the plugin loop.
                if (m_types.Count > 0)
                {
                    string AppXMLInfoInit;
                    // Makes the email check happen at most once per call, no matter how many
                    // plugins are loaded.
                    bool isPreSentEmailCompleted = false;

                    foreach (Type t in m_types)
                    {
                        try
                        {
                            if (t.IsClass)
                            {
                                //Instantiate the object.
                                IPlugin2 plugin = (IPlugin2)(Activator.CreateInstance(t));

                                // The step comes from the application's current minor workflow
                                // item, so this must be called after the application has moved to
                                // the new step.
                                AppXMLInfoInit = GetWorkflowStepInitDetails(ApplicationID, UserName);
                                // The flag is set only after the check and the send have finished.
                                // If the IPlugin2 cast fails, or the email throws, the flag stays
                                // false and the next plugin type repeats the attempt. If the step
                                // type is anything else, the flag is set without sending.
                                if (!isPreSentEmailCompleted)
                                {
                                    if (GetValue(AppXMLInfoInit, "StepType") == "22")//initiated email for custom task
                                    {
                                        // StepID in the XML holds the minor workflow item id
                                        // written by XMLConstructor, so it identifies the step
                                        // being initiated.
                                        string wfMinorItemId = GetValue(AppXMLInfoInit, "StepID");
                                        AMSEmailer emailer = new AMSEmailer(m_oDbProvider, UserName);
                                        emailer.SendWFInitiatedEmailForCustomAutomatedTask(ApplicationID, wfMinorItemId, "0");
                                    }
                                    isPreSentEmailCompleted = true;
                                }
                                //Call the plugin method.
                                plugin.AppWorkflowStepInitiated(ApplicationID, AppXMLInfoInit);
                            }
                        }
                        catch (Exception eEx)
                        {
                            WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppWorkflowStepComplete()"));
                        }
                    }
                }
            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppWorkflowStepComplete()"));
            }
        }

        /// <summary>
        /// Reads the trimmed text of a direct child of the ApplicationInfo root. For example, with
        /// the element name "StepType" and the XML "&lt;ApplicationInfo&gt;&lt;StepType&gt; 22
        /// &lt;/StepType&gt;&lt;/ApplicationInfo&gt;" it returns "22".
        /// </summary>
        private string GetValue(string AppXMLInfo, string ElementName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Malformed or empty XML throws here, and the catch below turns that into an empty
                // string.
                xmlDoc.LoadXml(AppXMLInfo);
                string strXPath3 = string.Format("/ApplicationInfo/{0}", ElementName);
                // A missing element makes SelectSingleNode return null, so InnerText throws
                // NullReferenceException. The catch logs it and returns an empty string, which
                // never equals a step type code.
                return xmlDoc.SelectSingleNode(strXPath3).InnerText.Trim();
            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:GetValue()"));
                // Callers cannot tell a missing element from an element that is present but empty;
                // both give an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Notifies each plugin that an asynchronous operation was completed.
        /// </summary>
        public void RunAsyncOperationComplete(string ApplicationID, string OperationType, string OperationResults)
        {
            try
            {
                if (m_types.Count > 0)
                {
                    // Unlike the other events, no XML is built here: the operation type and
                    // results strings go to each IPlugin2 plugin exactly as received.
                    foreach (Type t in m_types)
                    {
                        try
                        {
                            if (t.IsClass)
                            {
                                //Instantiate the object.
                                IPlugin2 plugin = (IPlugin2)(Activator.CreateInstance(t));

                                //Call the plugin method.
                                plugin.AsyncOperationCompleted(ApplicationID, OperationType, OperationResults);
                            }
                        }
                        catch (Exception eEx)
                        {
                            WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAsyncOperationComplete()"));
                        }
                    }
                }
            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAsyncOperationComplete()"));
            }
        }

        /// <summary>
        /// Notifies each plugin that application meta data was changed.
        /// </summary>
        public void RunAppMetaDataChanged(string strAppId, string strAppSName,
                string strUserName, DataSet dsChangedField)
        {
            string AppXMLInfo;
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin plugin = (IPlugin)(Activator.CreateInstance(t));

                        // Unlike XMLConstructor, this marks as changed each metadata item whose id
                        // appears in dsChangedField, and it never limits the list of files.
                        AppXMLInfo = MetaDataXMLConstructor(strAppId, strAppSName, strUserName, dsChangedField,
                                        string.Empty, string.Empty, string.Empty, string.Empty);

                        plugin.AppMetaDataChanged(strAppId, AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppMetaDataChanged()"));
                }
            }
        }

        /// <summary>
        /// Notifies each plugin that an application repackage was approved.
        /// </summary>
        public void RunAppRepackageApproved(string strAppId, string strAppSName, string strUserName)
        {
            string AppXMLInfo;
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin plugin = (IPlugin)(Activator.CreateInstance(t));

                        // Same XML as for a submitted request: all files, and empty step fields.
                        AppXMLInfo = XMLConstructor(strAppId, strUserName, 0, string.Empty, string.Empty, string.Empty, string.Empty);

                        plugin.AppRepackageApproved(strAppId, AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppRepackageApproved()"));
                }
            }
        }

        /// <summary>
        /// Gets the concerned workflow item details from database as xml string
        /// </summary>
        /// <param name="ApplicationID"></param>
        /// <param name="UserName"></param>
        /// <returns>string</returns>
        private string GetWorkflowStepInitDetails(string ApplicationID, string UserName)
        {
            // Fallback XML with empty step fields, returned when the workflow item lookup below
            // throws. Building it already queries the application, company, file and metadata data
            // once. A failure at this point is not caught here and reaches the caller's per-plugin
            // catch.
            string AppXMLInfo = XMLConstructor(ApplicationID, UserName, 0, string.Empty, string.Empty, string.Empty, string.Empty);

            Application oApplication = new Application(m_oDbProvider, ApplicationID);

            if (oApplication == null)
            {
                return AppXMLInfo;
            }
            try
            {
                // Uses the application's current minor item id, which on success replaces the
                // fallback with XML that also carries the step id, the phase id, the step type and
                // the step description.
                MinorWorkflowItem oMinorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, oApplication.CurrentMinorItemID);

                // XMLConstructor runs a second time with the step fields filled, repeating all its
                // database queries.
                AppXMLInfo = XMLConstructor(ApplicationID, UserName, 0, oMinorWorkflowItem.MinorWorkflowItemID,
                        oMinorWorkflowItem.MajorWorkflowItemID, oMinorWorkflowItem.StepType.ToString(), oMinorWorkflowItem.Description);

            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:GetWorkflowStepInitDetails()"));
            }
            return AppXMLInfo;
        }

        /// <summary>
        /// Gets the concerned workflow item details from database as xml string
        /// </summary>
        /// <param name="ApplicationID"></param>
        /// <param name="UserName"></param>
        /// <param name="stepID"></param>
        /// <returns>string</returns>
        private string GetWorkflowStepCompleteDetails(string ApplicationID, string UserName, string stepID)
        {
            // Same fallback as in GetWorkflowStepInitDetails, used when the step lookup below
            // throws.
            string AppXMLInfo = XMLConstructor(ApplicationID, UserName, 0, string.Empty, string.Empty, string.Empty, string.Empty);

            Application oApplication = new Application(m_oDbProvider, ApplicationID);

            if (oApplication == null)
            {
                return AppXMLInfo;
            }
            try
            {
                // The step is the one named by the caller, which may differ from the application's
                // current minor item.
                MinorWorkflowItem oMinorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, stepID);

                AppXMLInfo = XMLConstructor(ApplicationID, UserName, 0, oMinorWorkflowItem.MinorWorkflowItemID,
                        oMinorWorkflowItem.MajorWorkflowItemID, oMinorWorkflowItem.StepType.ToString(), oMinorWorkflowItem.Description);

            }
            catch (Exception eEx)
            {
                WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:GetWorkflowStepInitDetails()"));
            }

            return AppXMLInfo;

        }

        #endregion	//Public Methods

        #region Data Group Validations
        /// <summary>
        /// Lets each plugin validate the given data group.
        /// </summary>
        public bool ValidateDataGroup(string strAppId, string strUserName, IEnumerable<SelectListItem> lstDataElements, string dataGroupName, ref string AppXMLInfo)
        {
            // Starts as true, so with no plugins loaded, or only plugins without IPlugin3, the
            // group counts as valid and AppXMLInfo comes back empty.
            bool isValid = true;
            // The incoming value of AppXMLInfo is discarded. Callers get back the XML left by the
            // last plugin that ran, as edited through its ref parameter.
            AppXMLInfo = string.Empty;
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin3 plugin = (IPlugin3)(Activator.CreateInstance(t));
                        // Fresh XML per plugin: a plugin's edits to AppXMLInfo are overwritten
                        // before the next plugin runs, and only the last plugin's edits reach the
                        // caller.
                        AppXMLInfo = XMLConstructorDataGroup(strAppId, strUserName, lstDataElements, dataGroupName);
                        // Assigned, not combined: each plugin's result replaces the previous one,
                        // so the value returned is whatever the last plugin to return or fail
                        // produced. For example, a false from the first plugin followed by a true
                        // from the second returns true.
                        isValid = plugin.ValidateDataGroup(strAppId, ref AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    // A type that does not implement IPlugin3 fails the cast and is skipped
                    // without changing the result. Any other failure, such as a database error, a
                    // missing data element or a plugin exception, marks the result invalid.
                    if (!(eEx is InvalidCastException))
                    {
                        isValid = false;
                    }
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppRepackageApproved()"));
                }
            }
            // Outcome of the last plugin that returned a value or failed with something other than
            // a cast error. It is true when none did.
            return isValid;
        }

        /// <summary>
        /// Lets each plugin validate the request.
        /// </summary>
        public bool ValidateRequest(string strAppId, string strUserName, ref string AppXMLInfo, bool isDataEntry = false)
        {
            // Same result rules as ValidateDataGroup: each plugin's answer replaces the last one,
            // and a cast failure leaves the result unchanged.
            bool isValid = true;
            // Keeps the caller's XML, which carries the values entered on the client. The ref
            // parameter is cleared next and reused for the server-built XML.
            string clientXML = AppXMLInfo;
            AppXMLInfo = string.Empty;
            foreach (Type t in m_types)
            {
                try
                {
                    if (t.IsClass)
                    {
                        //Instantiate the object.
                        IPlugin3 plugin = (IPlugin3)(Activator.CreateInstance(t));
                        // Builds the step's data groups with the values stored in the database;
                        // the client values are merged into it on the next line.
                        AppXMLInfo = XMLConstructorValidateRequest(strAppId, strUserName, isDataEntry);
                        // Overlays the client's entered values onto the database values before the
                        // plugin sees them. An empty or malformed client XML throws in LoadXml,
                        // which the catch below treats as invalid.
                        SyncXmlsDataGroup(clientXML, ref AppXMLInfo);
                        // The plugin can write messages and IsValid flags into AppXMLInfo through
                        // the ref parameter; the caller gets the last plugin's version.
                        isValid = plugin.ValidateRequest(strAppId, ref AppXMLInfo);
                    }
                }
                catch (Exception eEx)
                {
                    if (!(eEx is InvalidCastException))
                    {
                        isValid = false;
                    }
                    WebTrace.Instance.LogError(string.Format("{3}: {0}, {1}, {2}.", eEx.Message, eEx.Source, eEx.TargetSite, "AMS Web Application PluginManager Exception:RunAppRepackageApproved()"));
                }
            }
            return isValid;
        }
        /// <summary>
        /// Copies DataElementValue from each client element to the element with the same
        /// DataElementId in the target. Client elements sit directly under DataGroups, the shape
        /// XMLConstructorDataGroup writes, while target elements sit one level deeper under
        /// DataGroup, the shape XMLConstructorValidateRequest writes.
        /// </summary>
        private void SyncXmlsDataGroup(string sourceString, ref string TargetXml)
        {

            XmlDocument clientDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the client XML are not
            // fetched while loading.
            clientDoc.XmlResolver = null;
            clientDoc.LoadXml(sourceString);

            XmlDocument targetDoc = new XmlDocument();
            targetDoc.LoadXml(TargetXml);
            // Client elements without a DataElementId child are skipped. Ids with no match in the
            // target are ignored, so the client can change values but cannot add elements.
            foreach (XmlNode updatedNode in clientDoc.SelectNodes("/ApplicationInfo/DataGroups/DataElement"))
            {
                if (updatedNode["DataElementId"] != null)
                {
                    // Only the first target element with this id is updated; the search stops at
                    // the first match.
                    XmlNode targetIdNode = FindDataElementIdNode(targetDoc, updatedNode["DataElementId"].InnerText);
                    if (targetIdNode != null)
                    {
                        // The client element must have a DataElementValue child; without one this
                        // throws and the calling validation counts as invalid.
                        targetIdNode.ParentNode["DataElementValue"].InnerText = updatedNode["DataElementValue"].InnerText;
                    }
                }
            }
            // The target is written back through the ref parameter as serialized XML.
            TargetXml = targetDoc.OuterXml;
        }

        /// <summary>
        /// Linear search over every DataElementId node in every group, comparing exact, untrimmed
        /// text. It returns the id node, not its DataElement parent, and null when nothing matches.
        /// </summary>
        private static XmlNode FindDataElementIdNode(XmlDocument doc, string dataElementId)
        {
            // The path requires the DataGroup level, so this works only on XML in the shape that
            // XMLConstructorValidateRequest writes.
            foreach (XmlNode idNode in doc.SelectNodes("/ApplicationInfo/DataGroups/DataGroup/DataElement/DataElementId"))
            {
                if (idNode.InnerText == dataElementId)
                {
                    return idNode;
                }
            }
            return null;
        }
        #endregion      //Data Group Validations

        #region Private Methods

        /// <summary>
        /// Returns all the relevent info in XML format.
        /// </summary>
        /// <param name="strAppId"></param>
        /// <returns>string</returns>
        private string XMLConstructor(string strAppId, string strUserName, int nUploadedCount,
            string WFMinorItemID, string WFMajorItemID, string StepType, string StepName)
        {
            string strnothing = "";
            DataSet dsFileInfo;
            DataRowCollection drows;
            DataRow drow;
            int i, iNoRows;

            // The XML goes into an in-memory string. No XML declaration is written, so the result
            // starts directly with the ApplicationInfo element.
            StringWriter strwriter = new StringWriter();
            XmlTextWriter myWriter = new XmlTextWriter(strwriter);
            // Loads the application to read its names and company id. Any lookup failure here
            // propagates to the calling Run method's per-plugin catch.
            Application oApplication = new Application(m_oDbProvider, strAppId);
            Company oCompany = new Company(m_oDbProvider, oApplication.CompanyID);

            // Root element. GetValue and the data group sync rely on this exact name in their
            // XPath expressions.
            myWriter.WriteStartElement("ApplicationInfo");
            myWriter.WriteElementString("CompanyName", oCompany.CompanyName);
            myWriter.WriteElementString("AppId", strAppId);
            myWriter.WriteElementString("AppSName", oApplication.ApplicationSName);
            myWriter.WriteElementString("AppLName", oApplication.ApplicationName);
            myWriter.WriteElementString("UserName", strUserName);
            myWriter.WriteElementString("StepID", WFMinorItemID);
            myWriter.WriteElementString("PhaseID", WFMajorItemID);
            myWriter.WriteElementString("StepName", StepName);
            myWriter.WriteElementString("StepType", StepType);

            // Columns are read by position below: 0 is the server path (from which the file name
            // is taken), 1 the size, 2 the type, 3 the full saved path and 4 the upload date.
            dsFileInfo = GetAppFileInfo(strAppId);
            myWriter.WriteStartElement("BinaryFiles");
            drows = dsFileInfo.Tables[0].Rows;

            // Defaults to every active uploaded file of the application.
            iNoRows = drows.Count;
            // A positive upload count replaces the row count. The loop then reads that many rows
            // from the newest end of the list, and a count larger than the number of rows would
            // run past the end of the collection.
            if (nUploadedCount > 0)
            {
                iNoRows = nUploadedCount;
            }
            // Zero rows, for example before any upload, still yields exactly one BinaryFile
            // element with empty fields, so plugins always find at least one element. The
            // placeholder has no UploadDate child.
            if (iNoRows > 0)
            {
                for (i = 0; i < iNoRows; i++)
                {
                    drow = drows[i];
                    myWriter.WriteStartElement("BinaryFile");
                    // Only the file name part of the stored server path is written here;
                    // BinarySavedLocation below keeps the full path from the same column.
                    myWriter.WriteElementString("BinaryName", GetUploadedFileName(drow[0].ToString()));
                    myWriter.WriteElementString("BinarySize", drow[1].ToString());
                    myWriter.WriteElementString("BinaryType", drow[2].ToString());
                    myWriter.WriteElementString("BinarySavedLocation", drow[3].ToString());
                    myWriter.WriteElementString("UploadDate", drow[4].ToString());
                    myWriter.WriteEndElement();
                }
            }
            else
            {
                // Placeholder written when no file rows exist.
                myWriter.WriteStartElement("BinaryFile");
                myWriter.WriteElementString("BinaryName", strnothing);
                myWriter.WriteElementString("BinarySize", strnothing);
                myWriter.WriteElementString("BinaryType", strnothing);
                myWriter.WriteElementString("BinarySavedLocation", strnothing);
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();

            DataSet dsMetaDataInfo;
            // Only items with datawftype 1 and majorminortype 2 or 3 are listed. The columns are 0
            // the item id, 1 the name, 2 the value and 3 the changed flag.
            dsMetaDataInfo = GetAppMetaDataInfo(strAppId);
            myWriter.WriteStartElement("MetaDatas");
            drows = dsMetaDataInfo.Tables[0].Rows;
            iNoRows = drows.Count;
            if (iNoRows > 0)
            {
                for (i = 0; i < iNoRows; i++)
                {
                    drow = drows[i];
                    myWriter.WriteStartElement("MetaData");
                    myWriter.WriteElementString("DataName", drow[1].ToString());
                    myWriter.WriteElementString("DataValue", drow[2].ToString());
                    // Always "NO" here, because the query returns a literal for this column; only
                    // MetaDataXMLConstructor can write "YES".
                    myWriter.WriteElementString("DataChanged", drow[3].ToString());
                    myWriter.WriteEndElement();
                }
            }
            else
            {
                myWriter.WriteStartElement("MetaData");
                myWriter.WriteElementString("DataName", strnothing);
                myWriter.WriteElementString("DataValue", strnothing);
                myWriter.WriteElementString("DataChanged", strnothing);
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();

            // Closes the ApplicationInfo root. The pairs of start and end element calls must match
            // for the string to be well-formed.
            myWriter.WriteEndElement();
            return (strwriter.ToString());
        }

        /// <summary>
        /// Returns meta data all the relevent info in XML format.
        /// </summary>
        /// <param name="strAppId"></param>
        /// <returns>string</returns>
        public string MetaDataXMLConstructor(string strAppId, string strAppSName,
                string strUserName, DataSet dsChangedField, string WFMinorItemID, string WFMajorItemID, string StepType, string StepName)
        {
            // Builds the same ApplicationInfo shape as XMLConstructor, with two differences: the
            // file list is never limited and has no UploadDate, and changed metadata items are
            // flagged.
            string strnothing = "";
            int i, iNoRows;
            DataSet dsFileInfo;
            DataSet dsMetaDataInfo;
            DataRowCollection drows;
            DataRow drow;
            string fieldID;
            StringWriter strwriter = new StringWriter();
            XmlTextWriter myWriter = new XmlTextWriter(strwriter);
            // As in XMLConstructor, a failing application or company lookup throws to the caller.
            Application oApplication = new Application(m_oDbProvider, strAppId);
            Company oCompany = new Company(m_oDbProvider, oApplication.CompanyID);

            myWriter.WriteStartElement("ApplicationInfo");
            myWriter.WriteElementString("CompanyName", oCompany.CompanyName);
            myWriter.WriteElementString("AppId", strAppId);
            myWriter.WriteElementString("AppSName", oApplication.ApplicationSName);
            myWriter.WriteElementString("AppLName", oApplication.ApplicationName);
            myWriter.WriteElementString("UserName", strUserName);
            myWriter.WriteElementString("StepID", WFMinorItemID);
            myWriter.WriteElementString("PhaseID", WFMajorItemID);
            myWriter.WriteElementString("StepName", StepName);
            myWriter.WriteElementString("StepType", StepType);

            // Every active uploaded file is listed; there is no upload count to limit the rows
            // here.
            dsFileInfo = GetAppFileInfo(strAppId);
            myWriter.WriteStartElement("BinaryFiles");
            drows = dsFileInfo.Tables[0].Rows;

            iNoRows = drows.Count;
            if (iNoRows > 0)
            {
                for (i = 0; i < iNoRows; i++)
                {
                    drow = drows[i];
                    myWriter.WriteStartElement("BinaryFile");
                    myWriter.WriteElementString("BinaryName", GetUploadedFileName(drow[0].ToString()));
                    myWriter.WriteElementString("BinarySize", drow[1].ToString());
                    myWriter.WriteElementString("BinaryType", drow[2].ToString());
                    myWriter.WriteElementString("BinarySavedLocation", drow[3].ToString());
                    myWriter.WriteEndElement();
                }
            }
            else
            {
                myWriter.WriteStartElement("BinaryFile");
                myWriter.WriteElementString("BinaryName", strnothing);
                myWriter.WriteElementString("BinarySize", strnothing);
                myWriter.WriteElementString("BinaryType", strnothing);
                myWriter.WriteElementString("BinarySavedLocation", strnothing);
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();

            dsMetaDataInfo = GetAppMetaDataInfo(strAppId);
            myWriter.WriteStartElement("MetaDatas");
            drows = dsMetaDataInfo.Tables[0].Rows;
            iNoRows = drows.Count;
            if (iNoRows > 0)
            {
                for (i = 0; i < iNoRows; i++)
                {
                    drow = drows[i];
                    myWriter.WriteStartElement("MetaData");
                    myWriter.WriteElementString("DataName", drow[1].ToString());
                    myWriter.WriteElementString("DataValue", drow[2].ToString());
                    // The application item id, in column 0, is matched against the changed-field
                    // set to decide the DataChanged value.
                    fieldID = drow[0].ToString();

                    // dsChangedField must contain a table named AMS_ApplicationItem with an
                    // ApplicationItemID column. The id is quoted inside a DataTable.Select filter,
                    // so an item in that table gives "YES"; otherwise the query's literal "NO" is
                    // written. For example, if item 42 is in the changed table, its MetaData
                    // element carries DataChanged YES.
                    if (dsChangedField.Tables["AMS_ApplicationItem"].Select("ApplicationItemID = '" + fieldID + "'").Length > 0)
                        myWriter.WriteElementString("DataChanged", "YES");
                    else
                        myWriter.WriteElementString("DataChanged", drow[3].ToString());
                    myWriter.WriteEndElement();
                }
            }
            else
            {
                myWriter.WriteStartElement("MetaData");
                myWriter.WriteElementString("DataName", strnothing);
                myWriter.WriteElementString("DataValue", strnothing);
                myWriter.WriteElementString("DataChanged", strnothing);
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();

            myWriter.WriteEndElement();
            return (strwriter.ToString());
        }

        /// <summary>
        /// Returns Data Group all the relevant info in XML format.
        /// </summary>
        /// <param name="strAppId"></param>
        /// <returns>string</returns>
        public string XMLConstructorDataGroup(string strAppId, string strUserName, IEnumerable<SelectListItem> lstDataElements, string dataGroupName)
        {
            // Builds the XML for validating one data group. The elements come from the caller's
            // list, not from the database, and sit directly under a single DataGroups element.
            StringWriter strwriter = new StringWriter();
            XmlTextWriter myWriter = new XmlTextWriter(strwriter);
            Application oApplication = new Application(m_oDbProvider, strAppId);
            Company oCompany = new Company(m_oDbProvider, oApplication.CompanyID);
            // The step fields describe the application's current minor workflow item.
            MinorWorkflowItem oMinorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, oApplication.CurrentMinorItemID);

            myWriter.WriteStartElement("ApplicationInfo");
            myWriter.WriteElementString("CompanyName", oCompany.CompanyName);
            myWriter.WriteElementString("AppId", strAppId);
            myWriter.WriteElementString("AppSName", oApplication.ApplicationSName);
            myWriter.WriteElementString("AppLName", oApplication.ApplicationName);
            myWriter.WriteElementString("UserName", strUserName);
            myWriter.WriteElementString("StepID", oMinorWorkflowItem.MinorWorkflowItemID);
            myWriter.WriteElementString("PhaseID", oMinorWorkflowItem.MajorWorkflowItemID);
            myWriter.WriteElementString("StepName", oMinorWorkflowItem.Description);
            myWriter.WriteElementString("StepType", Convert.ToString(oMinorWorkflowItem.StepType));
            // Unfiltered metadata query, used only to look up each element's display name by
            // application item id.
            DataSet dsMetaDataInfo = GetAppMetaData(strAppId);

            myWriter.WriteStartElement("DataGroups");
            // The group name is written as an attribute of DataGroups; here there is no DataGroup
            // child level.
            myWriter.WriteAttributeString("DataGroupName", dataGroupName);
            foreach (var dataElement in lstDataElements)
            {
                // Each SelectListItem's Text is treated as the application item id and its Value
                // as the entered value.
                DataRow[] dataRows = dsMetaDataInfo.Tables[0].Select("ApplicationItemID = '" + dataElement.Text + "'");
                myWriter.WriteStartElement("DataElement");
                myWriter.WriteElementString("DataElementId", dataElement.Text);
                // The element id must exist in the metadata query; with no matching row,
                // dataRows[0] throws and the validation counts as invalid.
                myWriter.WriteElementString("DataElementName", Convert.ToString(dataRows[0]["DataName"]));
                myWriter.WriteElementString("DataElementValue", dataElement.Value);
                // Message and IsValid are written empty so a plugin can fill them in through the
                // ref XML.
                myWriter.WriteElementString("Message", "");
                myWriter.WriteElementString("IsValid", "");
                myWriter.WriteEndElement();
            }
            myWriter.WriteEndElement();

            myWriter.WriteEndElement();
            return (strwriter.ToString());
        }

        /// <summary>
        /// Returns Data Group all the relevant info in XML format.
        /// </summary>
        /// <param name="strAppId"></param>
        /// <returns>string</returns>
        public string XMLConstructorValidateRequest(string strAppId, string strUserName, bool isdataEntry = false)
        {
            // Builds the XML for validating a whole request: every data group of the current step
            // (or, in data entry, the groups not used by the workflow), each with its data
            // elements and their stored values.
            string ItemId = string.Empty;
            StringWriter strwriter = new StringWriter();
            XmlTextWriter myWriter = new XmlTextWriter(strwriter);
            Application oApplication = new Application(m_oDbProvider, strAppId);
            Company oCompany = new Company(m_oDbProvider, oApplication.CompanyID);
            // The current minor workflow item decides which data groups are included.
            MinorWorkflowItem oMinorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, oApplication.CurrentMinorItemID);

            myWriter.WriteStartElement("ApplicationInfo");
            myWriter.WriteElementString("CompanyName", oCompany.CompanyName);
            myWriter.WriteElementString("AppId", strAppId);
            myWriter.WriteElementString("AppSName", oApplication.ApplicationSName);
            myWriter.WriteElementString("AppLName", oApplication.ApplicationName);
            myWriter.WriteElementString("UserName", strUserName);
            // Unlike the other builders, this one writes no PhaseID, StepName or StepType
            // elements.
            myWriter.WriteElementString("StepID", oMinorWorkflowItem.MinorWorkflowItemID);


            // Both query variants return the same column order: item id, group name, value, group
            // id. So the positional reads below work for either branch.
            DataSet dsDataGroup = GetDataGroupsForApplicationStep(strAppId, oMinorWorkflowItem.MinorWorkflowItemID, isdataEntry);
            myWriter.WriteStartElement("DataGroups");
            DataRowCollection drowsDataGroup = dsDataGroup.Tables[0].Rows;
            DataRow drowDataGroup;
            var iNoRows = drowsDataGroup.Count;
            if (iNoRows >= 0)
            {
                for (int i = 0; i < iNoRows; i++)
                {
                    drowDataGroup = drowsDataGroup[i];
                    myWriter.WriteStartElement("DataGroup");
                    // Column 1 is the group name.
                    myWriter.WriteAttributeString("DataGroupName", drowDataGroup[1].ToString());
                    // Column 3 is the DataMajorItemID, which selects the group's elements.
                    ItemId = drowDataGroup[3].ToString();
                    // Runs one query per group.
                    DataSet dsDataElement = GetDataElementsForApplication(strAppId, ItemId);
                    DataRowCollection drowsDataElement = dsDataElement.Tables[0].Rows;
                    DataRow drowDataElement;
                    int iNoDataElementRows = drowsDataElement.Count;
                    if (iNoDataElementRows >= 0)
                    {
                        for (int j = 0; j < iNoDataElementRows; j++)
                        {
                            drowDataElement = drowsDataElement[j];
                            myWriter.WriteStartElement("DataElement");
                            // Element columns by position: 0 the application item id, 1 the name
                            // and 2 the stored value. The id is what SyncXmlsDataGroup matches
                            // client values against.
                            myWriter.WriteElementString("DataElementId", drowDataElement[0].ToString());
                            myWriter.WriteElementString("DataElementName", drowDataElement[1].ToString());
                            myWriter.WriteElementString("DataElementValue", drowDataElement[2].ToString());
                            myWriter.WriteElementString("Message", "");
                            myWriter.WriteElementString("IsValid", "");
                            myWriter.WriteEndElement();
                        }
                    }
                    myWriter.WriteEndElement();
                }
            }
            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
            return strwriter.ToString();
        }

        /// <summary>
        /// Returns uploaded file details.
        /// </summary>
        /// <param name="ApplicationID"></param>
        /// <returns>DataSet</returns>
        private DataSet GetAppFileInfo(string ApplicationID)
        {
            // Lists active uploads (status 1) of the application, newest first. The same
            // serverfilepath column is returned twice, under two names, so XMLConstructor can
            // write both the file name and the full path.
            string strSql = "Select serverfilepath as BinaryName," +
                            "filesize as BinarySize, " +
                            "filetype as BinaryType," +
                            "serverfilepath as BinarySavedLocation, " +
                            "UploadDate " +
                            "from ams_uploadedfiles where status=1 and applicationid='" + EscapeSqlValue(ApplicationID) + "' order by UploadDate desc";

            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }

        /// <summary>
        /// Returns meta data info details.
        /// </summary>
        /// <param name="ApplicationID"></param>
        /// <returns>DataSet</returns>
        private DataSet GetAppMetaDataInfo(string ApplicationID)
        {
            // Lists the application's data items of type 1 whose majorminortype is 2 or 3, with
            // their template description as the name. 'NO' is a literal placeholder for the
            // changed flag.
            string strSql = "select ai.applicationitemid, m.dataminoritemdesc as DataName, ai.datatext as DataValue,'NO' as DataChanged " +
                            "\tfrom ams_applicationitem ai, ams_dataminoritemtpl m where " +
                            "(ai.datawftype=1 and (ai.majorminortype=2 or ai.majorminortype=3)) and ai.itemid=m.dataminoritemid and ai.applicationid='" + EscapeSqlValue(ApplicationID) + "'";

            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }
        /// <summary>
        /// Returns meta data info details.
        /// </summary>
        /// <param name="ApplicationID"></param>
        /// <returns>DataSet</returns>
        private DataSet GetAppMetaData(string ApplicationID)
        {
            // Same columns as GetAppMetaDataInfo but without the type filters, so every data item
            // of the application can be found by id.
            string strSql = "select ai.applicationitemid, m.dataminoritemdesc as DataName, ai.datatext as DataValue,'NO' as DataChanged " +
                            "\tfrom ams_applicationitem ai, ams_dataminoritemtpl m where " +
                            " ai.itemid=m.dataminoritemid and ai.applicationid='" + EscapeSqlValue(ApplicationID) + "'";

            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }

        private DataSet GetDataGroupsForApplication(string ApplicationID)
        {
            string strSql = " select ai.applicationitemid, m.DataMajorItemName as DataName, ai.datatext as DataValue, DataMajorItemId" +
                            " from ams_applicationitem ai, ams_datamajoritemtpl m where  ai.itemid = m.DataMajorItemID and ai.applicationid='" + EscapeSqlValue(ApplicationID) + "'";
            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }

        /// <summary>
        /// Returns the data groups of an application, one row per group, chosen either for data
        /// entry or for a workflow step.
        /// </summary>
        private DataSet GetDataGroupsForApplicationStep(string ApplicationID, string stepId, bool IsDataEntrystep = false)
        {
            string strSql = string.Empty;
            // In data entry, the groups are those whose template is marked UsedByWF 0, and stepId
            // is ignored.
            if (IsDataEntrystep)
            {
                strSql = " select ai.applicationitemid, m.DataMajorItemName as DataName, ai.datatext as DataValue, DataMajorItemId" +
                           " from ams_applicationitem ai, ams_datamajoritemtpl m where  ai.itemid = m.DataMajorItemID  and m.UsedByWF =0 and ai.applicationid='" + EscapeSqlValue(ApplicationID) + "'";
            }
            else
            {
                // Otherwise, the groups are those that the step template's WFDataMajorItem points
                // to, joined to the application's items for that group.
                strSql = string.Format(" select ai.applicationitemid, dm.DataMajorItemName,ai.DataText as DataValue,dm.DataMajorItemID" +
                                            " from AMS_WFMinorItemTpl st " +
                                            " inner  join AMS_DataMajorItemTpl dm on dm.DataMajorItemID = st.WFDataMajorItem " +
                                            " inner join AMS_ApplicationItem ai on ai.ItemID = dm.DataMajorItemID " +
                                            " where WFMinorItemID = '{0}' and ai.ApplicationID = '{1}' ", EscapeSqlValue(stepId), EscapeSqlValue(ApplicationID));
            }
            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }

        private DataSet GetDataElementsForApplication(string ApplicationID, string MajorItemId)
        {
            // Lists the application's data items that belong to one data group template, matched
            // by DataMajorItemID, with a literal 'NO' changed flag.
            string strSql = "select ai.applicationitemid, m.dataminoritemdesc as DataName, ai.datatext as DataValue, 'NO' as DataChanged " +
                            " from ams_applicationitem ai, ams_dataminoritemtpl m where " +
                            " ai.itemid = m.dataminoritemid and ai.applicationid='" + EscapeSqlValue(ApplicationID) + "' and m.DataMajorItemID = '" + EscapeSqlValue(MajorItemId) + "'";

            return (DataSet)m_oDbProvider.ExecuteDataset(CommandType.Text, strSql);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null value stays null and concatenates as an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the part after the last backslash. For example, "C:\a\b.dll" has its last
        /// backslash at index 4, so the result starts at index 5 with length 10 - 5 = 5, giving
        /// "b.dll".
        /// </summary>
        private string GetUploadedFileName(string fileName)
        {
            // With no backslash, LastIndexOf gives -1, the start becomes 0 and the whole string is
            // returned.
            int nStartIndex = fileName.LastIndexOf("\\") + 1;
            int nTotalLengthInc = fileName.Length - nStartIndex;
            return fileName.Substring(nStartIndex, nTotalLengthInc);
        }
        #endregion	//Private Methods

        #region Diagnostic Methods

        /// <summary>
        /// Calls to this method are removed at compile time unless the DEBUG symbol is defined for
        /// the calling code.
        /// </summary>
        [Conditional("DEBUG")]
        public void DumpSecurityContext()
        {
            // Writes HTML straight into the current response, so it only works during a request.
            HttpContext.Current.Response.Write("<BR><B>----------------Current Application Contexts--------------------</B>");

            string s = "<BR><BR><BR><BR><BR><BR>Current user context of the request: ";
            s += "<B>" + HttpContext.Current.User.Identity.Name + "</B>";

            s += "<BR>Current Win32 context of the request: ";
            // The Windows identity of the thread, which differs from the request user when
            // impersonation is active.
            s += "<B>" + WindowsIdentity.GetCurrent().Name + "</B>";

            s += "<BR>Current .NET context of the request: [0]";
            s += "<B>" + Thread.CurrentPrincipal.Identity.Name + "</B>";

            HttpContext.Current.Response.Write(s);
            HttpContext.Current.Response.Write("<BR>----------------X X X X X X--------------------<BR>");
        }
        #endregion

    }
}
