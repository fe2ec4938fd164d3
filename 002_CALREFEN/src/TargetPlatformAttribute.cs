using System;

namespace CALREFEN
{
    /// <summary>
    /// The registry creates marked classes through Activator, so each needs a public parameterless
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetPlatformAttribute : Attribute
    {
        #region Constructors

        public TargetPlatformAttribute(Platform targetPlatform)
        {
            TargetPlatform = targetPlatform;
        }

        #endregion

        #region Properties

        public Platform TargetPlatform { get; }

        #endregion
    }
}
