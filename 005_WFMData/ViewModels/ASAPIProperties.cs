/*
 * Data holders for configured web API calls, with no logic of their own. ASAPIProperties groups
 * one API's id, URL and custom site URL with its typed parameter list and a dropdown of parameter
 * choices. AsApiParameters describes one parameter in detail. ASWebApiMethods describes one
 * callable method. ASParams is a bare index, type and value triple.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class ASAPIProperties
    {

        public string WebAPiId { get; set; }

        /// <summary>
        /// ParamsList carries the full parameter records, while ASAPIParams below holds only
        /// SelectListItem entries for a dropdown.
        /// </summary>
        public IEnumerable<AsApiParameters> ParamsList { get; set; }
        public IEnumerable<SelectListItem> ASAPIParams { get; set; }

        public string APIUrl { get; set; }

        public string CustomSiteUrl { get; set; }
    }

    public class AsApiParameters
    {

        public string WebAPIParamId { get; set; }

        public string ParameterName { get; set; }


        public string ParameterValue { get; set; }
        /// <summary>
        /// ParameterIndex is an int position, while the ids in this class are strings.
        /// </summary>
        public int ParameterIndex { get; set; }

        public string WebApiId { get; set; }
        public bool MultivalueReference { get; set; }


        public WFMEnums.AsWebApivalType ParameterType { get; set; }

        public string ApiUrl { get; set; }

        public string ParameterDescription { get; set; }
        public string ParamRefId { get; set; }
        public int DataType { get; set; }
        public string DataMinorItemID { get; set; }
    }

    public class ASWebApiMethods
    {
        public string WebAPIId { get; set; }
        public string WebAPIName { get; set; }
        public string WebAPIUrl { get; set; }
        /// <summary>
        /// NeedToPoll is held as an int rather than a bool.
        /// </summary>
        public int NeedToPoll { get; set; }
        public int MethodId { get; set; }
        public WFMEnums.ASRequestType RequestType { get; set; }

    }

    public class ASParams
    {
        public int ParamIndex { get; set; }
        public WFMEnums.AsWebApivalType ParameterType { get; set; }
        public string ParamValue { get; set; }
    }
}
