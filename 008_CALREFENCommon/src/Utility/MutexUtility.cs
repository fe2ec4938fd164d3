using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Locks a system configuration file for this application instance with a named mutex derived from its path,
    /// so every process on the machine that locks the same path contends for the same mutex. Framework.Create
    /// hands out a new instance on every call, so the held lock is kept once per process.
    /// </summary>
    public class MutexUtility : IMutexUtility
    {
        private static readonly object SyncRoot = new object();
        private static Mutex _lockedConfigFileMutex;
        private static string _lockedConfigFileName;

        public bool TryLockSystemConfiguration(string configFile)
        {
            // A null or missing file counts as success: there is nothing to lock.
            if (configFile == null || !File.Exists(configFile))
                return true;

            lock (SyncRoot)
            {
                if (_lockedConfigFileName == configFile)
                    return true;

                var mutex = CreateMutex(configFile, out var gotMutex);
                if (!gotMutex)
                {
                    mutex.Close();
                    return false;
                }

                // The previous lock is released only once the new one is held.
                UnlockLockedSystemConfiguration();
                _lockedConfigFileMutex = mutex;
                _lockedConfigFileName = configFile;
                return true;
            }
        }

        public bool IsAppSpecificSystemConfigurationLockedExternally(string configFile)
        {
            // Our own lock is not an external one.
            if (configFile == null || configFile == _lockedConfigFileName || !File.Exists(configFile))
                return false;

            CreateMutex(configFile, out var gotMutex).Close();
            return !gotMutex;
        }

        public void UnlockLockedSystemConfiguration()
        {
            lock (SyncRoot)
            {
                _lockedConfigFileMutex?.Close();
                _lockedConfigFileMutex = null;
                _lockedConfigFileName = null;
            }
        }

        private static Mutex CreateMutex(string configFile, out bool createdNew)
        {
            var name = $"Global\\{configFile.ToGuidHash()}";
            if (!OperatingSystem.IsWindows())
                return new Mutex(true, name, out createdNew);

            // The World SID with full control lets instances running under other accounts open the same mutex.
            var security = new MutexSecurity();
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
            return MutexAcl.Create(true, name, out createdNew, security);
        }
    }
}
