/*
 * Backs the form for an external database source and adds a conditional Required check, so the
 * database name is needed only for SQL Server sources.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.Data.Resources.ExternalDataSource;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    /// <summary>
    /// Applies the Required check only when another property of the object being validated, found
    /// by name through reflection, has the given value. Both sides are compared through ToString.
    /// </summary>
    public class RequiredIfAttribute : RequiredAttribute
    {
        private String PropertyName { get; set; }
        private Object DesiredValue { get; set; }

        public RequiredIfAttribute(String propertyName, Object desiredvalue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredvalue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            Object instance = context.ObjectInstance;
            // With DBType set to dbTypeSQLServer, both sides give "dbTypeSQLServer", so an empty
            // DBName fails. Any other DBType returns Success whatever DBName holds. The named
            // property must exist and be non-null, since ToString is called on its value.
            if (instance.GetType().GetProperty(PropertyName).GetValue(instance, null).ToString() == DesiredValue.ToString())
                return base.IsValid(value, context);
            return ValidationResult.Success;
        }
    }

    public class ExternalDataSourceEdit
    {
        public string id { get; set; }

        public WFMEnums.ExternalDBType DBType { get; set; }

        [Required]
        public string SourceName { get; set; }

        [Required]
        public string ServerName { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// "DBType" must match the property name above.
        /// </summary>
        [RequiredIf("DBType", WFMEnums.ExternalDBType.dbTypeSQLServer, ErrorMessage="The Database Name is required.")]
        public string DBName { get; set; }
        public string Password { get; set; }

        public bool IsSourceBeingUsed { get; set; }
    }
}
