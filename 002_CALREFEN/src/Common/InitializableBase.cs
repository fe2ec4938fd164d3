/*
 * Reference-counts initialization under a lock: the first successful Init runs OnInit, later calls
 * only raise the count, and OnDeinit runs when DeInit brings the count back to zero. While
 * IsEnabled is false both calls return true and touch neither the count nor the hooks.
 */
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Common
{
    public abstract class InitializableBase : IInitializable, IIsInitialized
    {
        readonly object _initLock;

        int _initCount;

        protected abstract bool OnInit();
        protected abstract void OnDeinit();

        protected InitializableBase()
        {
            _initLock = new object();
            _initCount = 0;
            this.IsEnabled = true;
        }

        #region IIsInitialized implementation

        public bool IsEnabled { get; set; }

        public bool IsInitialized
        {
            get { return _initCount > 0; }
        }

        public bool Init()
        {
            lock (_initLock)
            {
                if (!this.IsEnabled)
                    return true;

                if (!this.IsInitialized)
                {
                    try
                    {
                        // The count rises only when OnInit reports success, so a false result
                        // leaves the object uninitialized and Init returns false; an exception is
                        // logged and rethrown with the count unchanged.
                        if (this.OnInit())
                        {
                            _initCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        throw;
                    }
                }
                else
                {
                    _initCount++;
                }

                return this.IsInitialized;
            }
        }

        public bool DeInit()
        {
            lock (_initLock)
            {
                if (!this.IsEnabled)
                    return true;

                if (this.IsInitialized)
                {
                    _initCount--;

                    // Example: after two Init calls the count is 2; the first DeInit leaves 1 and
                    // returns false, the second reaches 0, runs OnDeinit and returns true.
                    if (_initCount <= 0)
                    {
                        try
                        {
                            this.OnDeinit();
                        }
                        catch (Exception ex)
                        {
                            // Teardown failures are logged and swallowed, and the count is still
                            // reset, so the next Init runs OnInit again.
                            Logger.Information(ex);
                        }
                        _initCount = 0;
                    }
                }
                return !this.IsInitialized;
            }
        }

        #endregion
    }
}
