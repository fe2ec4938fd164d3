/*
 * Manages a configuration root that holds an AppSysConfig repository and a Backup repository. The
 * constructor sets up both, after granting full control on the root when the process runs as an
 * administrator. Backup copies AppSysConfig on a background task into a new timestamped folder
 * under Backup. A continuation then prunes Backup to its 25 newest folders and logs how that
 * cleanup ended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Security;

namespace CALREFEN.Toolkit.Storage
{
    public class CalrefenConfigurationFileStorage : FileSystemDirectoryRepository
    {
        private const string AppSysConfigDirectoryName = "AppSysConfig";
        private const string BackupDirectoryName = "Backup";
        /// <summary>
        /// Root used by the parameterless constructor: a "CALREFEN" folder under the shared
        /// application data folder.
        /// </summary>
        private static readonly string DefaultRootDirectory = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "CALREFEN");

        public CalrefenConfigurationFileStorage()
            : this(DefaultRootDirectory)
        {
        }

        public CalrefenConfigurationFileStorage(string rootDirectory)
            : base(rootDirectory)
        {
            if (SecurityUtility.IsAdmin())
            {
                FileSystemUtility.SetFullControlRightsToDirectory(base.GetPath());
            }

            AppSysConfigRepository = CreateRepository(AppSysConfigDirectoryName);
            BackupRepository = CreateRepository(BackupDirectoryName);
        }

        public IDirectoryRepository AppSysConfigRepository { get; private set; }
        public IDirectoryRepository BackupRepository { get; private set; }

        public void Backup()
        {
            // Backup returns at once. The cleanup continuation starts whether or not the copy task
            // faulted, and only the cleanup's outcome is logged.
            Task.Factory.StartNew(BackupRepositoryTask).ContinueWith(
                task =>
                {
                    Task.Factory.StartNew(BackupRepositoryCleanUpTask)
                        .ContinueWith(OnFinishedBackupRepositoryCleanup);
                }
            );
        }

        private void OnFinishedBackupRepositoryCleanup(Task backupRepositoryCleanUpTask)
        {
            if (backupRepositoryCleanUpTask.Exception != null)
            {
                Logger.Error("The backup repository clean up task was canceled with an exception:\r\n {0}".Format(backupRepositoryCleanUpTask.Exception.GetWellFormatedExceptionTree()));
            }
            else
            {
                Logger.Information("The backup repository clean up task has been completed!");
            }
        }

        private void BackupRepositoryTask()
        {
            string backupDirectoryName;
            int i = 0;
            // Names the folder year-month-day_hour-minute-second. While a folder of that name
            // exists, it retries with "_1", "_2" and so on, re-reading the clock on each pass, so
            // a retry made after the second has ticked over still carries a suffix.
            do
            {
                DateTime now = DateTime.Now;
                backupDirectoryName = "{0:0}-{1:00}-{2:00}_{3:00}-{4:00}-{5:00}".Format(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                if (i != 0)
                {
                    backupDirectoryName += "_{0}".Format(i);
                }
                i++;
            } while (BackupRepository.ExistsDirectory(backupDirectoryName));
            var backupRepository = BackupRepository.CreateRepository(backupDirectoryName);
            backupRepository.CreateRepository(AppSysConfigDirectoryName).ImportDirectory(AppSysConfigRepository.GetPath(), true);
        }

        private void BackupRepositoryCleanUpTask()
        {
            try
            {
                // For folders named by BackupRepositoryTask, the zero-padded time fields make name
                // order follow time order, so the oldest backups sit at the front of the queue.
                var directoriesInBackup = new Queue<string>(BackupRepository.GetDirectories().OrderBy(d => d));
                while (directoriesInBackup.Count > 25)
                {
                    try
                    {
                        var backupDirectory = directoriesInBackup.Dequeue();
                        BackupRepository.DeleteDirectory(backupDirectory);
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (System.IO.IOException)
                    {
                        // The failed folder has already been dequeued, so it is skipped but
                        // counted as removed; the loop still ends, and in that case more than 25
                        // folders stay on disk.
                        continue;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
        }

    }
}
