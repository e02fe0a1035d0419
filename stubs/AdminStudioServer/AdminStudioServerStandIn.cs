// Stands in for the AdminStudio server's web API (company preference ARAPIServer) that WFM's ASApiExecutor calls over HTTP:
// the deployment types (packages) of the AdminStudio catalog and their properties, which WFM reads and sets.
//   GET  catalog/deploymenttypes/{id}                         -> <DeploymentType id=".."><Name>value</Name>...</DeploymentType>
//   GET  catalog/deploymenttypes/{id}/properties/{name}       -> <data>value</data> (404 when the package has no such property)
//   POST|PUT catalog/deploymenttypes/{id}/properties/{name}?value=v  sets it and answers <data>v</data>
// Every call must carry WFM's ConnectionInfo header (the encrypted connection string the real server reaches the catalog with).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace WFM.Stubs.AdminStudioServer
{
    public sealed class AdminStudioServerStandIn : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> packages = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
        /// <summary>The base address to put into ARAPIServer (ends with a slash, so API paths resolve under it).</summary>
        public string BaseUrl { get; }

        public AdminStudioServerStandIn()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/api/";
            l.Stop();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                try { Answer(ctx); } catch (Exception) { ctx.Response.StatusCode = 500; }
                finally { ctx.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string info = ctx.Request.Headers["ConnectionInfo"];
            if (string.IsNullOrEmpty(info)) { ctx.Response.StatusCode = 401; return; }
            string[] path = ctx.Request.Url.AbsolutePath.Substring("/api/".Length).Trim('/').Split('/');
            if (path.Length < 3 || path[0] != "catalog" || path[1] != "deploymenttypes") { ctx.Response.StatusCode = 404; return; }
            var props = packages.GetOrAdd(Uri.UnescapeDataString(path[2]), _ => new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase));
            string method = ctx.Request.HttpMethod;
            if (path.Length == 3 && method == "GET")
            {
                var sb = new StringBuilder("<DeploymentType id=\"" + SecurityElement.Escape(path[2]) + "\">");
                foreach (var p in props) sb.Append("<" + p.Key + ">" + SecurityElement.Escape(p.Value) + "</" + p.Key + ">");
                Write(ctx, sb.Append("</DeploymentType>").ToString());
            }
            else if (path.Length == 5 && path[3] == "properties")
            {
                string name = Uri.UnescapeDataString(path[4]), value;
                if (method == "POST" || method == "PUT") props[name] = value = ctx.Request.QueryString["value"] ?? "";
                else if (method != "GET" || !props.TryGetValue(name, out value)) { ctx.Response.StatusCode = 404; return; }
                Write(ctx, "<data>" + SecurityElement.Escape(value) + "</data>");
            }
            else ctx.Response.StatusCode = 405;
        }

        static void Write(HttpListenerContext ctx, string xml)
        {
            byte[] body = Encoding.UTF8.GetBytes(xml);
            ctx.Response.ContentType = "application/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() { listener.Close(); }
    }
}
