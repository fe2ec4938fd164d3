/*
 * One method taking a setting, its property name, a theme and params theme keys.
 */
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    public interface IMigrateThemeSetting
    {
        void ToTheme(ViewItemSettingBase setting, string propertyName, Theme3Base theme, params string[] themeKeys);
    }
}
