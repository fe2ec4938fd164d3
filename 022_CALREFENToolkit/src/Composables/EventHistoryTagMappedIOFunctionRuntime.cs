/*
 * Mirrors unacknowledged system events into six output tags: counts of errors, warnings and
 * information events, plus the message of the last one of each kind. RegisterTags declares the
 * tags under a common base path. SubscribeToEvents looks up the event history service and hooks
 * its change events. Every added, removed or acknowledged event then rewrites all six tags from a
 * fresh query.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Composables
{
	public class EventHistoryTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase
	{
		public const string BaseName = "EventHistory";
		public const string UnacknowledgedErrorCountTagName = "UnacknowledgedErrorCount";
		public const string UnacknowledgedWarningCountTagName = "UnacknowledgedWarningCount";
		public const string UnacknowledgedInformationCountTagName = "UnacknowledgedInformationCount";
		public const string LastUnacknowledgedErrorTagName = "LastUnacknowledgedError";
		public const string LastUnacknowledgedWarningTagName = "LastUnacknowledgedWarning";
		public const string LastUnacknowledgedInformationTagName = "LastUnacknowledgedInformation";

		IEventHistory _eventHistory;

		public EventHistoryTagMappedIOFunctionRuntime (EventHistoryTagMappedIOFunction function)
		{
			Function = function;
		}

		public EventHistoryTagMappedIOFunction Function { get; }

		protected override void RegisterTags ()
		{
			// Set before registering so all six tags share the "EventHistory" prefix.
			BasePath = new [] { BaseName };
			// The function's matching flag is passed with each tag.
			RegisterOutputTag<uint> (UnacknowledgedErrorCountTagName, Function.UnacknowledgedErrorCountEnabled);
			RegisterOutputTag<uint> (UnacknowledgedWarningCountTagName, Function.UnacknowledgedWarningCountEnabled);
			RegisterOutputTag<uint> (UnacknowledgedInformationCountTagName, Function.UnacknowledgedInformationCountEnabled);
			RegisterOutputTag<string> (LastUnacknowledgedErrorTagName, Function.LastUnacknowledgedErrorEnabled);
			RegisterOutputTag<string> (LastUnacknowledgedWarningTagName, Function.LastUnacknowledgedWarningEnabled);
			RegisterOutputTag<string> (LastUnacknowledgedInformationTagName, Function.LastUnacknowledgedInformationEnabled);
		}

		protected override void SubscribeToEvents ()
		{
			_eventHistory = ServiceLocator.Get<IEventHistory> ();
			_eventHistory.SystemEventAdded += EventHistory_Changed;
			_eventHistory.SystemEventRemoved += EventHistory_Changed;
			_eventHistory.SystemEventAcknowledged += EventHistory_Changed;
			// Writes once immediately so the tags reflect existing events before the first change
			// event arrives.
			WriteHistory ();
		}

		protected override void UnsubscribeFromEvents ()
		{
			// The null check and reset let this run safely when subscription never happened or
			// when called twice.
			if (_eventHistory != null) {
				_eventHistory.SystemEventAdded -= EventHistory_Changed;
				_eventHistory.SystemEventRemoved -= EventHistory_Changed;
				_eventHistory.SystemEventAcknowledged -= EventHistory_Changed;
				_eventHistory = null;
			}
		}

		private void EventHistory_Changed (object sender, SystemEventArgs args)
		{
			WriteHistory ();
		}
		
		private void WriteHistory ()
		{
			var events = _eventHistory?.GetUnacknowledgedSystemEvents ();
			// Without a service or result, the tags keep whatever they last held.
			if (events == null) {
				return;
			}

			// Example: events Error "a", Warning "b", Error "c" give error count 2, warning 1,
			// information 0, last error "c", and null for last information.
			WriteTag (UnacknowledgedErrorCountTagName, (uint)events.Count (x => x.Type == LogLevel.Error));
			WriteTag (UnacknowledgedWarningCountTagName, (uint)events.Count (x => x.Type == LogLevel.Warning));
			WriteTag (UnacknowledgedInformationCountTagName, (uint)events.Count (x => x.Type == LogLevel.Information));
			WriteTag (LastUnacknowledgedErrorTagName, events.LastOrDefault (x => x.Type == LogLevel.Error)?.Message);
			WriteTag (LastUnacknowledgedWarningTagName, events.LastOrDefault (x => x.Type == LogLevel.Warning)?.Message);
			WriteTag (LastUnacknowledgedInformationTagName, events.LastOrDefault (x => x.Type == LogLevel.Information)?.Message);
		}
	}
}
