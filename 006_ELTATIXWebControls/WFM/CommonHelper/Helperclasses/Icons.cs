using System.Text.RegularExpressions;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>The icons of the UI's icon sprite.</summary>
    public enum Icons
    {
        ArrowCurved
    }

    public enum IconSize
    {
        Tiny,
        Small,
        Medium,
        Large
    }

    public static class IconHelper
    {
        /// <summary>The icon's CSS class: "icon-" and the icon's name in kebab case (ArrowCurved: "icon-arrow-curved").</summary>
        public static string GetIconValue(Icons icon)
        {
            // The dash goes only before a capital that follows a lower-case letter or a digit. A
            // run of capitals stays together, e.g. "HTMLView" gives "icon-htmlview".
            return "icon-" + Regex.Replace(icon.ToString(), "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
        }
    }
}
