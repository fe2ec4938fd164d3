/*
 * Window restore state: Normal, which is 0 and the default, Maximized 1 or Fullscreen 2.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum WindowSettingRestoreState
    {
        [Description("WindowSettingRestoreState_Normal")]
        Normal,
        [Description("WindowSettingRestoreState_Maximized")]
        Maximized,
        [Description("WindowSettingRestoreState_Fullscreen")]
        Fullscreen,
    }
}
