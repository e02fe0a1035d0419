using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Renders the property's value as a link to a controller action; the id (and second id) of the
    /// link are read from the named fields of the same row.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LinkAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>Present when the property is a link; holds <see cref="Action"/>.</summary>
        public const string MetadataKey_LinkAction = "Model_Link_Action";
        /// <summary>
        /// GridLinkColumnAttribute writes these same keys through this class.
        /// </summary>
        public const string MetadataKey_LinkController = "Model_Link_Controller";
        public const string MetadataKey_LinkIDField = "Model_Link_IDField";
        public const string MetadataKey_LinkIDField2 = "Model_Link_IDField2";
        public const string MetadataKey_LinkBindOnclick = "Model_Link_BindOnclick";
        public const string MetadataKey_LinkIndicateOrigin = "Model_Link_IndicateOrigin";

        /// <summary>
        /// Single-id link: no second id, no onclick binding, and the origin is not indicated.
        /// </summary>
        public LinkAttribute(string action, string controller, string idField)
            : this(action, controller, idField, null, false, false)
        {
        }

        /// <summary>
        /// Same as the three-argument form, but lets the caller ask for the origin to be indicated.
        /// </summary>
        public LinkAttribute(string action, string controller, string idField, bool indicateOrigin)
            : this(action, controller, idField, null, false, indicateOrigin)
        {
        }

        /// <summary>
        /// The full form. GridLinkColumnAttribute calls it with both flags false.
        /// </summary>
        public LinkAttribute(string action, string controller, string idField, string idField2, bool bindOnclick, bool indicateOrigin)
        {
            Action = action;
            Controller = controller;
            IDField = idField;
            IDField2 = idField2;
            BindOnclick = bindOnclick;
            IndicateOrigin = indicateOrigin;
        }

        public string Action { get; set; }
        public string Controller { get; set; }
        /// <summary>Field of the row holding the link's id.</summary>
        public string IDField { get; set; }
        /// <summary>Field of the row holding the link's second id (optional).</summary>
        public string IDField2 { get; set; }
        /// <summary>Whether a tree node calls the action by a click handler instead of a plain link.</summary>
        public bool BindOnclick { get; set; }
        /// <summary>Whether the link states the page it came from explicitly.</summary>
        public bool IndicateOrigin { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // All six keys are written even when a value is null. A missing second id is stored as
            // a null entry, not as an absent key.
            metadata.AdditionalValues[MetadataKey_LinkAction] = Action;
            metadata.AdditionalValues[MetadataKey_LinkController] = Controller;
            metadata.AdditionalValues[MetadataKey_LinkIDField] = IDField;
            metadata.AdditionalValues[MetadataKey_LinkIDField2] = IDField2;
            metadata.AdditionalValues[MetadataKey_LinkBindOnclick] = BindOnclick;
            metadata.AdditionalValues[MetadataKey_LinkIndicateOrigin] = IndicateOrigin;
        }
    }
}
