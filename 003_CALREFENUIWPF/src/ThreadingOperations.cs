/*
 * Routes an action to a thread: inline, on a thread-pool task, or onto the WPF application's
 * dispatcher thread, either waiting for it or just queuing it. Each app-thread helper runs the
 * action inline when there is no current Application or the caller is already on its dispatcher
 * thread, so no dispatcher round trip is made. The BeginInvoke helpers return the queued
 * DispatcherOperation, or null when there is no Application, so callers must handle null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF
{
	public static class ThreadingOperations
	{
		public static void Execute(Action action, ThreadedExecutionMode executionMode)
		{
			// Any mode value not listed here falls through, and the action is not run.
			switch (executionMode)
			{
				case ThreadedExecutionMode.ExecuteInCurrentThread:
					action();
					break;
				case ThreadedExecutionMode.ExecuteInNewThread:
					// Fire-and-forget: the Task is discarded, so exceptions from the action are
					// not observed here.
					Task.Run(action);
					break;
				case ThreadedExecutionMode.ExecuteOrInvokeInAppThread:
					ExecuteOrInvokeInAppThread(action);
					break;
				case ThreadedExecutionMode.ExecuteOrBeginInvokeInAppThread:
					ExecuteOrBeginInvokeInAppThread(action);
					break;
			}
		}

		/// <summary>
		/// Executes an action in the applications execution thread.
		/// </summary>
		public static void ExecuteOrInvokeInAppThread(Action action)
		{
			if (Application.Current == null || Application.Current.Dispatcher.Thread == Thread.CurrentThread)
			{
				action();
			}
			else
			{
				// Invoke blocks the caller until the dispatcher has run the action.
				Application.Current.Dispatcher.Invoke(action);
			}
		}

		public static void ExecuteOrInvokeInDispatcherThread(Action action)
		{
			var currentDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
			if (currentDispatcher == null || Dispatcher.CurrentDispatcher.Thread == Thread.CurrentThread)
			{
				action();
			}
			else
			{
				currentDispatcher.Invoke(action);
			}
		}

		public static void ExecuteOrBeginInvokeInAppThread(Action action)
		{
				if (Application.Current == null || Application.Current.Dispatcher.Thread == Thread.CurrentThread)
				{
						action();
				}
				else
				{
						// Queued only; the caller returns before the action runs.
						Application.Current.Dispatcher.BeginInvoke(action);
				}
		}

		public static DispatcherOperation BeginInvokeInAppThread(Action action)
		{
				if (Application.Current == null)
				{
						return null;
				}
				else
				{
						return Application.Current.Dispatcher.BeginInvoke(action);
				}
		}

		public static DispatcherOperation BeginInvokeInAppThread(Action action, DispatcherPriority priority)
		{
				if (Application.Current == null)
				{
						return null;
				}
				else
				{
						return Application.Current.Dispatcher.BeginInvoke(priority, action);
				}
		}
	}
}
