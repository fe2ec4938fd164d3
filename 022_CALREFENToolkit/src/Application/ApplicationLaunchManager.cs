/*
 * Starts and stops the external programs listed as launch items. The items come either from
 * launch.json in the app-data repository, read by ParseLaunchFile, or from the managed
 * applications passed in. LaunchApplications starts each usable item and records a handle for it
 * in _processes. CloseApplications later ends the ones marked CloseOnExit, and it does nothing
 * until LaunchApplications has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Serialization;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Application
{
    public class ApplicationLaunchManager
    {
        private const string LogCategory = "ApplicationLauncher";
        private const string LaunchFileName = "launch.json";

        private readonly IEventManager _eventManager;
        private readonly IDirectoryRepository _appDataRepository;
        private readonly IJobHandler _jobHandler;
        private readonly LaunchItemCollection _launchItems;
        /// <summary>
        /// Null until LaunchApplications runs. After that it maps each launched item to its handle,
        /// or to null when the item was skipped or failed.
        /// </summary>
        private IDictionary<LaunchItem, ApplicationHandle> _processes;


        public ApplicationLaunchManager(
            IEventManager eventManager, 
            IDirectoryRepository appDataRepository)
        {
            _eventManager = eventManager;
            _appDataRepository = appDataRepository;

            _jobHandler = Framework.Create<IApplicationPlatformSpecifics>().CreateJobHandler();

            // A missing file yields null, and a read or parse error is only logged, so in both
            // cases _launchItems stays null and LaunchApplications does nothing.
            try
            {
                // Load launch item file:
                _launchItems = ParseLaunchFile(_appDataRepository);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory, ex.Message);
            }
        }

        public ApplicationLaunchManager(
            ICollection<IManagedApplication> applications,
            IEventManager eventManager,
            IDirectoryRepository appDataRepository)
        {
            _eventManager = eventManager;
            _appDataRepository = appDataRepository;

            _jobHandler = Framework.Create<IApplicationPlatformSpecifics>().CreateJobHandler();

            _launchItems = new LaunchItemCollection(applications.Select(x => x.GetLaunchItem()));
        }


        /// <summary>
        /// Returns null after a warning when launch.json is absent; otherwise deserializes the
        /// whole file text.
        /// </summary>
        public static LaunchItemCollection ParseLaunchFile(IDirectoryRepository repository)
        {
            if (!repository.ExistsFile(LaunchFileName))
            {
                Logger.Warning(LogCategory, $"File '{Path.Combine(repository.GetPath(), LaunchFileName)}' could not be found.");
                return null;
            }

            using (var stream = repository.Read(LaunchFileName))
            {
                using (var reader = new StreamReader(stream))
                {
                    return JsonSerializer.Deserialize<LaunchItemCollection>(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Writes the serialized collection to launch.json, the file ParseLaunchFile reads.
        /// </summary>
        public static void CreateLaunchFile(IDirectoryRepository repository, LaunchItemCollection launchItems)
        {
            var itemString = JsonSerializer.Serialize<LaunchItemCollection>(launchItems);
            using (var stream =repository.Write(LaunchFileName))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(itemString);
                }
            }
        }


        public void LaunchApplications()
        {
            if (_launchItems == null) return;

            // Items lacking a Name or Path are dropped here, so they get no dictionary entry and
            // CloseApplications skips them.
            var items = _launchItems.Where(x => !string.IsNullOrEmpty(x.Name) && !string.IsNullOrEmpty(x.Path)).ToList();

            _processes = items.ToDictionary(x => x, LaunchApplication);
        }

        private ApplicationHandle LaunchApplication(LaunchItem item)
        {
            try
            {
                // Looks for running processes whose name equals the item's Name. If any exist and
                // RestartBehavior is not exactly "restart", the item is left alone and null is
                // returned. With "restart", every match is killed before a fresh start.
                var processes = System.Diagnostics.Process.GetProcessesByName(item.Name);
                if (processes.Any())
                {
                    if (item.RestartBehavior != "restart") return null;

                    foreach (var process in processes)
                    {
                        process.Kill();
                    }
                }

                var processHandle = new ApplicationHandle(_appDataRepository, item, _jobHandler);
                processHandle.Start();

                return processHandle;
            }
            catch (Exception e)
            {
                // A failure in the lookup, a kill or Start is logged and raised as an error system
                // event, and the item then maps to null.
                Logger.Error(e);
                _eventManager.FireSystemEvent(this, new SystemEvent(e.Message, LogLevel.Error));
            }

            return null;
        }


        public void CloseApplications()
        {
            if (_processes == null) return;

            // Runs over all loaded items in parallel. Each Close error is caught and logged per
            // item, so it does not stop the others.
            Parallel.ForEach(_launchItems, item =>
            {
                if (!item.CloseOnExit || !_processes.TryGetValue(item, out var handle) || handle.HasExited) return;

                try
                {
                    handle.Close();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }
    }
}
