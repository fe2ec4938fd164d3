/*
 * Holds the two theme name strings, default and dark, as compile-time constants.
 */
using System.Windows;
using CALREFEN.Common;
using CALREFEN.UI;

namespace Tool.TestCenter.Themes
{
    public static class TestCenterTheme
    {
        public const string DefaultTheme = "default";
        public const string DarkTheme = "dark";
    }
}
