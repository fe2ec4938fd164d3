/*
 * Holds the fields shared by product labels and maps them to the placeholder keys the product
 * templates use. GetZplProperties is overridden and skips the attribute scan. It builds eight
 * fixed entries, taking the material number, its hyphen-free form and the data-matrix content from
 * a DeviceData built from the material and serial numbers.
 */
using EvraFen.Data;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvraFen.ZplLabelPrint.ZplLabels
{
    public abstract class ZplLabelProductBase : ZplLabelBase
    {
        public string MaterialNumber { get; set; }

        public string MaterialText { get; set; }

        public string SerialNumber { get; set; }

        public string SerialNumberBarcode { get; set; }

        public string BatchNumber { get; set; }

        protected ZplLabelProductBase(Assembly assembly, Type type, string materialNumber, string materialText, string serialNumber, string batchNumber) 
            : base(assembly, type)
        {
            MaterialNumber = materialNumber;
            MaterialText = materialText;
            SerialNumber = serialNumber;
            // The barcode value starts equal to the serial number but can be set on its own; both
            // serial entries in GetZplProperties read it, not SerialNumber.
            SerialNumberBarcode = SerialNumber;
            BatchNumber = batchNumber;
        }

        public override Dictionary<string, string> GetZplProperties()
        {
            var deviceData = new DeviceData(MaterialNumber, SerialNumber);

            // A blank serial or batch number gives null text entries, so those placeholders are
            // removed instead of printing a bare "S/N: " or "Batch: " prefix.
            return new Dictionary<string, string>
            {
                { nameof(MaterialNumber), deviceData.MaterialNumber },
                { "MaterialNumberCode", deviceData.MaterialNumberWithoutHyphens },
                { nameof(MaterialText), MaterialText },
                { "DataMatrixCodeData", deviceData.DataMatrixCode },
                { nameof(SerialNumber), string.IsNullOrWhiteSpace(SerialNumberBarcode) ? null : "S/N: " + SerialNumberBarcode },
                { "SerialNumberCode", SerialNumberBarcode },
                { nameof(BatchNumber), string.IsNullOrWhiteSpace(BatchNumber) ? null : $"Batch: " + BatchNumber },
                { "BatchNumberCode", BatchNumber }
            };
        }
    }
}
