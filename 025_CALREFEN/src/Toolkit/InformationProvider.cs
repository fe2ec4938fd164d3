/*
 * Puts diagnostic case queries and commands, and system event queries and acknowledgements, behind
 * one IInformationProvider. Diagnostic calls go to the provider passed to the constructor. Event
 * calls go to the IEventHistory taken from the service locator. The constructor subscribes to the
 * history's added, removed and acknowledged events and raises each one again from here, so clients
 * need only this object.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.WCF;
using CALREFEN.Toolkit.Http;
using CALREFEN.Toolkit.Interface;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace CALREFEN.Toolkit
{
    public class InformationProvider :
        IInformationProvider
    {
        private readonly IDiagnosticCaseProvider _diagnosticCaseProvider;
        private readonly IEventHistory _eventHistory;

        public InformationProvider(IDiagnosticCaseProvider diagnosticCaseProvider)
        {
            _diagnosticCaseProvider = diagnosticCaseProvider;
            // An IEventHistory must be available from the service locator before construction,
            // because the next lines attach handlers to it right away.
            _eventHistory = Common.ServiceLocator.Get<IEventHistory>();
            _eventHistory.SystemEventAdded += OnSystemEventAdded;
            _eventHistory.SystemEventRemoved += OnSystemEventRemoved;
            _eventHistory.SystemEventAcknowledged += OnSystemEventAcknowledged;
        }

        public DiagnosticCaseCollection GetSystemSummaryEntries()
        {
            return _diagnosticCaseProvider.GetSystemSummaryEntries();
        }

        public DiagnosticCaseCollection GetSystemSelfTestEntries()
        {
            return _diagnosticCaseProvider.GetSystemSelfTestEntries();
        }

        /// <summary>
        /// Looks up the case by id only through the diagnostic case provider; this class does no
        /// checking of its own.
        /// </summary>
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

        /// <summary>
        /// The id array and the info text go to the history unchanged; acknowledging several events
        /// at once goes through the history's batch call, not a loop here.
        /// </summary>
        public void AcknowledgeSystemEvents(Guid[] systemEventIDs, string acknowledgeInfo)
        {   
            _eventHistory.AcknowledgeSystemEvents(systemEventIDs, acknowledgeInfo);
        }

        public event SystemEventHandler SystemEventAdded;
        public event SystemEventHandler SystemEventRemoved;
        public event SystemEventHandler SystemEventAcknowledged;

        /// <summary>
        /// Passes the history's sender on unchanged, so handlers see the original sender and not
        /// this provider.
        /// </summary>
        private void OnSystemEventAdded(object sender, SystemEventArgs args)
        {
            SystemEventAdded?.Invoke(sender, args);
        }
        private void OnSystemEventRemoved(object sender, SystemEventArgs args)
        {
            SystemEventRemoved?.Invoke(sender, args);
        }
        private void OnSystemEventAcknowledged(object sender, SystemEventArgs args)
        {
            SystemEventAcknowledged?.Invoke(sender, args);
        }

    }
}
