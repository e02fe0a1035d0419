using System;
using System.Globalization;

namespace AdminStudio.Data
{
    /// <summary>
    /// The database keeps UTC times; the client's offset (minutes, UTC minus local, as a browser's
    /// getTimezoneOffset gives it) turns them into the user's local time and back.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Invariant culture with a 24-hour clock, so the text does not depend on the server's
        /// culture.
        /// </summary>
        public const string DbFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>How a local time is written out.</summary>
        public enum WMDateTime
        {
            DateTime,
            Date,
            DateTimewithMinSecs,
            DateTimeNoTimeZoneSeconds,
            DateTimeISO,
            Submitted,
            CompleteStatus,
            Other
        }

        /// <summary>Now, in UTC, as the database text of a date and time.</summary>
        public static string GetUniversalDateTime()
        {
            return GetUniversalDateTimeEx().ToString(DbFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>A server-local time, in UTC, as the database text of a date and time.</summary>
        public static string GetUniversalDateTime(DateTime localTime)
        {
            // A time of Kind Unspecified is treated as local by ToUniversalTime. A Utc time is
            // left as it is.
            return localTime.ToUniversalTime().ToString(DbFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime GetUniversalDateTimeEx()
        {
            return DateTime.UtcNow;
        }

        /// <summary>A UTC time from the database shown in the client's local time.</summary>
        public static string GetLocalDateTime(string strUtcTime, int nClientOffset, WMDateTime format)
        {
            DateTime time;
            if (!TryParse(strUtcTime, out time))
                return strUtcTime;
            // The offset is UTC minus local, so local time equals UTC minus the offset. At UTC+2
            // the browser gives -120, and 10:00 UTC shows as 12:00.
            return Format(time.AddMinutes(-nClientOffset), format);
        }

        /// <summary>A time in the client's local time turned into the UTC time the database keeps.</summary>
        public static string GetLocalDbTime(string strLocalTime, int nClientOffset, WMDateTime format)
        {
            DateTime time;
            if (!TryParse(strLocalTime, out time))
                return strLocalTime;
            // The reverse of GetLocalDateTime: 12:00 local with an offset of -120 gives 10:00 UTC.
            return Format(time.AddMinutes(nClientOffset), format);
        }

        private static bool TryParse(string s, out DateTime time)
        {
            // The current culture is tried first and the invariant culture second, so DbFormat
            // text parses under any user culture. An ambiguous date like 03/04 is read the current
            // culture's way.
            return DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out time)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        private static string Format(DateTime time, WMDateTime format)
        {
            switch (format)
            {
                case WMDateTime.Date: return time.ToString("d", CultureInfo.CurrentCulture);
                case WMDateTime.DateTimewithMinSecs: return time.ToString(DbFormat, CultureInfo.InvariantCulture);
                case WMDateTime.DateTimeNoTimeZoneSeconds: return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                case WMDateTime.DateTimeISO: return time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case WMDateTime.Other: return time.ToString("g", CultureInfo.CurrentCulture);
                // DateTime, Submitted and CompleteStatus all use the culture's general long
                // format.
                default: return time.ToString("G", CultureInfo.CurrentCulture);
            }
        }
    }
}
