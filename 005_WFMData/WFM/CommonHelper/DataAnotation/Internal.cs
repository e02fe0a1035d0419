using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Short name of <see cref="InternalFieldAttribute"/>: the property is carried but not shown.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InternalAttribute : InternalFieldAttribute
    {
        /// <summary>
        /// Defaults to false like its base, so [Internal] and [InternalField] mark a property
        /// alike.
        /// </summary>
        public InternalAttribute(bool value = false) : base(value)
        {
        }
    }
}
