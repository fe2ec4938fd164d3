using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Platform.Windows.Licensing
{
    /// <summary>
    /// Crypt-file licences of this machine.
    /// </summary>
    public static class CryptFile
    {
        /// <summary>
        /// Facts about this machine that crypt-file licences are bound to.
        /// </summary>
        public static class LicenseInformation
        {
            /// <summary>
            /// The volume serial of the operating system disk (the system identifier of version 2 crypt files).
            /// </summary>
            public static string GetSystemVolumeId()
            {
                return FileSystemUtility.GetVolumeSerial(Environment.SystemDirectory.ToCharArray()[0]);
            }
        }
    }
}
