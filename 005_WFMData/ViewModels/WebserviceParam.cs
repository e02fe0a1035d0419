/*
 * Describes one web-service call: method name, UI type code, search and parameter names, parameter
 * type and value, a details URL and the return type.
 */
namespace WFM.Data.ViewModels
{
    public class WebserviceParam
    {
        public string WebMethod { get; set; }

        public int UiType { get; set; }

        public string SearchParameterName { get; set; }

        public string ParameterName { get; set; }

        public int ParameterType { get; set; }
        
        public string ParameterValue { get; set; }

        public string DetailsURL { get; set; }

        public string ReturnType { get; set; }
    }


}
