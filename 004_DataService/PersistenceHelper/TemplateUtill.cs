/*
 * Turns a JSON object string into a dictionary keyed by its property names, with each value
 * deserialized as T through JavaScriptSerializer.
 */
using System;
using System.Collections.Generic;

namespace WFM.DataService.PersistenceHelper
{
   public static class TemplateUtill
    {
        public static Dictionary<string, T> GetPermissionsObj<T>(string jsonstring) where T : new()
        {
            Dictionary<string, T> objectList = new Dictionary<string, T>();
                // Null or empty input skips parsing and returns the empty dictionary created
                // above.
                if (!String.IsNullOrEmpty(jsonstring))
                {
                    var json_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    objectList = json_serializer.Deserialize<Dictionary<string, T>>(jsonstring);
                }
            return objectList;
        }

    }
}
