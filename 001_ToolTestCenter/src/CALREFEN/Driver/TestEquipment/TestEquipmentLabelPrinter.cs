using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using System;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;
using CALREFEN.Driver.TestEquipment;
using System.Linq;
using System.Net;

namespace CALREFEN.Driver.TestEquipment
{
    /// <summary>
    /// Test center label printer hardware device.
    /// </summary>
    [ComposableType(ComposableKind.LabelPrinterEquipment, "Label Printer Equipment", "LabelPrinter")]
    public class TestEquipmentLabelPrinter : InitializableComposableBase, ITestEquipmentLabelPrinter
    {
        /// <summary>
        /// Gets or sets the printer name. <br/>
        /// e.g. s1010wk_printer@Zenlelio.org
        /// </summary>
        [Property("LabelPrinterName", "LabelPrinter_Name", "Hardware Reference", "LabelPrinter_Name_Description", "", SortOrder = 100)]
        public string PrinterName { get; set; }

        /// <summary>
        /// Gets or sets the printer template.
        /// </summary>
        [Property("LabelPrinterTemplate", "LabelPrinter_Template", "Hardware Reference", "LabelPrinter_Template_Description", "ZplLabelProduct300Dpi102X51", AvailableValues = new object[] { "ZplLabelProduct300Dpi102X51",
        "ZplLabelProduct300Dpi62X29"}, EditorType = EditorType.UISelectComboBox, SortOrder = 102)] 
        public string PrinterTemplate { get; set; }


        /// <summary>
        /// Nothing is prepared before the subcomponents are initialized; the printer only carries
        /// configuration values.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
        }
        
        /// <summary>
        /// Always reports success, so a configured printer never blocks initialization, even when
        /// its name is empty or unreachable.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            
        }
        /// <summary>
        /// Gets the name of the packagel label depend printer.
        /// </summary>
        /// <param name="packageLabel">The package label.</param>
        /// <param name="logWarn">The log warn.</param>
        /// <returns></returns>
        public static string GetPackagelLabelDependendPrinterName(string packageLabel, out string logWarn)
        {
            // Stays null when no printer matches, and the caller receives the reason in logWarn.
            string printerName = null;
            logWarn = null;

            TestCenterTestManager tcTestManager = TestCenterTestManager.Instance;
            // An empty printer list gets its own message so it can be told apart from a list that
            // has no matching template.
            if (!tcTestManager.TestCenterApplicationController.LabelPrinters.Any())
            {
                logWarn = $"No configured label printer available.";
                return printerName;
            }

            foreach (var printer in tcTestManager.TestCenterApplicationController.LabelPrinters)
            {
                // The package label is matched against the printer template without regard to
                // case, so "zpllabelproduct300dpi62x29" selects a printer configured with
                // "ZplLabelProduct300Dpi62X29".
                if (string.Compare(packageLabel, printer.PrinterTemplate, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // A printer whose template matches but whose name is empty is skipped, and the
                    // search goes on to the next printer with the same template.
                    if (!string.IsNullOrEmpty(printer.PrinterName))
                    {
                        // The first matching printer with a name wins; any later duplicates with
                        // the same template are ignored.
                        printerName = GetPrinterName(printer.PrinterName);
                        break;
                    }
                }
            }

            if (printerName == null)
            {
                logWarn = $"No configured label printer found for package label {packageLabel}";
            }

            return printerName;
        }

        /// <summary>
        /// Determines whether [is online] [the specified printer name].
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <param name="info">The information.</param>
        /// <returns>
        ///   <c>true</c> if [is online] [the specified printer name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOnline(string printerName, out string info)
        {
            bool isOnline = false;
            info = null;
            try
            {
                // Null and empty names return false at once and are never pinged.
                if (string.IsNullOrEmpty(printerName))
                {
                    info = "No printer name specified";
                    return isOnline;
                }
                // The name is completed with the domain first, so "lp1" is pinged as
                // "lp1.zenlelio.org".
                printerName = GetPrinterName(printerName);

                // The 1000 ms timeout bounds how long a single check can block the caller.
                isOnline = TcHardwareDeviceManager.Ping(printerName, 1000);
                info = isOnline ? $"Ping für {printerName} erfolgreich" : $"{printerName} nicht erreichbar (Ping-Timeout)";
            }
            catch (Exception e)
            {
                // Any failure in resolving or pinging is reported as offline, and the exception
                // text goes into info.
                info = e.Message;
            }
            return isOnline;
        }
        /// <summary>
        /// Formats the name of the printer: [myPrinter] > [myPrinter@zenlelio.org]
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns></returns>
        public static string GetPrinterName(string printerName)
        {
            string printerNameLong = printerName;
            // IP addresses and names that already contain the domain are returned unchanged, so
            // calling this twice does not append the suffix twice.
            if (!string.IsNullOrEmpty(printerName) &&
                !IPAddress.TryParse(printerName, out _) &&  // Is IP address
                printerName.IndexOf(".zenlelio.org", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                printerNameLong = printerName + ".zenlelio.org";
            }

            return printerNameLong;
        }
    }
}
