/*
 * Checks at startup that the per-user configuration file loads. On a ConfigurationErrorsException,
 * the file is renamed with a timestamp and a .corrupted suffix, an error is logged, and a new
 * instance of the entry assembly is started with the given option. The method then returns false
 * without ending the current process.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit
{
    public abstract class ApplicationHelper
    {
        #region Methods

        public static bool CheckUserConfig(string restartCommandLineOption = null)
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                try
                {
                    // The nested exception names the file when it is also a
                    // ConfigurationErrorsException; otherwise the outer exception's Filename is
                    // used.
                    var name = (ex.InnerException as ConfigurationErrorsException)?.Filename ?? ex.Filename;
                    var corruptedFilename = name + "." + FileSystemUtility.GetFileTimestampString(DateTime.Now) +
                                            ".corrupted";
                    File.Move(name, corruptedFilename);
                    Logger.Error("The user configuration file seems to be corrupted and was renamed to: " +
                                 corruptedFilename);
                    ProcessUtility.ExecuteProcessAsync(Assembly.GetEntryAssembly().Location, restartCommandLineOption, null);
                }
                catch (Exception exception)
                {
                    Logger.Error(
                        $"Fixing corrupted user configuration '{ex.Filename}' failed: {exception}");
                }

                return false;
            }

            return true;
        }

        #endregion
    }
}
