/*
 * Installs and uninstalls the Installer components of an assembly with AssemblyInstaller, choosing
 * the assembly from a generic Installer type. Before each run, the type's full name is stored in a
 * process-scoped environment variable, so code running during the install can call
 * IsServiceInstallationTarget to ask whether it is the target. The .InstallLog and .InstallState
 * files beside the assembly are deleted both before and after the installer runs. Errors meaning
 * the service already exists (on install) or does not exist (on uninstall) are swallowed. Any
 * other error is logged, a rollback is attempted and the exception is rethrown.
 */
namespace CALREFEN.Service
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.Reflection;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Logging;
    using Environment = System.Environment;

    public static class ServiceInstallation
    {
        /// <summary>
        /// Name of the environment variable shared by SetServiceInstallationTarget and
        /// GetServiceInstallationTarget; it is set at Process scope, so only this process sees it.
        /// </summary>
        private const string EnvironmentVarilableName = "ServiceInstallationTarget";

        private const string InstallLogExtension = ".InstallLog";
        private const string InstallStateExtension = ".InstallState";

        private const int AlreadyInstalledNativeErrorCode = 1073;
        private const int NotInstalledNativeErrorCode = 1060;

        /// <summary>
        /// The target must be set before Install runs, so it is already visible while the installer
        /// code executes.
        /// </summary>
        public static void Install<TInstaller>() where TInstaller : Installer
        {
            var installerType = typeof(TInstaller);
            SetServiceInstallationTarget(installerType.FullName);
            Install(installerType.Assembly);
        }

        public static void Uninstall<TInstaller>() where TInstaller : Installer
        {
            var installerType = typeof(TInstaller);
            SetServiceInstallationTarget(installerType.FullName);
            Uninstall(installerType.Assembly);
        }

        public static bool IsServiceInstallationTarget<TInstaller>() where TInstaller : Installer
        {
            return IsServiceInstallationTarget(typeof(TInstaller).FullName);
        }

        /// <summary>
        /// While the variable has never been set, the getter yields null, so a null targetName
        /// matches and any other name does not.
        /// </summary>
        public static bool IsServiceInstallationTarget(string targetName)
        {
            return GetServiceInstallationTarget() == targetName;
        }

        /// <summary>
        /// Path.ChangeExtension swaps the extension, so App.exe maps to App.InstallLog and
        /// App.InstallState; the empty checks cover a null result from a null path.
        /// </summary>
        public static void DeleteInstallerLogs(string filePath)
        {
            var installLogFile = Path.ChangeExtension(filePath, InstallLogExtension);
            if (!string.IsNullOrEmpty(installLogFile) && File.Exists(installLogFile))
            {
                File.Delete(installLogFile);
            }

            var installStateFile = Path.ChangeExtension(filePath, InstallStateExtension);
            if (!string.IsNullOrEmpty(installStateFile) && File.Exists(installStateFile))
            {
                File.Delete(installStateFile);
            }
        }

        private static void Install(Assembly assembly)
        {
            using (var assemblyInstaller = new AssemblyInstaller(assembly, null))
            {
                assemblyInstaller.UseNewContext = true;

                // One state dictionary is passed through Install, Commit and Rollback, so a
                // rollback can see what the install recorded.
                IDictionary savedState = new Hashtable();
                try
                {
                    // Stale files from an earlier run are removed first, and the files written by
                    // this run are removed afterwards.
                    DeleteInstallerLogs(assembly.Location);

                    assemblyInstaller.Install(savedState);
                    assemblyInstaller.Commit(savedState);

                    DeleteInstallerLogs(assembly.Location);
                }
                catch (Exception ex)
                {
                    // GetBaseException unwraps to the innermost exception, where the Win32 error
                    // code from the service installer sits.
                    var innerException = ex.GetBaseException() as Win32Exception;
                    if (innerException != null && innerException.NativeErrorCode == AlreadyInstalledNativeErrorCode)
                    {
                        // Treated as success: the method returns without logging, rolling back or
                        // rethrowing.
                        return;
                    }

                    Logger.Error(ex);
                    try
                    {
                        // A failing rollback is only logged, so the bare throw below still
                        // rethrows the original exception with its stack trace.
                        assemblyInstaller.Rollback(savedState);
                    }
                    catch (Exception inEx)
                    {
                        Logger.Error(inEx);
                    }

                    throw;
                }
            }
        }

        private static void Uninstall(Assembly assembly)
        {
            using (var assemblyInstaller = new AssemblyInstaller(assembly, null))
            {
                assemblyInstaller.UseNewContext = true;

                IDictionary savedState = new Hashtable();
                try
                {
                    DeleteInstallerLogs(assembly.Location);

                    assemblyInstaller.Uninstall(savedState);

                    DeleteInstallerLogs(assembly.Location);
                }
                catch (Exception ex)
                {
                    var innerException = ex.GetBaseException() as Win32Exception;
                    if (innerException != null && innerException.NativeErrorCode == NotInstalledNativeErrorCode)
                    {
                        return;
                    }

                    // A missing .InstallState file means there is nothing recorded to uninstall,
                    // so this case also returns quietly.
                    var fileNotFound = ex.GetBaseException() as FileNotFoundException;
                    if (fileNotFound != null && fileNotFound.FileName.EndsWith(InstallStateExtension))
                    {
                        return;
                    }

                    Logger.Error(ex);
                    try
                    {
                        // As in Install, the rollback is attempted and its own failure is logged
                        // before the original exception is rethrown.
                        assemblyInstaller.Rollback(savedState);
                    }
                    catch (Exception inEx)
                    {
                        Logger.Error(inEx);
                    }

                    throw;
                }
            }
        }

        private static void SetServiceInstallationTarget(string targetName)
        {
            Environment.SetEnvironmentVariable(EnvironmentVarilableName, targetName, EnvironmentVariableTarget.Process);
        }

        private static string GetServiceInstallationTarget()
        {
            return Environment.GetEnvironmentVariable(EnvironmentVarilableName, EnvironmentVariableTarget.Process);
        }
    }
}
