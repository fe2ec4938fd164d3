using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// Names, for a whole assembly, the localization text group its texts belong to (empty: the
    /// common group).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class GlobalLocalizationAttribute : Attribute
    {
        public GlobalLocalizationAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
