using System;
using System.Collections;

namespace AdminStudio.Global
{
    /// <summary>Data shared by all sessions of the web application.</summary>
    public static class GlobalData
    {
        /// <summary>Application id -> the time its data was last written (so sessions know to reload).</summary>
        public static readonly Hashtable AppWriteTimes = Hashtable.Synchronized(new Hashtable(StringComparer.OrdinalIgnoreCase));

        /// <summary>Page path -> its help topic.</summary>
        public static readonly Hashtable HelpIDs = Hashtable.Synchronized(new Hashtable(StringComparer.OrdinalIgnoreCase));
    }
}
