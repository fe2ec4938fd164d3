/*
 * Assembly-level attribute, allowed several times per assembly, that records a TargetPlatform
 * value given to its constructor.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CalrefenPluginAttribute : Attribute
    {
        #region Constructors

        public CalrefenPluginAttribute(TargetPlatform platform)
        {
            Platform = platform;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only; set once by the constructor.
        /// </summary>
        public TargetPlatform Platform { get; }

        #endregion
    }
}
