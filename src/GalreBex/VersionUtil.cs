/*
 * Decides whether stored app data must be reset, comparing the last version recorded in parameters
 * with a threshold from app settings. A reset is needed when any table schema is out of date, or
 * when a version is recorded and the threshold is strictly newer than it.
 */
using System;
using static GalreBex.Logger;

namespace GalreBex
{
    public static class VersionUtil
    {
        private static string LastKnownVersion { get => Parameters.GetParameter(Parameter.LastKnownVersion); }
        private static string ResetThreshold { get => AppSettings.DataResetThreshold; } // Threshold to reset app data based on last known version.
        public static bool NeedsDataReset
        {
            get
            {
                if (!DBTableSchema.AllTablesUpToDate) return true; // Db schema no longer backwards compatible.
                // MaxVersion returns its second argument on ties, so the inequality check keeps an
                // equal threshold from forcing a reset.
                if (!String.IsNullOrEmpty(LastKnownVersion) && ResetThreshold != LastKnownVersion && ResetThreshold == MaxVersion(LastKnownVersion, ResetThreshold))
                {
                    return true;
                }
                return false;
            }
        }

        public static string MaxVersion(string version1, string version2)
        {
            var props1 = version1.Split('.');
            var props2 = version2.Split('.');
            string val1 = "";
            string val2 = "";
            for (int i = 0; i < props1.Length && i < props2.Length; i++)
            {
                try
                {
                    // Each dot-separated part becomes four zero-padded digits, and a non-number
                    // becomes 0000. So "1.2.10" becomes 000100020010 and is compared as a number.
                    // Only as many parts as both strings have are compared.
                    val1 += int.Parse(props1[i]).ToString("D4");
                }
                catch (Exception)
                {
                    val1 += "0000";
                }
                try
                {
                    val2 += int.Parse(props2[i]).ToString("D4");
                }
                catch (Exception)
                {
                    val2 += "0000";
                }
            }
            long first = long.Parse(val1);
            long second = long.Parse(val2);
            if (first > second) return version1;
            return version2;
        }
    }
}
