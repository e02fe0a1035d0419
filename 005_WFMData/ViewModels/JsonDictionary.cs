/*
 * A string-to-string Dictionary with no added members or behavior.
 */
using System.Collections.Generic;
using System.Web;

namespace WFM.Data.ViewModels
{
    public class JsonDictionary : Dictionary<string, string>
    {
    }
}
