/*
 * Class-level marker naming the platform a class implements;
 * PlatformSpecificImplementationRegistry.Initialize registers only classes whose value equals the
 * active platform.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetPlatformAttribute : Attribute
    {
        #region Constructors

        public TargetPlatformAttribute(TargetPlatform targetPlatform)
        {
            TargetPlatform = targetPlatform;
        }

        #endregion

        #region Properties

        public TargetPlatform TargetPlatform { get; }

        #endregion
    }
}
