/*
 * View models for editing a template data element. TemplateDataMiniorItem extends
 * DataElementDetails with description, internal name, help text, sort and condition fields, and
 * per-role permissions. It also links to parent and child templates. ASProperty is a small id,
 * name and type triple.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    public class TemplateDataMiniorItem : DataElementDetails
    {
        /// <summary>
        /// Creates an empty ConditionOptions, so condition fields can be read straight after
        /// construction without a null check.
        /// </summary>
        public TemplateDataMiniorItem()
        {
            ConditionOptions = new WFMConditionOptions();
        }
        public string DataMajorItemID { get; set; }

        /// <summary>
        /// Both attributes run under model validation: an empty description fails Required, and
        /// more than 4000 characters fails StringLength.
        /// </summary>
        [Required(ErrorMessage = "The Description field is required.")]
        [StringLength(4000, ErrorMessage = "Field length can not be more than 4000")]
        public string DataMinorItemDesc { get; set; }
        public string DataMajorItemNameEscaped { get; set; }

        public string DataMinorItemDescEscaped { get; set; }
        public string DataMinorItemExtDesc { get; set; }
        public string TemplateID { get; set; }
        /// <summary>
        /// Required here is an int field on the model, separate from the Required validation
        /// attribute.
        /// </summary>
        public int Required { get; set; }
        public int SortOrder { get; set; }
        public string SortOrders { get; set; }
        public string SelectionText { get; set; }
        /// <summary>
        /// The length check allows up to 255 characters; the message text states 250.
        /// </summary>
        [StringLength(255, ErrorMessage = "Field length can not be more than 250")]
        public string HelpText { get; set; }    
        /// <summary>
        /// Permission rows per company and role for this element; see TemplateObjectPermission.
        /// </summary>
        public IEnumerable<TemplateObjectPermission> DateElementPermissions { get; set; }
        
        public int ConditionStatus { get; set; }

        public string ConditionItemID { get; set; }

        public IEnumerable<SelectListItem> Conditions { get; set; }

        public WFMConditionOptions ConditionOptions { get; set; }

        /// <summary>
        /// DataElementContent holds a second DataElementDetails instance, in addition to the
        /// members this class inherits.
        /// </summary>
        public DataElementDetails DataElementContent { get; set; }

        public bool IsSytemTemplate { get; set; }
        public int ParentDataType { get; set; }
        public bool TemplateInUse { get; set; }
        /// <summary>
        /// The internal name is validated the same way as HelpText: required, with at most 255
        /// characters.
        /// </summary>
        [Required(ErrorMessage = "The Internal Name is required.")]
        [StringLength(255, ErrorMessage = "Field length can not be more than 250")]
        public string DataMinorItemInternalDesc { get; set; }

        public bool HasChildTemplates { get; set; }
        public bool IsChildTemplate { get; set; }
    }



    public class ASProperty
    {
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public WFMEnums.ASPropertyType PropertyType { get; set; }
    }
}
