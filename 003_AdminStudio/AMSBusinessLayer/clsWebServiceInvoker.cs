/*
 * Downloads a service description (WSDL) from a URL, generates a SOAP client proxy from it,
 * compiles that proxy in memory and uses reflection to list and call its methods. Connect must run
 * first. It sets the private proxy type that both invoke methods look methods up on, fills
 * WebMethods and sets IsConnected. The impersonation type picks the credentials sent with the WSDL
 * request and set on each new proxy instance. Exceptions are caught rather than thrown. Their
 * message goes to ErrorMessage, and the callers see false, an empty string or null instead.
 */
#region

using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Description;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.CSharp;

#endregion

namespace AMSBusinessLayer
{
    /// <summary>
    ///     Web Service Invocation
    ///     This class accepts details about a valid .asmx URL, and returns the list of available web method objects
    /// </summary>
    public class WebServiceInvoker
    {
        /// <summary>
        /// Becomes true only on the path where Connect compiled the proxy and listed its methods;
        /// nothing here sets it back to false.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// The service address, with "?wsdl" appended when missing, so requests to it return the
        /// service description.
        /// </summary>
        private readonly string _url;
        private readonly string _userName;
        private readonly string _password;
        private readonly string _domain;
        /// <summary>
        /// Chooses the credentials for both the WSDL download in Connect and every proxy instance
        /// created by the invoke methods.
        /// </summary>
        private readonly ImpersonationType _impersonationType;
        /// <summary>
        /// Proxy type compiled by Connect; null until Connect reaches the compile step, and every
        /// invoke looks methods up on it.
        /// </summary>
        private Type _service;

        /// <summary>
        ///     WebServiceInvoker Constructor
        /// </summary>
        /// <param name="url"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <param name="impersonationType"></param>
        public WebServiceInvoker(string url, string userName, string password, string domain, ImpersonationType impersonationType)
        {
            // Assembly references handed to the compiler for the generated proxy; callers can add
            // to the list before calling Connect.
            DependentAssemblies = new List<string>
                {
                    "System.Web.Services.dll",
                    "System.Xml.dll",
                    "System.Data.dll"
                };

            if (!string.IsNullOrEmpty(url))
            {
                url = url.Trim();
            }

            // The check ignores case, so an address ending in "?WSDL" is kept as is, while one
            // ending in "Svc.asmx" becomes "Svc.asmx?wsdl".
            if (!(url.EndsWith("?wsdl", StringComparison.InvariantCultureIgnoreCase)))
            {
                _url = url + "?wsdl";
            }
            else
            {
                _url = url;
            }

            _userName = userName;
            _password = password;
            _domain = domain;
            _impersonationType = impersonationType;
            // Stays empty until a successful Connect fills it.
            WebMethods = new List<MethodInfo>();
        }

        /// <summary>
        ///     Gets a list of the web methods
        /// </summary>
        public List<MethodInfo> WebMethods { get; set; }

        /// <summary>
        ///     The List of .NET Assemblies that the Web Service which will be loaded depends upon
        /// </summary>
        public List<string> DependentAssemblies { get; set; }

        /// <summary>
        ///     The error message produced during the requested operation
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        ///     Connect to the URL and fill the list of available web methods
        /// </summary>
        /// <returns>
        ///     True unless the request failed or returned no stream; otherwise false
        ///     and ErrorMessage holds the reason
        /// </returns>
        public bool Connect()
        {
            try
            {
                #region Make Connection

                var webRequest = WebRequest.Create(_url);
                // The logged-in-user type sends the process's default credentials. The other two
                // types both send the stored user name, password and domain. Any other value sends
                // no credentials.
                if (_impersonationType == ImpersonationType.LOGGED_IN_USER)
                {
                    webRequest.Credentials = CredentialCache.DefaultCredentials;
                }
                else if (_impersonationType == ImpersonationType.USE_PROVIDED_CREDENTIALS)
                {
                    webRequest.Credentials = new NetworkCredential(_userName, _password, _domain);
                }
                else if (_impersonationType == ImpersonationType.USE_SYSTEM_ACCOUNT)
                {
                    webRequest.Credentials = new NetworkCredential(_userName, _password, _domain);
                }

                // ServicePointManager is process-wide, so this callback applies to every HTTPS
                // request in the process, not only this one. It accepts a server certificate only
                // when no SSL policy error was reported.
                ServicePointManager.ServerCertificateValidationCallback = delegate(
                object sender,
                X509Certificate certificate,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };

                // 10 minute timeout
                webRequest.Timeout = 600000;
                // An HTTP error or the timeout throws here, and the catch turns it into
                // ErrorMessage and a false return.
                var webResponse = webRequest.GetResponse();

                #endregion

                var stream = webResponse.GetResponseStream();

                if (stream == null)
                {
                    ErrorMessage = string.Format("URL {0} returned a NULL stream", _url);
                    return false;
                }

                // Parses the WSDL. Only the first service's name is kept, and it later selects the
                // proxy type from the compiled assembly. A WSDL with no services throws and ends
                // in the catch.
                var serviceDescription = ServiceDescription.Read(stream);
                var serviceName = serviceDescription.Services[0].Name;

                #region Create Web Service Proxy Code and Compile It

                // Initialize a servicedescription importer
                ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
                
                // Add wsdl document
                importer.AddServiceDescription(serviceDescription, string.Empty, string.Empty );
                    
                // Connect to the web service using SOAP
                importer.ProtocolName = "Soap";

                // Generate web proxy
                importer.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;
                // The importer writes the proxy classes into this unnamed namespace, and the
                // compile unit holding it is what gets compiled below.
                var codeNamespace = new CodeNamespace();
                CodeCompileUnit codeUnit = new CodeCompileUnit();
                codeUnit.Namespaces.Add(codeNamespace);

                // Resolve all the service descriptions to compiled objects
                ServiceDescriptionImportWarnings warnings = importer.Import(codeNamespace, codeUnit);

                // Any import warning skips compilation. Connect then still returns true, but
                // IsConnected and WebMethods are left unchanged.
                if (warnings == 0)
                {
                    StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                    CSharpCodeProvider provider = new CSharpCodeProvider();
                    provider.GenerateCodeFromNamespace(codeNamespace, stringWriter, new CodeGeneratorOptions());

                    // Compile the proxy into an assembly
                    CompilerParameters compilerParameters = new CompilerParameters(DependentAssemblies.ToArray());
                    // Builds a library held only in memory; compiler warnings at level 4 are
                    // reported but do not fail the build.
                    compilerParameters.GenerateExecutable = false;
                    compilerParameters.GenerateInMemory = true;
                    compilerParameters.TreatWarningsAsErrors = false;
                    compilerParameters.WarningLevel = 4;
                    Assembly assembly = provider.CompileAssemblyFromDom(compilerParameters, codeUnit).CompiledAssembly;
                    // Because the namespace has no name, the proxy class's full name is just the
                    // WSDL service name, so the lookup by that name finds it.
                    _service = assembly.GetType(serviceName);

                    // Clearing first keeps a repeated Connect from listing methods twice.
                    WebMethods.Clear();

                    // Retrieve the available web methods using .NET reflection
                    foreach (MethodInfo methodInfo in _service.GetMethods())
                    {
                        // Stop at the first method inherited from the proxy base class
                        if (methodInfo.Name == "Discover")
                        {
                            // WebMethods therefore holds only the methods reflection returns
                            // before "Discover", in that order.
                            break;
                        }
                        else
                        {
                            WebMethods.Add(methodInfo);
                        }
                    }

                    // Set only on this path, after the proxy compiled and its methods were listed.
                    IsConnected = true;
                }
                else
                {
                    // The warnings value is written as its enum flag names.
                    ErrorMessage = string.Format("Could not enumerate WebMethods from URL {0}. Message: {1}", _url, warnings);
                }

                #endregion
            }
            catch (Exception err)
            {
                // Only the exception's message is kept, and the earlier state of IsConnected and
                // WebMethods is left as it was.
                ErrorMessage = err.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Invokes the specified method
        /// </summary>
        /// <param name="method">
        ///     The name of the method to be invoked
        /// </param>
        /// <returns>If successful it returns the string value of the result; otherwise it returns an empty string</returns>
        public string InvokeMethod(string method, object[] parameters)
        {
            // Returned as is when no method has this name or when the call fails.
            string value = string.Empty;

            try
            {
                // Every method whose name matches is invoked on its own new proxy instance. With
                // same-named overloads, the value from the last successful call is returned.
                foreach (var methodInfo in _service.GetMethods())
                {
                    if (methodInfo.Name == method)
                    {
                        object webServiceInstance = Activator.CreateInstance(_service);
                        // The proxy's Credentials property is looked up by name and set the same
                        // way Connect chose credentials for the WSDL request.
                        var propertyInfo = _service.GetProperty("Credentials");

                        if (_impersonationType == ImpersonationType.LOGGED_IN_USER)
                        {
                            propertyInfo.SetValue(webServiceInstance, CredentialCache.DefaultCredentials, null);
                        }
                        else if (_impersonationType == ImpersonationType.USE_PROVIDED_CREDENTIALS)
                        {
                            propertyInfo.SetValue(webServiceInstance, new NetworkCredential(_userName, _password, _domain), null);
                        }
                        else if (_impersonationType == ImpersonationType.USE_SYSTEM_ACCOUNT)
                        {
                            propertyInfo.SetValue(webServiceInstance, new NetworkCredential(_userName, _password, _domain), null);
                        }

                        // Parameters go to the method unconverted; the one-argument overload
                        // passes null, which fits a method with no parameters.
                        var result = methodInfo.Invoke(webServiceInstance, parameters);

                        // A DataSet is rendered as its XML, and anything else through ToString. A
                        // null result makes GetType throw, so the empty string is returned and
                        // ErrorMessage holds the message.
                        if (result.GetType() == typeof(DataSet))
                        {
                            value = ((DataSet)result).GetXml();
                        }
                        else
                        {
                            value = result.ToString();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ErrorMessage = err.Message;
            }

            return value;
        }

        /// <summary>
        ///     Invokes the specified method and returns the data value rather than the string representation
        /// </summary>
        /// <param name="method">The method to be invoked</param>
        /// <returns>If successful it returns the data inside a typed variable; otherwise it returns null</returns>
        public object InvokeMethodAndReturnData(string method, object[] parameters)
        {
            try
            {
                foreach (var methodInfo in _service.GetMethods())
                {
                    if (methodInfo.Name == method)
                    {
                        object[] methodParameters = null;
                        // A null array is passed straight through as null, with no conversion.
                        if (parameters != null)
                        {
                            // The converted array has the caller's length, while the loop walks
                            // the method's declared parameters with i and j in step. Callers must
                            // supply at least as many values as the method declares, or the index
                            // throws and the catch returns null.
                            methodParameters = new object[parameters.Length];

                            int i = 0;

                            var parameterInfo = methodInfo.GetParameters();
                            for (int j = 0; j < parameterInfo.Length; i++, j++)
                            {
                                var info = parameterInfo[j];
                                object parameterValue = parameters[i];

                                if (info.ParameterType == typeof(int))
                                {
                                    // Example: "42" becomes 42. A null or empty value is stored as
                                    // null, which reflection passes to an int parameter as 0. A
                                    // value such as "abc" makes Convert throw, and the catch
                                    // returns null.
                                    if (parameterValue != null && parameterValue.ToString().Length > 0)
                                    {
                                        int value = Convert.ToInt32(parameterValue);
                                        methodParameters[i] = value;
                                    }
                                    else
                                    {
                                        methodParameters[i] = null;
                                    }
                                }
                                else if (info.ParameterType == typeof(string))
                                {
                                    // Null or empty input becomes string.Empty, so string
                                    // parameters never receive null from this path.
                                    if (parameterValue != null && parameterValue.ToString().Length > 0)
                                    {
                                        methodParameters[i] = parameterValue;
                                    }
                                    else
                                    {
                                        methodParameters[i] = string.Empty;
                                    }
                                }
                                else if(IsNullableType(info.ParameterType))
                                {
                                    // Check to see if this is a nullable type
                                    Type underlyingType = Nullable.GetUnderlyingType(info.ParameterType);
                                    // Example: for an int? parameter, "7" becomes 7, while null,
                                    // empty or unparsable input leaves the entry null. Nullable
                                    // parameters of any other underlying type are always left
                                    // null.
                                    if (underlyingType == typeof(Int32))
                                    {
                                        if (parameterValue != null && !string.IsNullOrEmpty(parameterValue.ToString()))
                                        {
                                            int value;
                                            if (int.TryParse(parameterValue.ToString(), out value))
                                            {
                                                int? nullableResult = value;
                                                methodParameters[i] = nullableResult;
                                            }
                                        }
                                    }
                                }
                                else if (parameterValue is string && typeof(IConvertible).IsAssignableFrom(info.ParameterType) && !info.ParameterType.IsEnum)
                                {
                                    // Covers other convertible, non-enum parameters given as
                                    // strings. Example: "3.5" for a double becomes 3.5 through
                                    // ChangeType, while an empty string becomes null.
                                    methodParameters[i] = parameterValue.ToString().Length > 0 ? Convert.ChangeType(parameterValue, info.ParameterType) : null;
                                }
                                else
                                {
                                    // Non-string values and enum parameters are passed on exactly
                                    // as the caller gave them.
                                    methodParameters[i] = parameterValue;
                                }
                            }
                        }

                        // Each call gets a new proxy instance with its credentials set before the
                        // method runs.
                        object webServiceInstance = Activator.CreateInstance(_service);
                        var propertyInfo = _service.GetProperty("Credentials");

                        if (_impersonationType == ImpersonationType.LOGGED_IN_USER)
                        {
                            propertyInfo.SetValue(webServiceInstance, CredentialCache.DefaultCredentials, null);
                        }
                        else if (_impersonationType == ImpersonationType.USE_PROVIDED_CREDENTIALS)
                        {
                            propertyInfo.SetValue(webServiceInstance, new NetworkCredential(_userName, _password, _domain), null);
                        }
                        else if (_impersonationType == ImpersonationType.USE_SYSTEM_ACCOUNT)
                        {
                            propertyInfo.SetValue(webServiceInstance, new NetworkCredential(_userName, _password, _domain), null);
                        }

                        // Returns the method's result unchanged. Exceptions from the call are
                        // caught below, and their message is stored.
                        return methodInfo.Invoke(webServiceInstance, methodParameters);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorMessage = err.Message;
            }

            // Null is returned both when no method has this name and on failure. That cannot be
            // told apart from a method that returned null without checking ErrorMessage.
            return null;
        }

        private bool IsNullableType(Type theType)
        {
            // True only for a constructed Nullable<T> such as int?. False for int, for string and
            // for the open Nullable<> itself.
            return (theType.IsGenericType && theType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))); 
        }

        /// <summary>
        ///     Invokes the specified method
        /// </summary>
        /// <param name="method">The name of the method to be invoked</param>
        /// <returns> If successful it returns the string value of the result; otherwise it returns an empty string</returns>
        public string InvokeMethod(string method)
        {
            // Passes no parameters, so it suits only web methods that take none.
            return InvokeMethod(method, null);
        }
    }
}
