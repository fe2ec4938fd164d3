/*
 * Presents one object for diagnostic cases and system event history. Diagnostic calls go straight
 * to the provider passed to the constructor. Event queries and acknowledgements go to the
 * IEventHistory obtained from ServiceLocator. The constructor also subscribes to the history's
 * added, removed and acknowledged events and re-raises each through the same-named public event
 * with the original sender and args.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Interface;

namespace CALREFEN.Toolkit
{
	public class InformationProvider : IInformationProvider, ISystemInformationProvider, IDiagnosticCaseProvider
	{
		private readonly IDiagnosticCaseProvider _diagnosticCaseProvider;
		private readonly IEventHistory _eventHistory;

		public InformationProvider(IDiagnosticCaseProvider diagnosticCaseProvider)
		{
			// Stored without a null check, so a null provider fails only when a diagnostic method
			// is first called.
			_diagnosticCaseProvider = diagnosticCaseProvider;
			// IEventHistory must already be registered with ServiceLocator when this constructor
			// runs, because its events are subscribed immediately after.
			_eventHistory = ServiceLocator.Get<IEventHistory>();
			_eventHistory.SystemEventAdded += OnSystemEventAdded;
			_eventHistory.SystemEventRemoved += OnSystemEventRemoved;
			_eventHistory.SystemEventAcknowledged += OnSystemEventAcknowledged;
		}

		#region IDiagnosticCaseProvider Members

		public DiagnosticCaseCollection GetSystemSummaryEntries()
		{
			return _diagnosticCaseProvider.GetSystemSummaryEntries();
		}

		public DiagnosticCaseCollection GetSystemSelfTestEntries()
		{
			return _diagnosticCaseProvider.GetSystemSelfTestEntries();
		}

		public DiagnosticCase GetDiagnosticCase(Guid id)
		{
			return _diagnosticCaseProvider.GetDiagnosticCase(id);
		}

		public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
		{
			return _diagnosticCaseProvider.GetDiagnosticCasePersistentData(id);
		}

		public void RunDiagnosticCase(Guid id)
		{
			_diagnosticCaseProvider.RunDiagnosticCase(id);
		}

		public void StopDiagnosticCase(Guid id)
		{
			_diagnosticCaseProvider.StopDiagnosticCase(id);
		}

		#endregion

		#region ISystemInformationProvider Members

		public string[] GetRecentEvents()
		{
			return _eventHistory.GetRecentEvents();
		}

		public SystemEventCollection GetUnacknowledgedSystemEvents()
		{
			return _eventHistory.GetUnacknowledgedSystemEvents();
		}

		public SystemEventCollection GetSystemEvents()
		{
			return _eventHistory.GetSystemEvents();
		}

		public void AcknowledgeSystemEvent(Guid systemEventId, string acknowledgeInfo)
		{
			_eventHistory.AcknowledgeSystemEvent(systemEventId, acknowledgeInfo);
		}

		public void AcknowledgeSystemEvents(Guid[] systemEventIDs, string acknowledgeInfo)
		{
			_eventHistory.AcknowledgeSystemEvents(systemEventIDs, acknowledgeInfo);
		}

		public event SystemEventHandler SystemEventAdded;
		public event SystemEventHandler SystemEventRemoved;
		public event SystemEventHandler SystemEventAcknowledged;

		private void OnSystemEventAdded(object sender, SystemEventArgs args)
		{
			// Copying the delegate to a local before the null check means a handler removed on
			// another thread between the check and the call cannot cause a null invocation.
			var handler = SystemEventAdded;
			if (handler != null)
			{
				handler(sender, args);
			}
		}

		private void OnSystemEventRemoved(object sender, SystemEventArgs args)
		{
			var handler = SystemEventRemoved;
			if (handler != null)
			{
				handler(sender, args);
			}
		}

		private void OnSystemEventAcknowledged(object sender, SystemEventArgs args)
		{
			var handler = SystemEventAcknowledged;
			if (handler != null)
			{
				handler(sender, args);
			}
		}
		#endregion
	}
}
