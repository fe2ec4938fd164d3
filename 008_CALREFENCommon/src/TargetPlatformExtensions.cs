/*
 * Maps the running operating system to a TargetPlatform value by checking Windows, then Linux,
 * then macOS through RuntimeInformation, and throws PlatformNotSupportedException for any other
 * system. IsCurrent compares that result with a given value, so it throws on other systems too.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Common
{
    public static class TargetPlatformExtensions
    {
        public static bool IsCurrent(this TargetPlatform platform)
        {
            return GetCurrent() == platform;
        }

        public static TargetPlatform GetCurrent()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return TargetPlatform.Windows;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return TargetPlatform.Linux;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return TargetPlatform.MacOs;
            }
            throw new PlatformNotSupportedException("Could not determine current platform/operating system.");
        }
    }
}
