/*
 * Base class for composables with reference-counted initialization across a tree. Init runs under
 * a lock: it checks properties and links, lets every enabled descendant advertise to every other,
 * runs the pre-init hook, initializes children, and lets the post-init hook decide IsInitialized.
 * A failure rolls back the children that did succeed. Each successful Init increments InitCount
 * and each DeInit decrements it, with teardown only at zero; Dispose calls DeInit once.
 */
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Composables.StatusValues;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CALREFEN.Composables
{
    public abstract class InitializableComposableBase : SubscriptionComponentBase, IInitializableComposable
    {
        private bool _isInitialized;

        /// <summary>
        /// Holds the children that returned true from Init during the current call, so a failed
        /// Init undoes only those.
        /// </summary>
        private readonly List<IInitializable> _succeededChildren = new List<IInitializable>();

        protected InitializableComposableBase()
        {
            IsInitialized = false;
            IsEnabled = true;
        }

        /// <summary>
        /// Subclasses return false to keep Init and DeInit from touching children.
        /// </summary>
        protected virtual bool InitSubComponents => true;

        protected int InitCount { get; set; }

        /// <summary>
        /// Initialization is completed
        /// </summary>
        [StatusValueProperty("IsInitialized", StatusValueClass.Condition, StatusValueScope.Device)]
        public virtual bool IsInitialized
        {
            get { return _isInitialized; }
            protected set
            {
                _isInitialized = value;
                // Raises the status notification on every assignment, including the one in the
                // constructor and assignments that keep the same value.
                OnStatusValuePropertyChanged(value, "IsInitialized");
            }
        }

        /// <summary>
        /// Whether the component takes part in initialization.
        /// </summary>
        public virtual bool IsEnabled { get; set; }

        protected bool DoInitSubcomponents()
        {
            if (GetChildComponents() == null || GetChildComponents().Count == 0)
            {
                return true;
            }

            bool result = true;
            // All children are initialized even after one fails; children that are not
            // IInitializable are skipped.
            foreach (IComposable composable in GetChildComponents())
            {
                var initializable = composable as IInitializable;
                if (initializable != null)
                {
                    if (!initializable.Init())
                    {
                        result = false;
                    }
                    else
                    {
                        _succeededChildren.Add(initializable);
                    }
                }

            }
            return result;
        }

        private void DeInitSubcomponents()
        {
            if (GetChildComponents() == null)
            {
                return;
            }

            // Every IInitializable child is deinitialized, not only those that succeeded.
            foreach (IComposable composable in GetChildComponents())
            {
                var initializable = composable as IInitializable;
                if (initializable != null)
                {
                    initializable.DeInit();
                }
            }
        }

        private readonly object _initializationLock = new object();

        /// <summary>
        ///     Override this if you need to add pre-init methods...
        /// </summary>
        public abstract void PreSubcomponentsInit();

        public virtual bool Init()
        {
            lock (_initializationLock)
            {
                // A disabled component reports success without checking or initializing anything.
                if (!IsEnabled)
                {
                    return true;
                }

                ((IComposable)this).CheckPropertiesAndLinks();

                PerformAdvertiseAndCheckRecursive();

                // The pre-init hook runs only while not yet initialized; later calls only re-run
                // the children and increase InitCount.
                if (!_isInitialized)
                {
                    PreSubcomponentsInit();
                }

                bool result;
                _succeededChildren.Clear();

                try
                {
                    //Init subcomponents
                    result = true;
                    if (InitSubComponents)
                    {
                        // When already initialized, a child failure does not change the return
                        // value, because only _isInitialized is returned.
                        result = DoInitSubcomponents();
                    }

                    if (result)
                    {
                        //Init yourself
                        if (!_isInitialized)
                        {
                            IsInitialized = PostSubcomponentsInit();
                        }
                    }
                }
                finally
                {
                    // The finally block also runs when a hook or child throws, so rollback and
                    // InitializationComplete happen before the exception propagates.
                    if (_isInitialized)
                    {
                        // Counts each successful call, including repeats on an already initialized
                        // component, so DeInit must be called once per success.
                        InitCount++;
                    }
                    else
                    {
                        RollBackFailedInit();
                    }

                    InitializationComplete(_isInitialized);
                }

                return _isInitialized;
            }
        }

        private void RollBackFailedInit()
        {
            try
            {
                // Errors from the pre-deinit hook are logged and do not stop the successful
                // children from being deinitialized.
                PreSubcomponentsDeInit();
            }
            catch (Exception ex)
            {
                Logger.Information(string.Format("Error in deinitializing {0} : {1}", Name, ex), false);
            }

            foreach (IInitializable initializable in _succeededChildren)
            {
                initializable.DeInit();
            }
            _succeededChildren.Clear();
        }

        /// <summary>
        ///     Override this if you need to add post-init methods...
        /// </summary>
        public abstract bool PostSubcomponentsInit();

        protected virtual void InitializationComplete(bool result)
        {
        }

        private void PerformAdvertiseAndCheckRecursive()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Every pair is visited, including each component paired with itself, so n enabled
            // descendants give n×n AdvertiseAndCheck calls.
            var composables = GetAllEnabledChildComponents();

            foreach (IComposable subComponent in composables)
            {
                // Now this subcomponent advertises itself to all other components, offering their ComposableProperties.
                foreach (IComposable possibleClient in composables)
                {
                    if (subComponent != null)
                    {
                        subComponent.AdvertiseAndCheck(possibleClient);
                    }
                }
            }

            stopWatch.Stop();
        }

        /// <summary>
        ///     Override this if you need to add pre-deinit methods...
        /// </summary>
        public abstract void PreSubcomponentsDeInit();

        public virtual bool DeInit()
        {
            if (_initializationLock == null)
            {
                return false;
            }

            lock (_initializationLock)
            {
                // Example: after two successful Init calls, InitCount is 2. The first DeInit makes
                // it 1 and returns false; the second makes it 0, runs the pre-deinit hook, clears
                // IsInitialized and returns true.
                if (_isInitialized)
                {
                    InitCount--;
                    if (InitCount <= 0)
                    {
                        try
                        {
                            PreSubcomponentsDeInit();
                        }
                        catch (Exception ex)
                        {
                            Logger.Information(string.Format("Error in deinitializing {0} : {1}", Name, ex), false);
                        }

                        IsInitialized = false;
                        InitCount = 0;
                    }
                }


                // Children are deinitialized on every call, matching the per-call Init of
                // children.
                if (InitSubComponents)
                {
                    DeInitSubcomponents();
                }

                return !_isInitialized;
            }
        }

        public virtual void RemoveHardwareSpecificData()
        {

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only explicit disposal deinitializes, and any DeInit exception is swallowed; that
            // single DeInit lowers InitCount by one only.
            if (!disposing)
            {
                return;
            }

            try
            {
                DeInit();
            }
            catch
            {
            }
        }
    }
}
