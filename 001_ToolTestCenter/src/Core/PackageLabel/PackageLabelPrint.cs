/*
 * Test step that prints package labels on a ZPL printer reached by name. Execute picks the label
 * class whose name matches the template and fills it with the dashed material number, the material
 * text and an id derived from the serial. It adds a serial barcode built from the pattern parsed
 * in the constructor, then prints the requested number of copies. The printer is checked before
 * every copy, and the first offline result logs the response and returns false.
 */
using System;
using CALREFEN.UI.Base.UIEnumValue;
using CALREFEN.UI.WPF.UIDialogService.Dialogs;
using EvraFen.ZplLabelPrint.ZplLabels;
using EvraFen.ZplLabelPrint;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.SerialNumber;
using CALREFEN.Driver.TestEquipment;
using Tool.TestCenter.Tests;

namespace Tool.TestCenter.Core.PackageLabel
{
    public class PackageLabelPrint : TestRunnerBase
    {
        private readonly MaterialNumberModel _materialNumber;
        private readonly SerialNumberModel _serialNumber;
        private readonly string _materialText;
        private readonly string _printTemplate;
        private readonly int _packageLabelNumber;
        private readonly string _barcodePrefix;
        private readonly int _barcodeDigitNumb;
        private readonly string _barcodePostfix;
        private string _printerName;

        public PackageLabelPrint(MaterialNumberModel materialNumber, SerialNumberModel serialNumber, string materialText,
            string printerName, string printTemplate, int packageLabelNumber, string printSerialPattern)
        {
            _materialNumber = materialNumber;
            _serialNumber = serialNumber;
            _materialText = materialText;
            _printerName = printerName;
            _printTemplate = printTemplate;
            _packageLabelNumber = packageLabelNumber;

            _barcodePrefix = string.Empty;
            _barcodeDigitNumb = 0;
            _barcodePostfix = string.Empty;
            // The pattern reads prefix;digits;postfix, so "SN;8;X" gives prefix "SN", digit count
            // 8 and postfix "X". Missing parts stay empty or 0, and so does a digit count that
            // does not parse.
            var pattern = printSerialPattern?.Split(';') ?? Array.Empty<string>();
            if (pattern.Length > 0)
            {
                _barcodePrefix = pattern[0]; //;nn;
                if (pattern.Length > 1)
                {
                    if (int.TryParse(pattern[1], out var val))
                        _barcodeDigitNumb = val;
                    if (pattern.Length > 2)
                        _barcodePostfix = pattern[2];
                }
            }
        }

        public override bool Execute()
        {
            ZplEthernetLabelPrintService productLabelPrintService =
                new ZplEthernetLabelPrintService(_printerName);

            ZplLabelProductBase zplLabelBase = null;
            var photometricId = _serialNumber.GetValueMinLength6();
            // An id of only zeros counts as absent: the label gets an empty id and no serial
            // barcode.
            if (photometricId.TrimStart('0') == string.Empty)
            {
                photometricId = string.Empty;
            }

            // Get valid material no (Formatted xxxxxx-xxxx-xxx)
            var materialNoFormatted = _materialNumber.GetNumberFormatted();
            // Template names are compared with the label class names, ignoring case. Any other
            // name logs the unknown-template message with the list of known names and returns
            // false before anything is printed.
            if (string.Compare(_printTemplate, nameof(ZplLabelProduct300Dpi102X51), StringComparison.InvariantCultureIgnoreCase) == 0)
                zplLabelBase = new ZplLabelProduct300Dpi102X51(materialNoFormatted, _materialText, photometricId);
            else if(string.Compare(_printTemplate, nameof(ZplLabelProduct300Dpi62X29), StringComparison.InvariantCultureIgnoreCase) == 0)
                zplLabelBase = new ZplLabelProduct300Dpi62X29(materialNoFormatted, _materialText, photometricId);
            else
            {
                var availablesTemplates = new[]
                {
                    nameof(ZplLabelProduct300Dpi102X51),
                    nameof(ZplLabelProduct300Dpi62X29),
                };
                LogError("ViewPackLabelPrint_UnknownPrintTemplate", new [] {_printTemplate, string.Join(" / ", availablesTemplates)});
                return false;
            }
            if (!string.IsNullOrEmpty(photometricId))
            {
                // The barcode is the prefix, then the id passed through
                // SerialNumberModel.GetValueMinLength with the parsed digit count, then the
                // postfix.
                zplLabelBase.SerialNumberBarcode = _barcodePrefix + SerialNumberModel.GetValueMinLength(photometricId, _barcodeDigitNumb) + _barcodePostfix;
            }

            // A count of zero or less prints nothing and returns true. Copies printed before an
            // offline check stay printed.
            for (int i = 0; i < _packageLabelNumber; i++)
            {
                if (TestEquipmentLabelPrinter.IsOnline(_printerName, out var response))
                    productLabelPrintService.PrintLabel(zplLabelBase);
                else
                {
                    LogError(response);
                    return false;
                }
            }

            return true;
        }
    }
}
