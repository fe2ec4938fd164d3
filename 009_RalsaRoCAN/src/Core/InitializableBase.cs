/*
 * Counts Init and Deinit calls for derived components: OnInit is called only while the count is
 * zero, and OnDeinit only when a Deinit brings the count back to zero. Every check and change of
 * the count happens under one lock, so concurrent callers see a consistent state. A disabled
 * instance skips both hooks and reports success. An exception from OnInit is logged and rethrown,
 * while one from OnDeinit is logged and swallowed.
 */
using CALREFEN.Common.Logging;
using System;

namespace RalsaRo.CAN.Core
{
    public abstract class InitializableBase : IInitializable, IIsInitialized
    {
        #region Private fields

        private readonly object _initLock;
        /// <summary>
        /// Number of outstanding successful Init calls; IsInitialized is simply this count being
        /// above zero.
        /// </summary>
        private int _initCount;

        #endregion

        #region Methods

        protected abstract bool OnInit();

        protected abstract void OnDeinit();

        #endregion

        #region Constructor

        protected InitializableBase()
        {
            _initLock = new object();
            _initCount = 0;
            IsEnabled = true;
        }

        #endregion

        #region IInitializable

        public bool IsEnabled { get; set; }

        public bool IsInitialized
        {
            get { return _initCount > 0; }
        }

        public bool Init()
        {
            lock (_initLock)
            {
                // When disabled, the hook is skipped and the count stays as it was, so
                // IsInitialized does not change.
                if (!IsEnabled)
                {
                    return true;
                }

                if (!IsInitialized)
                {
                    try
                    {
                        if (OnInit())
                        {
                            // The count rises only when OnInit reports success; a false result
                            // leaves it at zero, and Init returns false.
                            ++_initCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("INIT", string.Format("Initalization of type {0} failed with exception: {1}", GetType(), ex.Message));
                        // The exception leaves before the increment, so the count stays at zero.
                        throw;
                    }
                }
                else
                {
                    // Already initialized, so only the extra caller is counted; e.g. two Init
                    // calls need two Deinit calls before OnDeinit runs.
                    ++_initCount;
                }

                return IsInitialized;
            }
        }

        public bool Deinit()
        {
            lock (_initLock)
            {
                if (!IsEnabled)
                {
                    return true;
                }

                if (IsInitialized)
                {
                    --_initCount;

                    if(_initCount <= 0)
                    {
                        try
                        {
                            OnDeinit();
                        }
                        catch (Exception ex)
                        {
                            Logger.Information("INIT", string.Format("Deinitalization of type {0} failed with exception: {1}", GetType(), ex), false);
                        }

                        // Reset even when OnDeinit threw, so the component reports itself
                        // deinitialized either way.
                        _initCount = 0;
                    }
                }

                return !IsInitialized;
            }
        }

        #endregion
    }
}
