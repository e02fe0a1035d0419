/*
 * Checks that the external web service pages read a live WSDL. The constructor starts an
 * HttpListener on a free loopback port, and its background thread serves the Wsdl text at
 * /cmdb.asmx?wsdl. The test saves, reloads, edits and deletes a service entry that points there.
 * Dispose closes the listener, which also ends the serving thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Administration
{
    /// <summary>External web services: WebServiceInvoker reads the service's WSDL (here served on 127.0.0.1) and lists its methods.</summary>
    [Collection("Database")]
    public class WebServiceTests : IDisposable
    {
        /// <summary>
        /// A SOAP description with one operation: GetOwner takes an optional string named
        /// application and returns a string. string.Format puts the service URL into the {0} in
        /// soap:address, so the text must hold no other braces.
        /// </summary>
        const string Wsdl = @"<?xml version=""1.0"" encoding=""utf-8""?>
<wsdl:definitions xmlns:wsdl=""http://schemas.xmlsoap.org/wsdl/"" xmlns:soap=""http://schemas.xmlsoap.org/wsdl/soap/"" xmlns:s=""http://www.w3.org/2001/XMLSchema""
  xmlns:tns=""http://wfm.example/cmdb"" targetNamespace=""http://wfm.example/cmdb"">
  <wsdl:types><s:schema elementFormDefault=""qualified"" targetNamespace=""http://wfm.example/cmdb"">
    <s:element name=""GetOwner""><s:complexType><s:sequence><s:element minOccurs=""0"" maxOccurs=""1"" name=""application"" type=""s:string""/></s:sequence></s:complexType></s:element>
    <s:element name=""GetOwnerResponse""><s:complexType><s:sequence><s:element minOccurs=""0"" maxOccurs=""1"" name=""GetOwnerResult"" type=""s:string""/></s:sequence></s:complexType></s:element>
  </s:schema></wsdl:types>
  <wsdl:message name=""GetOwnerSoapIn""><wsdl:part name=""parameters"" element=""tns:GetOwner""/></wsdl:message>
  <wsdl:message name=""GetOwnerSoapOut""><wsdl:part name=""parameters"" element=""tns:GetOwnerResponse""/></wsdl:message>
  <wsdl:portType name=""CmdbSoap""><wsdl:operation name=""GetOwner""><wsdl:input message=""tns:GetOwnerSoapIn""/><wsdl:output message=""tns:GetOwnerSoapOut""/></wsdl:operation></wsdl:portType>
  <wsdl:binding name=""CmdbSoap"" type=""tns:CmdbSoap""><soap:binding transport=""http://schemas.xmlsoap.org/soap/http""/>
    <wsdl:operation name=""GetOwner""><soap:operation soapAction=""http://wfm.example/cmdb/GetOwner"" style=""document""/>
      <wsdl:input><soap:body use=""literal""/></wsdl:input><wsdl:output><soap:body use=""literal""/></wsdl:output></wsdl:operation></wsdl:binding>
  <wsdl:service name=""Cmdb""><wsdl:port name=""CmdbSoap"" binding=""tns:CmdbSoap""><soap:address location=""{0}""/></wsdl:port></wsdl:service>
</wsdl:definitions>";

        readonly HttpListener listener = new HttpListener();
        readonly string url;

        public WebServiceTests(DatabaseFixture db)
        {
            Use(db);
            // Binding port 0 lets the OS pick a free port, and the probe is stopped at once so
            // HttpListener can take that port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/cmdb.asmx";
            // HttpListener prefixes must end in a slash, and this one covers every path on the
            // port, so unknown pages reach the thread below.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        // Only path /cmdb.asmx with query ?wsdl, in any letter case, gets the
                        // WSDL, so the test's ?WSDL matches; any other request gets the short
                        // text.
                        byte[] body = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath == "/cmdb.asmx" && ctx.Request.Url.Query.Equals("?wsdl", StringComparison.OrdinalIgnoreCase) ? string.Format(Wsdl, url) : "no such page");
                        // The status follows the body length: "no such page" is 12 bytes, below
                        // 20, so it goes out as 404, while the much longer WSDL goes out as 200.
                        ctx.Response.StatusCode = body.Length > 20 ? 200 : 404;
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }   // the listener was stopped
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closing the listener makes the blocked GetContext throw, and the thread's catch then
        /// ends the loop.
        /// </summary>
        public void Dispose() => listener.Close();

        [Fact]
        public void A14_ExternalWebServices_TestSaveEditDelete()
        {
            string name = Unique("CMDB");
            var ws = new ExternalWebServiceEdit { ExternalWebServiceName = name, URL = url + "?WSDL", AuthenticationId = (int)WFMEnums.AuthenticationType.Anonymous };
            // The method list comes back as HTML in methods, which also serves as the message if
            // the call fails.
            Assert.True(Service(l => l.ExternalWebService).TestWebService(ws, out string methods), methods);
            Assert.Contains("<li><b>GetOwner</b></li>", methods);
            Assert.Contains("System.String application", methods);

            Assert.True(Service(l => l.ExternalWebService).Save(ws, out string saved), saved);
            // Saving the same name a second time must fail with an "already exists" message.
            Assert.False(Service(l => l.ExternalWebService).Save(ws, out string dup));
            Assert.Contains("already exists", dup);
            ExternalWebServiceList listed = Service(l => l.ExternalWebService).GetWebServiceList().Single(w => w.ExternalWebServiceName == name);
            ExternalWebServiceEdit edit = Service(l => l.ExternalWebService).GetWebServiceForEdit(listed.WebServiceSourceId);
            // The reloaded entry must keep the URL exactly as saved and report IsSourceBeingUsed
            // as false.
            Assert.Equal((url + "?WSDL", false), (edit.URL, edit.IsSourceBeingUsed));

            edit.URL = url.Replace("cmdb", "gone");   // no service there: its WSDL can't be read, nothing is saved
            Assert.False(Service(l => l.ExternalWebService).Save(edit, out string error), "saved without a WSDL");
            Assert.False(string.IsNullOrEmpty(error), "no error text");
            // The delete goes by the id taken from the list, and afterwards the name must be
            // missing from a fresh list.
            Assert.True(Service(l => l.ExternalWebService).Delete(listed.WebServiceSourceId));
            Assert.DoesNotContain(Service(l => l.ExternalWebService).GetWebServiceList(), w => w.ExternalWebServiceName == name);
        }
    }
}
