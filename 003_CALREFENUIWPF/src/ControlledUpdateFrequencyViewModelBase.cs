/*
 * Throttles PropertyChanged notifications for view models by queuing them and delivering them from
 * one shared background loop. OnPropertyChangedFrequencyLimited adds a notification to a static
 * set and starts the loop on first use. On each tick the loop takes the notifications due for the
 * current frame, removes them and raises them outside the lock. The set, the frame counter and the
 * loop are static, so all derived view models share one delivery schedule.
 */
using CALREFEN.UI.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.UI.WPF
{
    using Math = System.Math;

    public abstract class ControlledUpdateFrequencyViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Ticks per second of the delivery loop. Each notification's frequency is divided into
        /// this value.
        /// </summary>
        private static uint _maxPropertyChangedNotificationDeliveryFrequency = 60; // defaults to maximum 60 Hz

        private static readonly HashSet<PropertyChangedNotification> UndeliveredPropertyChangedNotifications =
           new HashSet<PropertyChangedNotification>();
        private static Task _propertyNotificationDeliveryTask;
        private static uint _propertyChangedNotificationsDeliveryFrame;

        protected virtual void OnPropertyChangedFrequencyLimited([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, uint frequency = uint.MaxValue)
        {
            lock (UndeliveredPropertyChangedNotifications)
            {
                StartPropertyNotificationDeliveryThread();
                // The set compares only view model and property name. A repeat arriving while one
                // is still pending is dropped, and the pending one keeps its original frequency.
                UndeliveredPropertyChangedNotifications.Add(new PropertyChangedNotification(this, propertyName,
                    frequency));
            }
        }

        private static void PropertyChangedNotificationsDeliveryTimerElapsed()
        {
            var toUpdate = new List<PropertyChangedNotification>();

            // A notification is due when the frame number is a multiple of Max(1, MaxFrequency /
            // Frequency). At 60 Hz with Frequency 20, 60/20 = 3, so it goes out at the next
            // multiple-of-3 frame, at most three ticks later. The default uint.MaxValue gives 0,
            // raised to 1, so it goes out on the next tick.
            lock (UndeliveredPropertyChangedNotifications)
            {
                //add all viewmodels that need to be updated with this cycle time
                toUpdate.AddRange((from notification in UndeliveredPropertyChangedNotifications
                    where _propertyChangedNotificationsDeliveryFrame %
                        Math.Max(1,
                            MaxPropertyChangedNotificationDeliveryFrequency / notification.Frequency) == 0
                    select notification).ToList());

                //remove from list of items to be updated
                foreach (var notification in toUpdate)
                {
                    UndeliveredPropertyChangedNotifications.Remove(notification);
                }

                // Advanced once per tick whether or not anything was delivered. As a uint it wraps
                // to 0 after uint.MaxValue ticks.
                _propertyChangedNotificationsDeliveryFrame++;
            }

            //raise changed notification outside lock contextto not get dead locks with dependency property system
            foreach (var notification in toUpdate)
            {
                try
                {
                    notification.ViewModel.OnPropertyChanged(notification.PropertyName);
                }
                catch (Exception exception) when (!(exception is ThreadAbortException))
                {
                    // A failing handler must not stop delivery of the other notifications.
                    System.Diagnostics.Debug.WriteLine(exception);
                }
            }
        }

        public static uint MaxPropertyChangedNotificationDeliveryFrequency
        {
            get { return _maxPropertyChangedNotificationDeliveryFrequency; }
            set { _maxPropertyChangedNotificationDeliveryFrequency = value; }
        }

        /// <summary>
        /// Sleep between ticks in milliseconds: 1000 / 60 = 16 ms by integer division. The Max
        /// keeps the sleep at least 1 ms for rates above 1000 Hz.
        /// </summary>
        private static uint TickTime => Math.Max(1, 1000 / MaxPropertyChangedNotificationDeliveryFrequency);

        public static void StartPropertyNotificationDeliveryThread()
        {
            lock (UndeliveredPropertyChangedNotifications)
            {
                // The task is created once and never cleared. Every later call, made on each
                // throttled notification, returns here.
                if (_propertyNotificationDeliveryTask != null)
                {
                    return;
                }

                _propertyNotificationDeliveryTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Loops for the life of the process. LongRunning asks the scheduler for a
                        // dedicated thread instead of a pool thread.
                        while (true)
                        {
                            PropertyChangedNotificationsDeliveryTimerElapsed();
                            Thread.Sleep((int)TickTime);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        private class PropertyChangedNotification : IEquatable<PropertyChangedNotification>
        {
            public PropertyChangedNotification(ControlledUpdateFrequencyViewModelBase viewModel, string propertyName,
                                               uint frequency)
            {
                if (viewModel == null) { throw new ArgumentNullException(nameof(viewModel)); }
                if (propertyName == null) { throw new ArgumentNullException(nameof(propertyName)); }

                ViewModel = viewModel;
                PropertyName = propertyName;
                Frequency = frequency;
            }

            public ControlledUpdateFrequencyViewModelBase ViewModel { get; private set; }
            public string PropertyName { get; private set; }
            public uint Frequency { get; private set; }

            public override bool Equals(object obj)
            {
                return obj is PropertyChangedNotification && Equals((PropertyChangedNotification)obj);
            }

            public override int GetHashCode()
            {
                return ViewModel.GetHashCode() ^ PropertyName.GetHashCode();
            }

            /// <summary>
            /// Frequency is left out of equality and hashing, so each view model and property pair
            /// holds at most one slot in the pending set.
            /// </summary>
            public bool Equals(PropertyChangedNotification other)
            {
                return other != null && ViewModel == other.ViewModel && PropertyName == other.PropertyName;
            }
        }
    }
}
