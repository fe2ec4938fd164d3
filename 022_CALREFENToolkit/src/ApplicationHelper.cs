/*
 * CheckUserConfig detects a corrupt per-user configuration by opening it. On a configuration
 * error, it renames the offending file with a timestamp and ".corrupted" suffix, logs the new name
 * and relaunches the entry assembly with the given option. It returns false, or true when the
 * configuration opens.
 */
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using System;
using System.Configuration;
using System.Reflection;
using CALREFEN.Common.IO;
using CALREFEN.Exceptions;

namespace CALREFEN.Toolkit
{
    #region Using Directives

    #endregion

    public abstract class ApplicationHelper
    {
        /// <summary>
        /// Checks whether the user.config is corrupted
        /// </summary>
        public static bool CheckUserConfig(string restartCommandLineOption = null)
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ce)
            {
                try
                {
                    // The inner exception's file name is preferred, falling back to the outer
                    // exception's.
                    var offendingFile = (ce.InnerException as ConfigurationErrorsException)?.Filename ?? ce.Filename;
                    var destinationFile = offendingFile + "." + FileSystemUtility.GetFileTimestampString(CalrefenDateTime.Now) + ".corrupted";

                    CalrefenFile.Move(offendingFile, destinationFile);

                    Logger.Error($"The user configuration file seems to be corrupted and was renamed to: {destinationFile}");

                    ProcessUtility.ExecuteProcessAsync(Assembly.GetEntryAssembly().Location, restartCommandLineOption);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Fixing corrupted user configuration '{ce.Filename}' failed: {ex}");
                }

                // False is returned even when renaming or relaunching failed; that failure is only
                // logged.
                return false;
            }

            return true;
        }
    }
}
