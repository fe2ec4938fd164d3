/*
 * Attribute for any target that carries one string, ShortName, fixed by its constructor.
 */
using System;

namespace CALREFEN.Common
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ShortNameAttribute : Attribute
    {
        public ShortNameAttribute(string shortName)
        {
            ShortName = shortName;
        }

        public string ShortName
        {
            get; private set;
        }
    }
}
