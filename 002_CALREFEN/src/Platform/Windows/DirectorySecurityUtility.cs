/*
 * Grants the Everyone group inheritable full control over a directory unless an identical rule
 * already exists, then checks that the rule is in place. It also tests whether a Windows
 * principal's roles give it a set of rights on a directory.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CALREFEN.Platform.Windows
{
    public static class DirectorySecurityUtility
    {
        private static string GetNameFromSecurityId(SecurityIdentifier securityIdentifier)
        {
            // Rule identities are read as NTAccount names, so the SID is turned into the same kind
            // of string for comparison.
            var obj = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;

            if (obj == null)
                return string.Empty;

            return obj.ToString();
        }

        public static void SetFullControlRightsToDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException(directory);

            var accessControl = new DirectoryInfo(directory).GetAccessControl();
            // Everyone is identified by its well-known SID, so the rule does not depend on the
            // localized group name.
            var si = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            var ds = new DirectorySecurity(directory, AccessControlSections.Access);

            var found = false;
            // An existing rule counts only if it matches exactly: Everyone, full control,
            // inherited by subfolders and files, no propagation flags, and Allow. Inherited rules
            // are included in the search.
            foreach (FileSystemAccessRule rule in ds.GetAccessRules(true, true, typeof(NTAccount)))
            {
                if (rule.IdentityReference.Value.Equals(GetNameFromSecurityId(si)) &&
                    rule.FileSystemRights == FileSystemRights.FullControl &&
                    rule.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit) &&
                    rule.PropagationFlags == PropagationFlags.None &&
                    rule.AccessControlType == AccessControlType.Allow)
                {
                    found = true;
                    break;
                }
            }

            // If such a rule exists, the directory's ACL is left untouched.
            if (found)
                return;

            // The rule is added to the ACL read at the start, then written back to the directory.
            accessControl.AddAccessRule(new FileSystemAccessRule(si, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow));

            new DirectoryInfo(directory).SetAccessControl(accessControl);

            // The ACL is read again from the directory to confirm the write; found is still false
            // at this point.
            foreach (FileSystemAccessRule rule in new DirectoryInfo(directory).GetAccessControl().GetAccessRules(true, true, typeof(NTAccount)))
            {
                if (rule.IdentityReference.Value.Equals(GetNameFromSecurityId(si)) &&
                    rule.FileSystemRights == FileSystemRights.FullControl &&
                    rule.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit) &&
                    rule.PropagationFlags == PropagationFlags.None &&
                    rule.AccessControlType == AccessControlType.Allow)
                {
                    found = true;
                    break;
                }
            }

            // Thrown when the rule is still not visible after writing.
            if (!found)
                    throw new UnauthorizedAccessException("Can not setup folder rights for folder '" + directory + "'. Please set user 'Everyone' to full control.");
        }

        /// <summary>
        /// Returns false for a missing directory or when the ACL cannot be read. Only rules with
        /// both inheritance flags and no propagation flags are considered. A matching Deny for one
        /// of the principal's roles returns false at once, whatever rules came before it.
        /// </summary>
        public static bool HasUserDirectoryAccessRights(string directoryPath,
                                                        WindowsPrincipal identity,
                                                        FileSystemRights accessRights)
        {
            var exists = Directory.Exists(directoryPath);
            if (!exists)
                return false;

            var isAllowed = false;
            try
            {
                foreach (
                    AuthorizationRule rule in
                    new DirectoryInfo(directoryPath).GetAccessControl()
                                                    .GetAccessRules(true, true, typeof(NTAccount)))
                {
                    var accessRule = rule as FileSystemAccessRule;
                    if (accessRule != null)
                        if ((accessRule.FileSystemRights & accessRights) == accessRights &&
                            accessRule.InheritanceFlags == (InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit) &&
                            accessRule.PropagationFlags == PropagationFlags.None)
                        {
                            // Identities that cannot be translated to an account name are not
                            // NTAccount, so they are skipped.
                            var ntAccount = rule.IdentityReference as NTAccount;
                            if (ntAccount != null)
                                if (identity.IsInRole(ntAccount.Value))
                                {
                                    if (accessRule.AccessControlType == AccessControlType.Deny)
                                        return false;

                                    isAllowed = true;
                                }
                        }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            return isAllowed;
        }
    }
}
