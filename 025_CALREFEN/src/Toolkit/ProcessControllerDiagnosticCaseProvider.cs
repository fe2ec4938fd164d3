/*
 * Fills a measurement-system diagnostic case with a passed state, a UTC timestamp, and the process
 * controller's current product name and running flag. GetPersistentDataInternal then writes those
 * two values into a text file.
 */
namespace CALREFEN.Toolkit
{
    internal class ProcessControllerDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
    {
        #region Fields (C#)

        private readonly CALREFEN.Toolkit.Process.IProcessController _processController;

        #endregion

        #region Methods (C#)

        protected override CALREFEN.Common.Data.NamedByteDataCollection GetPersistentDataInternal()
        {
            var dc = (MeasurementSystemInfoDiagnosticCase)this.DiagnosticCase;
            var producedData = new CALREFEN.Common.Data.NamedByteDataCollection();
            // Produces one text file with a "Current Product" line and an "Is Running" line, read
            // from the case that UpdateOnGet filled in.
            producedData.Add(DiagnosticCaseProviderUtils.CreateTextFile("MeasurementSystemInformation.txt", new[] {
                            $"Current Product : {dc.CurrentProduct}",
                            $"Is Running      : {dc.IsRunning}" }));

            return producedData;
        }

        protected override void RunInternal(System.Threading.CancellationToken cancellationToken)
        {
            return;
        }

        protected override void UpdateOnGet()
        {
            MeasurementSystemInfoDiagnosticCase measurementSystemInfo = (MeasurementSystemInfoDiagnosticCase)this.DiagnosticCase;
            measurementSystemInfo.State = DiagnosticCaseState.Passed;
            measurementSystemInfo.TimeStamp = System.DateTime.UtcNow;
            // Null-conditional access leaves CurrentProduct null when no product description is
            // set.
            measurementSystemInfo.CurrentProduct = _processController.ProductDescription?.Name;
            measurementSystemInfo.IsRunning = _processController.IsRunning;
        }
        #endregion
    }
}
