/*
 * Checks two serial numbers, one read from the package label and one from the type plate, and
 * passes only when both are valid and SerialNumberModel.IsEqual reports them equal. Each failing
 * step logs its own message key with the value that failed and returns false at once, so the later
 * checks are skipped.
 */
using Tool.TestCenter.Core.SerialNumber;

namespace Tool.TestCenter.Tests.PackLabelCheck {

    public class PackLabelCheckHarveltLab3000Runner : TestRunnerBase {
        #region Fields

        private readonly SerialNumberModel _serialNumberJdPackageLabel;
        private readonly SerialNumberModel _serialNumberTypePlate;

        #endregion Fields

        #region Constructor

        public PackLabelCheckHarveltLab3000Runner(SerialNumberModel serialNumberJdPackageLabel, SerialNumberModel serialNumberTypePlate) {
            _serialNumberJdPackageLabel = serialNumberJdPackageLabel;
            _serialNumberTypePlate = serialNumberTypePlate;
        }

        #endregion Constructor

        #region ITestRunner

        /// <summary>
        /// The order fixes which message is logged: package label validity first, then type plate
        /// validity, then equality.
        /// </summary>
        public override bool Execute() {
            if (!_serialNumberJdPackageLabel.IsValid()) {
                LogError("PackLabel3000_SerialNumberInvalid", new[] { _serialNumberJdPackageLabel.GetValue() });
                return false;
            }

            if (!_serialNumberTypePlate.IsValid()) {
                LogError("PackLabel3000_SerialNumberDeviceTypeInvalid", new[] { _serialNumberTypePlate.GetValue() });
                return false;
            }

            if (SerialNumberModel.IsEqual(_serialNumberJdPackageLabel, _serialNumberTypePlate)) {
                LogInfo($"PackLabelCheckHarveltLab3000Runner Device Type Plate is valid. serialNumber={_serialNumberTypePlate.GetValue()}");
                return true;
            }
            else {
                // Logs both the type plate's value and its ToString form.
                LogError("PackLabel3000_DeviceTypePlateInvalid", new[] { _serialNumberTypePlate.GetValue(), _serialNumberTypePlate.ToString() });
                return false;
            }
        }

        #endregion ITestRunner
    }
}
