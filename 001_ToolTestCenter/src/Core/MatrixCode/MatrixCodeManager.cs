/*
 * Supplies fixed matrix code parts for testing, with an option to produce deliberately wrong
 * values. GetMatrixCodeId joins material, version, serial and reserve: 13 + 2 + 10 + 4 = 29
 * characters, matching MatrixCodeModel.LengthOfMatrixCode. With simulateError the material number
 * changes in its last digit and the serial drops to 9 digits, giving 28 characters.
 */
namespace Tool.TestCenter.Core.MatrixCode
{
    public class MatrixCodeManager
    {
        private readonly string _materialNumber;
        private readonly string _version;
        private readonly string _serialNumber;
        private readonly string _reserve;
        private readonly string _productionOrderId;

        public MatrixCodeManager(bool simulateError = false)
        {
            _materialNumber = simulateError ? "0000001794792" : "0000001794791";
            _version = "01";
            _serialNumber = simulateError ? "123456789" : "1234567891";
            _reserve = "0000";
            _productionOrderId = "100004483118";
        }

        public string GetProductionOrderId()
        {
            return _productionOrderId;
        }

        public string GetMaterialNumberId()
        {
            return _materialNumber;
        }

        public string GetMatrixCodeId()
        {
            return _materialNumber + _version + _serialNumber + _reserve;
        }

        public string GetSerialNumberId()
        {
            return _serialNumber;
        }
    }
}
