/*
 * Reports a process controller's current product and running state as a diagnostic case. The
 * constructor creates the case, titled with the controller's name, and hands it to the base class.
 * UpdateOnGet refreshes the case's state, timestamp, product and running flag from the controller.
 * GetPersistentDataInternal turns the stored product and running values into a two-line text file.
 */
using System;
using System.Threading;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;
using CALREFEN.Interface;

namespace CALREFEN.Toolkit.Process
{
    #region ProcessControllerDiagnosticCaseProvider

    /// <summary>
    /// Provides information for the MeasurementSystemInfo diagnostic case
    /// </summary>
    /// <remarks>
    /// Each IProcessController instance should create an instance of this class in the constructor.
    /// </remarks>
    internal class ProcessControllerDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
    {
        private readonly IProcessController _processController;

        public ProcessControllerDiagnosticCaseProvider(IProcessController processController)
            : base(new MeasurementSystemInfoDiagnosticCase { Header = processController.Name, Id = Guid.NewGuid(), TimeStamp = CalrefenDateTime.UtcNow })
        {
            _processController = processController;
        }

        protected override NamedByteDataCollection GetPersistentDataInternal()
        {
            MeasurementSystemInfoDiagnosticCase diagnosticCase = (MeasurementSystemInfoDiagnosticCase)DiagnosticCase;

            NamedByteDataCollection namedByteDataCollection = new NamedByteDataCollection();
            // Reads the values UpdateOnGet last stored on the case, not the controller directly; a
            // null CurrentProduct concatenates as empty text, giving "Current Product : ".
            namedByteDataCollection.Add(DiagnosticCaseProviderUtils.CreateTextFile("MeasurementSystemInformation.txt",
                new string[] { "Current Product : " + diagnosticCase.CurrentProduct, string.Format("Is Running      : {0}", diagnosticCase.IsRunning) }));

            return namedByteDataCollection;
        }

        protected override void RunInternal(CancellationToken cancellationToken)
        {
        }

        protected override void UpdateOnGet()
        {
            MeasurementSystemInfoDiagnosticCase diagnosticCase = (MeasurementSystemInfoDiagnosticCase)DiagnosticCase;
            // State is set to Ok on every refresh; nothing in this method can set another state.
            diagnosticCase.State = DiagnosticCaseState.Ok;
            diagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;

            // With no product description the product becomes null instead of throwing.
            diagnosticCase.CurrentProduct = _processController.ProductDescription != null 
                ? _processController.ProductDescription.Name : null;

            diagnosticCase.IsRunning = _processController.IsRunning;
        }
    }

    #endregion
}
