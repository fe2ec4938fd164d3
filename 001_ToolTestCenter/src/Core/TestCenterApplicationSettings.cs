/*
 * Reads TestCenter settings by fixed key names through ApplicationSettings.GetAppSetting and
 * converts them to usable values. String settings fall back to an empty string or to null. Numbers
 * are parsed with the invariant culture and NumberStyles.Any, and give null when the setting is
 * missing or not a number. The verification switch is false unless the setting parses as true.
 */
using CALREFEN.Common.Utility;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Tool.TestCenter.Core
{
    internal static class TestCenterApplicationSettings
    {
        private const string MinWidth = "MinWidth";
        private const string MinHeight = "MinHeight";
        private const string ApplicationMode = "ApplicationMode";
        private const string FileNameReferenceStandardBlack = "FieldService.ReferenceStandardBlack";
        private const string ResetLampCounterGreaterThanHours = "FieldService.ResetLampCounter.ShowDialog.GreaterThanHours";
        private const string PhotoDisableResultVerification = "FieldService.Photometric.DisableResultVerification";
        private const string ConfigDirGlobal = "ConfigDirGlobal";
        private const string SpcDataServiceHost = "SpcDataServiceHost";

        internal static string GetApplicationMode()
        {
            return ApplicationSettings.GetAppSetting(TestCenterApplicationSettings.ApplicationMode, false) ?? string.Empty;
        }

        /// <summary>
        /// The folder that holds one config folder per TestCenter version; a relative path is taken from the
        /// program folder. Null when the setting is missing.
        /// </summary>
        internal static string GetConfigDirGlobal()
        {
            var configDirGlobal = ApplicationSettings.GetAppSetting(ConfigDirGlobal, true);
            // Path.Combine keeps an absolute setting unchanged and puts a relative one such as
            // "Configs" under AppContext.BaseDirectory.
            return string.IsNullOrWhiteSpace(configDirGlobal) ? null : Path.Combine(AppContext.BaseDirectory, configDirGlobal);
        }

        /// <summary>
        /// The host (scheme and authority) of the SPC data web services that a TestCenter.ini without
        /// service addresses falls back to. Null when the setting is missing.
        /// </summary>
        internal static string GetSpcDataServiceHost()
        {
            var host = ApplicationSettings.GetAppSetting(SpcDataServiceHost, true);
            // Trailing '/' characters are cut, so callers can append paths with their own
            // separator.
            return string.IsNullOrWhiteSpace(host) ? null : host.TrimEnd('/');
        }

        public static string GetFileNameReferenceStandardBlack()
        {
            return ApplicationSettings.GetAppSetting(TestCenterApplicationSettings.FileNameReferenceStandardBlack, true) ?? string.Empty;
        }

        internal static double? GetResetLampCounterGreaterThanHours()
        {
            // The invariant culture fixes the decimal point: "1.5" is 1.5 hours on any machine,
            // and NumberStyles.Any also accepts "1,000" as 1000.
            if (double.TryParse(
                ApplicationSettings.GetAppSetting(
                    ResetLampCounterGreaterThanHours, true), NumberStyles.Any, CultureInfo.InvariantCulture, out double t))
            {
                return t;
            }
            // For double? the default is null, meaning missing or unparsable.
            return default;
        }

        internal static bool GetPhotoDisableResultVerification()
        {
            // Only "true" (any case) turns verification off.
            return bool.TryParse(
                ApplicationSettings.GetAppSetting(
                    PhotoDisableResultVerification, true), out var v) && v;
        }

        internal static double? GetMinWidth()
        {
            // Same parsing as the lamp hours: null when missing or not a number.
            if (double.TryParse(
                ApplicationSettings.GetAppSetting(
                    TestCenterApplicationSettings.MinWidth, true), NumberStyles.Any, CultureInfo.InvariantCulture, out var t))
            {
                return t;
            }
            return default;
        }

        internal static double? GetMinHeight()
        {
            if (double.TryParse(
                ApplicationSettings.GetAppSetting(
                    TestCenterApplicationSettings.MinHeight, true), NumberStyles.Any, CultureInfo.InvariantCulture, out var t))
            {
                return t;
            }
            return default;
        }
    }
}
