using System;
using System.Globalization;
using System.Resources;

namespace AdminStudio.Globalization
{
    /// <summary>
    /// The product's UI strings (Language.resx beside this file, with satellite cultures if shipped).
    /// A key without a string reads back as the key itself.
    /// </summary>
    public static class Language
    {
        private static readonly ResourceManager s_resources = new ResourceManager(typeof(Language));

        public static string GetString(string key)
        {
            return GetString(key, CultureInfo.CurrentUICulture);
        }

        /// <summary>The string in the named language (culture name such as "de-DE"; empty for the current one).</summary>
        public static string GetString(string key, string strLanguage)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (!string.IsNullOrEmpty(strLanguage))
            {
                // An unknown culture name falls back to the current UI culture instead of failing.
                try { culture = CultureInfo.GetCultureInfo(strLanguage); }
                catch (CultureNotFoundException) { }
            }
            return GetString(key, culture);
        }

        /// <summary>A product term (TERM_... keys: Application, Project, Template...).</summary>
        public static string GetTerm(string key)
        {
            return GetString(key);
        }

        private static string GetString(string key, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(key)) return key;
            // A null or empty key is returned unchanged. A key with no string returns the key
            // itself.
            return s_resources.GetString(key, culture) ?? key;
        }
    }
}
