using System;

namespace CALREFEN
{
    /// <summary>
    /// May be applied several times to one assembly, once per supported platform.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CalrefenPluginAttribute : Attribute
    {
        #region Constructors

        public CalrefenPluginAttribute(Platform platform)
        {
            Platform = platform;
        }

        #endregion

        #region Properties

        public Platform Platform { get; }

        #endregion
    }
}
