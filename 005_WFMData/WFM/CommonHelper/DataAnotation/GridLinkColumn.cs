using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>A grid column whose cells link to a controller action (a <see cref="LinkAttribute"/> for grids).
    /// The action "RedirectToAspx" takes a format string of a page address in place of the controller.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GridLinkColumnAttribute : LinkAttribute
    {
        /// <summary>
        /// The link never binds onclick and never indicates origin; only the ids and the target
        /// vary.
        /// </summary>
        public GridLinkColumnAttribute(string action, string controller, string idField, string idField2 = null)
            : base(action, controller, idField, idField2, false, false)
        {
        }
    }
}
