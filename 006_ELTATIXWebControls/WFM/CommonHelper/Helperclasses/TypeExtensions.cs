using System;
using System.ComponentModel;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>
    /// Descriptor and attribute lookups for the metadata the grid and view helpers read.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>The type's descriptor (its properties as TypeDescriptor sees them, metadata types included).</summary>
        public static ICustomTypeDescriptor GetTypeDescriptor(this Type type)
        {
            // Going through the registered provider picks up descriptors added with
            // TypeDescriptor, such as metadata-type associations, which plain reflection would not
            // see.
            return TypeDescriptor.GetProvider(type).GetTypeDescriptor(type);
        }

        public static bool HasAttribute<T>(this PropertyDescriptor property) where T : Attribute
        {
            // Looks the attribute up by its type in the descriptor's attribute collection, which
            // holds at most one entry per attribute type.
            return property.Attributes[typeof(T)] != null;
        }
    }
}
