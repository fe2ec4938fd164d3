/*
 * Plugs WPF behavior into the UI-independent ViewModelApplicationAdapter by assigning its
 * delegates to private implementations here when Initialize runs. Shutdown is reported when there
 * is no Application or dispatcher, or when dispatcher shutdown has begun. Queued actions are
 * dropped without an Application.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Microsoft.Win32;
using CALREFEN.Common.Reflection;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF
{
	public static class WPFViewModelApplicationAdapter
	{
		private static long _enableCollectionSynchronizationCount;

		public static void Initialize()
		{
			ViewModelApplicationAdapter.IsShuttingdown = IsShuttingdown;
			ViewModelApplicationAdapter.CheckAccess = CheckAccess;
			ViewModelApplicationAdapter.BeginInvoke = BeginInvoke;
			ViewModelApplicationAdapter.EnableCollectionSynchronization = EnableCollectionSynchronization;
		}

		private static bool IsShuttingdown()
		{
			if (Application.Current == null || Application.Current.Dispatcher == null || Application.Current.Dispatcher.HasShutdownStarted)
			{
				return true;
			}
			return false;
		}

		private static bool CheckAccess(object value)
		{
			// Values that are not DispatcherObjects have no thread affinity, so they count as
			// accessible from any thread.
			return (value is not DispatcherObject dispatcherObject) || dispatcherObject.CheckAccess();
		}

		private static void BeginInvoke(Action action)
		{
			Application.Current?.Dispatcher?.BeginInvoke(action);
		}

		private static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
		{
			// Synchronization is enabled on the application thread: inline if the caller is
			// already there, otherwise queued without waiting.
			ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
			{
				BindingOperations.EnableCollectionSynchronization(collection, lockObject);

				// The counter only advances inside this callback; the 1000th, 2000th, and so on
				// call also schedules a binding cleanup, while every other call only enables
				// synchronization.
				if (++_enableCollectionSynchronizationCount % 1000 == 0)
				{
					try
					{
						// For complicated reasons, it's useful to remove inactive bindings on a regular interval, but WPF doesn't always do this in time.
						var assembly = typeof(OpenFileDialog).Assembly;
						// Reaches the internal binding engine by reflection; any failure, such as
						// a missing type or member, is swallowed so that enabling synchronization
						// still succeeds.
						var dataBindEngine = ReflectionHelper.GetStaticPropertyValue(assembly.GetType("MS.Internal.Data.DataBindEngine"), "CurrentDataBindEngine");
						ReflectionHelper.InvokeMethod(dataBindEngine, "ScheduleCleanup");
					}
					catch
					{
					}
				}
			});
		}
	}
}
