/*
 * Hands theme migration of a view item setting to a platform-specific implementation that is
 * created on first use.
 */
using CALREFEN.Common;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Product.Theming;
using System;

namespace CALREFEN.Toolkit.Product
{
    public static class MigrateViewSetting
    {
        /// <summary>
        /// Migrates the <see cref="ViewItemSettingBase"/> to the new theming system
        /// </summary>
        public static void ToTheme(ViewItemSettingBase setting, string propertyName, Theme3Base theme, params string[] themeKeys)
        {
            // Passes every argument through unchanged.
            PlatformSpecifics.Value.ToTheme(setting, propertyName, theme, themeKeys);
        }

        /// <summary>
        /// Framework.Create runs only when Value is first read, so one instance is resolved and
        /// shared by all later ToTheme calls.
        /// </summary>
        private static readonly Lazy<IMigrateThemeSetting> PlatformSpecifics = new Lazy<IMigrateThemeSetting>(Framework.Create<IMigrateThemeSetting>);
    }
}
