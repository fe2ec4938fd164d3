/*
 * Holds the process started for one launch item. Start creates the process and, if the item's
 * CloseOnExit is set, registers its id with the job handler; Close ends it.
 */
using System;
using System.Diagnostics;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Application
{
    using Process = System.Diagnostics.Process;

    internal class ApplicationHandle
    {
        private readonly IDirectoryRepository _appDataRepository;
        private readonly LaunchItem _item;
        private readonly IJobHandler _jobHandler;
        private Process _process;

        /// <summary>
        /// Reports true while no process is held, so a handle that was never started counts as
        /// exited.
        /// </summary>
        public bool HasExited => _process?.HasExited ?? true;


        public ApplicationHandle(IDirectoryRepository appDataRepository, LaunchItem item, IJobHandler jobHandler)
        {
            _appDataRepository = appDataRepository;
            _item = item;
            _jobHandler = jobHandler;
        }

        public void Start()
        {
            _process = Process.Start(_item.GetProcessStartInfo(_appDataRepository));
            if (_process == null) throw new Exception($"Launch item '{_item.Name}' could not be started.");
            if (_item.CloseOnExit)
            {
                _jobHandler.AddProcess(_process.Id);
            }
        }

        public void Close()
        {
            // Kill runs only on a live process; Close then releases the Process object either way.
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
            _process?.Close();
        }
    }
}
