using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace AdminStudio.Global
{
    /// <summary>
    /// Client of the AdminStudio Enterprise Server platform web service (ASMX, HTTP GET binding):
    /// {platformUrl}/GetCatalogUsers?CatalogName=... answers an ArrayOfString of user names.
    /// </summary>
    public static class AsesProxy
    {
        public static string[] ASGetCatalogUsers(string strPlatformUrl, string strCatalogName)
        {
            // Trailing slashes are trimmed so the base URL works with or without one. A null
            // catalog name is sent as empty.
            string url = strPlatformUrl.TrimEnd('/') + "/GetCatalogUsers?CatalogName=" + Uri.EscapeDataString(strCatalogName ?? string.Empty);
            // With no resolver, the answer cannot pull in external DTDs or entities.
            var doc = new XmlDocument { XmlResolver = null };
            // The request authenticates as the process's Windows identity.
            using (var client = new WebClient { UseDefaultCredentials = true })
                doc.LoadXml(client.DownloadString(url));
            var users = new List<string>();
            // Reads every "string" element whatever its namespace; an empty ArrayOfString gives an
            // empty array.
            foreach (XmlNode node in doc.GetElementsByTagName("string"))
                users.Add(node.InnerText);
            return users.ToArray();
        }
    }
}
