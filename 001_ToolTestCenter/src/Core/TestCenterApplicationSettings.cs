using CALREFEN.Common.Utility;
using CALREFEN.ExecutionManager;
using System.Globalization;
using System.Linq;

namespace Tool.TestCenter.Core
{
    /// <summary>
    /// Reads the application settings with invariant-culture parsing, so decimal points work the
    /// same on every system locale.
    /// </summary>
    internal static class TestCenterApplicationSettings
    {
        private const string MinWidth = "MinWidth";
        private const string MinHeight = "MinHeight";
        private const string ApplicationMode = "ApplicationMode";
        private const string FileNameReferenceStandardBlack = "FieldService.ReferenceStandardBlack";
        private const string ResetLampCounterGreaterThanHours = "FieldService.ResetLampCounter.ShowDialog.GreaterThanHours";
        private const string PhotoDisableResultVerification = "FieldService.Photometric.DisableResultVerification";

        internal static string GetApplicationMode()
        {
            // A missing setting becomes an empty string, never null.
            return ApplicationSettings.GetAppSetting(TestCenterApplicationSettings.ApplicationMode, false) ?? string.Empty;
        }

        public static string GetFileNameReferenceStandardBlack()
        {
            return ApplicationSettings.GetAppSetting(TestCenterApplicationSettings.FileNameReferenceStandardBlack, true) ?? string.Empty;
        }

        internal static double? GetResetLampCounterGreaterThanHours()
        {
            // A missing or non-numeric value gives null, meaning no limit is configured.
            if (double.TryParse(
                ApplicationSettings.GetAppSetting(
                    ResetLampCounterGreaterThanHours, true), NumberStyles.Any, CultureInfo.InvariantCulture, out double t))
            {
                return t;
            }
            return default;
        }

        internal static bool GetPhotoDisableResultVerification()
        {
            // Any non-empty value, even "false", turns verification off.
            return !string.IsNullOrEmpty(
                ApplicationSettings.GetAppSetting(
                    PhotoDisableResultVerification, true));
        }

        internal static double? GetMinWidth()
        {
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
