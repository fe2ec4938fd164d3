/*
 * Grants the Everyone group inheritable full control on an existing directory and writes the
 * changed ACL back. It then re-reads the ACL and throws UnauthorizedAccessException when the
 * expected rule cannot be found. It also translates a security identifier to an account name and
 * reads a drive's volume serial number through WMI.
 */
namespace CALREFEN.Win32
{
    using System;
    using System.IO;
    using System.Management;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using CALREFEN.Common;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Utility;

    [TargetPlatform(TargetPlatform.Windows)]
    public class FileSystemUtilityPlatformSpecificsWin32 : IFileSystemUtilityPlatformSpecifics
    {
        public void SetFullControlRightsToDirectory(string directory)
        {
            // A missing directory fails with DirectoryNotFoundException before any ACL is touched.
            if (!Directory.Exists(directory)) throw new DirectoryNotFoundException(directory);

            var directorySecurity = new DirectoryInfo(directory).GetAccessControl();
            // Everyone is addressed by its well-known SID rather than by its name.
            var worldSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            directorySecurity.AddAccessRule(
                new FileSystemAccessRule(
                    worldSID,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            // AddAccessRule only changes the in-memory security object; SetAccessControl is what
            // writes it to the directory.
            new DirectoryInfo(directory).SetAccessControl(directorySecurity);

            // Read back and verify the security
            var readDirectorySecurity = new DirectoryInfo(directory).GetAccessControl();
            var accessRuleExists = false; // false per default
            // Rules are read back as NTAccount names, including inherited ones, so they are
            // compared with the translated name of the world SID.
            foreach (FileSystemAccessRule rule in readDirectorySecurity.GetAccessRules(true, true, typeof(NTAccount)))
            {
                // All five attributes must match, so a rule whose flags or rights differ does not
                // count as confirmation.
                if (rule.IdentityReference.Value.Equals(GetNameFromSecurityId(worldSID))
                    && rule.FileSystemRights == FileSystemRights.FullControl
                    && rule.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit)
                    && rule.PropagationFlags == PropagationFlags.None
                    && rule.AccessControlType == AccessControlType.Allow)
                {
                    accessRuleExists = true;
                    break;
                }
            }

            if (!accessRuleExists)
            {
                throw new UnauthorizedAccessException(string.Format("Can not setup folder rights for folder '{0}'. Please set user 'Everyone' to full control.", directory));
            }
        }

        public string GetNameFromSecurityId(SecurityIdentifier securityIdentifier)
        {
            // Returns an empty string when the translated identity is not an NTAccount.
            var ntAccount = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
            if (ntAccount == null) return string.Empty;
            return ntAccount.ToString();
        }

        public string GetVolumeSerial(char root)
        {
            // root is a bare drive letter: 'C' builds the WMI path
            // win32_logicaldisk.deviceid="C:", and Get fetches that instance before its property
            // is read.
            var disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + root + ":\"");
            disk.Get();

            return disk["VolumeSerialNumber"].ToString();
        }
    }
}
