/*
 * Reads SLA switches from the application's appSettings; each check returns false only when its
 * key holds "true" in any letter case, and true when the key is missing, holds anything else, or
 * reading throws.
 */
using System;
using System.Configuration;

namespace AMSBusinessLayer
{
    public class SystemSetting
    {


        public SystemSetting()
        {
        }

        public static bool IsSLAEnabled()
        {
            bool bStatus = true;

            try
            {
                if (ConfigurationManager.AppSettings["SLADisabled"] != null &&
                    ConfigurationManager.AppSettings["SLADisabled"].ToUpper().Equals("TRUE"))
                {
                    bStatus = false;
                }
            }
            catch (Exception)
            {
            }

            return bStatus;
        }

        /// <summary>
        /// Same test on the key named by SLAType, so a value of "TRUE" there disables that SLA
        /// type.
        /// </summary>
        public static bool IsSLAEnabled(string SLAType)
        {
            bool bStatus = true;

            try
            {
                if (ConfigurationManager.AppSettings[SLAType] != null &&
                    ConfigurationManager.AppSettings[SLAType].ToUpper().Equals("TRUE"))
                {
                    bStatus = false;
                }
            }
            catch (Exception)
            {
            }

            return bStatus;
        }

    }
}
