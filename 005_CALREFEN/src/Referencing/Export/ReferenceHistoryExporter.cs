/*
 * Fills an Excel workbook from a spectral reference measurement result and stores it as a
 * repository file. Export opens a template embedded in the assembly, and three writers then fill
 * their own named sheets: the settings sheet, one sheet per reference spectrum entry and one or
 * more sheets per module. Sheets are never added, so the template must already hold every sheet
 * name built here. Cells are found through an ExcelHeaderAddressMap over each sheet's labels, and
 * the workbook is saved once, after all sheets are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Referencing.Export
{
    public class ReferenceHistoryExporter
    {
        /// <summary>
        /// An exception in any writer is thrown before repository.Write is reached, so nothing is
        /// stored for that call.
        /// </summary>
        public static void Export(IDirectoryRepository repository, string fileName,
            SpectralReferenceMeasurementResult srm)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The template is found by name suffix; if no resource matches, the name is null and
            // GetManifestResourceStream throws ArgumentNullException.
            var xlsxResourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(x => x.EndsWith("ReferenceHistoryExportTemplate.xlsx"));

            // SaveAs below sends the filled workbook to the repository stream; the embedded
            // template is only read.
            using (var package = new ExcelPackage(assembly.GetManifestResourceStream(xlsxResourceName)))
            {
                WriteMuSettings(package, srm);
                WriteReferenceSpectrumSheets(package, srm.RawData);
                WriteModuleDataSheets(package, srm.ModuleData);


                using (var stream = repository.Write(fileName))
                {
                    package.SaveAs(stream);
                }
            }
        }

        /// <summary>
        /// Writes settings, distance compensation and certificates into the sheet MU Einstellungen,
        /// each value in a cell found from its label.
        /// </summary>
        private static void WriteMuSettings(ExcelPackage package, SpectralReferenceMeasurementResult srm)
        {
            var ws = package.Workbook.Worksheets["MU Einstellungen"];

            var map = new ExcelHeaderAddressMap(ws);
            ws.Write(map.GetCellRightOf("Gerätekategorie"), srm.DeviceCategory);
            // Converted to UTC before writing, so the cell does not depend on the local time zone.
            ws.Write(map.GetCellRightOf("Zeitpunkt der Referenzmessung"), srm.Timestamp.ToUniversalTime());
            ws.Write(map.GetCellRightOf("Temperatur überwachen"), srm.InternalReferenceSettings.VerifyDeltaTemperature);
            ws.Write(map.GetCellRightOf("Kritische Temperaturdifferenz"), srm.InternalReferenceSettings.DeltaTemperatureInGrad);
            ws.Write(map.GetCellRightOf("Max. Zeit zw. Messungen (intern)"), srm.InternalReferenceSettings.MaxRefreshTimeInSecondsForInternalReference);
            ws.Write(map.GetCellRightOf("Karenzzeit (intern)"), srm.InternalReferenceSettings.DefermentPeriodForInternalReference);
            ws.Write(map.GetCellRightOf("Max. Zeit zw. Messungen (extern)"), srm.ExternalReferenceSettings.MaxRefreshTimeInSecondsForExternalReference);
            ws.Write(map.GetCellRightOf("Karenzzeit (extern)"), srm.ExternalReferenceSettings.DefermentPeriodForExternalReference);
            ws.Write(map.GetCellRightOf("Minimumreferenz ignorieren"), srm.ExternalReferenceSettings.IgnoresMinimumReferenceForNormalization);
            ws.Write(map.GetCellRightOf("Integrationszeitschwelle"), srm.ReferenceMeasurementSettings.CriticalIntegrationTime);
            // The overload with 3 puts a threshold's Verify flag into another cell tied to the
            // same label as the threshold value; the pairs below follow the same pattern.
            ws.Write(map.GetCellRightOf("Integrationszeitschwelle", 3), srm.ReferenceMeasurementSettings.VerifyIntegrationTime);
            ws.Write(map.GetCellRightOf("Dunkelsignalschwelle"), srm.ReferenceMeasurementSettings.CriticalDarkLevelPercent);
            ws.Write(map.GetCellRightOf("Dunkelsignalschwelle", 3), srm.ReferenceMeasurementSettings.VerifyDarkLevel);
            ws.Write(map.GetCellRightOf("Obere Fehlergrenze (Rohsignal)"), srm.ReferenceMeasurementSettings.ErrorMaxSignalLevelPercent);
            ws.Write(map.GetCellRightOf("Obere Fehlergrenze (Rohsignal)", 3), srm.ReferenceMeasurementSettings.VerifySignalLevel);
            ws.Write(map.GetCellRightOf("Obere Warngrenze (Rohsignal)"), srm.ReferenceMeasurementSettings.WarningMaxSignalLevelPercent);
            ws.Write(map.GetCellRightOf("Untere Warngrenze (Rohsignal)"), srm.ReferenceMeasurementSettings.WarningMinSignalLevelPercent);
            ws.Write(map.GetCellRightOf("Untere Fehlergrenze (Rohsignal)"), srm.ReferenceMeasurementSettings.ErrorMinSignalLevelPercent);
            ws.Write(map.GetCellRightOf("Nettosignalschwelle"), srm.ReferenceMeasurementSettings.CriticalNettoSignalAtMaxLevelPercent);
            ws.Write(map.GetCellRightOf("Nettosignalschwelle", 3), srm.ReferenceMeasurementSettings.VerifyNettoSignalLevel);
            ws.Write(map.GetCellRightOf("Nettosignal im Interpolationsbereich"), srm.ReferenceMeasurementSettings.CriticalNettoSignalInInterpolRangeLevelPercent);
            ws.Write(map.GetCellRightOf("Schwarzniveau"), srm.ReferenceMeasurementSettings.CriticalBlackLevelPercent);
            ws.Write(map.GetCellRightOf("Schwarzniveau", 3), srm.ReferenceMeasurementSettings.VerifyBlackLevel);

            // Written only when exactly one delay is present; with a null array, none or several,
            // the cell keeps the template's content, while the Verify flag is always written.
            if (srm.ContinuousLampsLampSwitchExtendedDelay?.Length == 1)
                ws.Write(map.GetCellRightOf("Stabilisierungszeit"), srm.ContinuousLampsLampSwitchExtendedDelay[0]);

            ws.Write(map.GetCellRightOf("Stabilisierungszeit", 3), srm.ReferenceMeasurementSettings.VerifyExtendedLampSwitchTime);

            ws.Write(map.GetCellRightOf("Interpolation benutzen"), srm.ReferenceMeasurementSettings.UseInterpolatedValues);
            ws.Write(map.GetCellRightOf("Anfangswellenlänge"), srm.InterpolationSettings.InterpolatedStartWave);
            ws.Write(map.GetCellRightOf("Endwellenlänge"), srm.InterpolationSettings.InterpolatedEndWave);
            ws.Write(map.GetCellRightOf("Schrittweite"), srm.InterpolationSettings.InterpolatedStepWidth);
            ws.Write(map.GetCellRightOf("Verknüpfungswellenlänge"), srm.InterpolationSettings.MergeWavelength);


            // True when some source type has more than one entry, each entry grouped by its first
            // spectrum's source type; entries of types X, X and Y give groups of 2 and 1, so true.
            // First needs every entry to be non-empty.
            ws.Write(map.GetCellRightOf("Weitbereich"), srm.RawData.GroupBy(x => x.First().ExtendedInfo.SourceType)
                                                                   .Any(x => x.Count() > 1));
            ws.Write(map.GetCellRightOf("Fester Probenabst"), srm.UseFixedDistance);
            ws.Write(map.GetCellRightOf("Eingestellter Abstand"), srm.FixedDistanceInMm);
            ws.Write(map.GetCellRightOf("Minimalabstand"), srm.ReferenceMeasurementSettings.AllowedMinDistanceMm);
            ws.Write(map.GetCellRightOf("Maximalabstand"), srm.ReferenceMeasurementSettings.AllowedMaxDistanceMm);
            // The five compensation values are each written only when not null, otherwise the
            // template cell stays as it is.
            if (srm.DistanceCompensationP != null)
                ws.Write(map.GetCellRightOf("P"), srm.DistanceCompensationP, false);
            if (srm.DistanceCompensationA != null)
                ws.Write(map.GetCellRightOf("A"), srm.DistanceCompensationA, false);
            if (srm.DistanceCompensationB != null)
                ws.Write(map.GetCellRightOf("B"), srm.DistanceCompensationB, false);
            if (srm.DistanceCompensationM != null)
                ws.Write(map.GetCellRightOf("M"), srm.DistanceCompensationM, false);
            if (srm.DistanceCompensationN != null)
                ws.Write(map.GetCellRightOf("N"), srm.DistanceCompensationN, false);
            // Certificates and additional corrections go below their labels, not to the right, and
            // only when present.
            if (srm.MaximumCertificate != null)
                ws.Write(map.GetCellBelow("Weißzertifikat"), srm.MaximumCertificate);
            if (srm.MinimumCertificate != null)
                ws.Write(map.GetCellBelow("Schwarzzertifikat"), srm.MinimumCertificate);
            if (srm.RfbCertificate != null)
                ws.Write(map.GetCellBelow("RFB"), srm.RfbCertificate);
            if (srm.AdditionalCorrectionR != null)
                ws.Write(map.GetCellBelow("Multiplikative Komp R"), srm.AdditionalCorrectionR);
            if (srm.AdditionalCorrectionT != null)
                ws.Write(map.GetCellBelow("Multiplikative Komp T"), srm.AdditionalCorrectionT);
        }

        /// <summary>
        /// Each reference spectrum entry gets its own sheet: entries are grouped by their first
        /// spectrum's source type and numbered from 1 per type, so a type whose name starts with X
        /// fills Referenzspektren X1, X2 and so on in list order.
        /// </summary>
        private static void WriteReferenceSpectrumSheets(ExcelPackage package,
                                                         List<SpectrumSourceCompensationData>
                                                             compensationDataList)
        {
            var compensationDataGroups = compensationDataList.GroupBy(
                x => x.First().ExtendedInfo.SourceType);

            foreach (var compensationDataGroup in compensationDataGroups)
            {
                var sheetPostFix = 1;

                foreach (var compensationData in compensationDataGroup)
                {
                    var sheetName = string.Format("Referenzspektren {0}{1}",
                        compensationDataGroup.Key.ToString()[0], sheetPostFix++);

                    var worksheet = package.Workbook.Worksheets[sheetName];
                    var map = new ExcelHeaderAddressMap(worksheet);

                    // Column layout: the wavelengths of the entry's first spectrum at A11, then
                    // spectrum i at AdvanceRight(i) of A11, with its integration time, timestamp
                    // and temperature in the header cells for the same i.
                    var topLeftAddress = new ExcelCellAddress("A11");
                    worksheet.Write(topLeftAddress, compensationData.First().WavelengthArray.GetLine(0));
                    // i starts at 1 so it serves as both header and column offset, with i - 1
                    // indexing the list; three spectra fill offsets 1 to 3.
                    for (var i = 1; i <= compensationData.Count; i++)
                    {
                        var spectrum = compensationData[i - 1];

                        // Only the first module's meta info gives the integration time, so that
                        // list must not be empty.
                        worksheet.Write(map.GetCellRightOf("IntegrationTimes", i),
                            spectrum.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs);
                        worksheet.Write(map.GetCellRightOf("Timestamps", i), spectrum.TimeStamp);
                        worksheet.Write(map.GetCellRightOf("TemperatureInGrad", i), spectrum.ExtendedInfo.DeviceTemperature);

                        worksheet.Write(topLeftAddress.AdvanceRight(i), spectrum.GetLine(0));
                    }
                }
            }
        }

        /// <summary>
        /// Writes each module's data, grouped by SourceType, into Moduldaten sheets, plus
        /// Gerifali-Daten when directed straylight data is present and SpecSens Daten when spectral
        /// sensitivity data is present; all of a module's sheets share one letter and number.
        /// </summary>
        private static void WriteModuleDataSheets(ExcelPackage package,
                                                  SpectralReferenceMeasurementResultModuleData[] moduleDataArray)
        {
            var grouped = moduleDataArray.GroupBy(x => x.SourceType);

            foreach (var group in grouped)
            {
                var sheetPostFix = 1;

                foreach (var moduleData in group)
                {
                    // Unlike the spectrum sheets, sheetPostFix advances only at the end of the
                    // loop, so the second sheets below reuse this number.
                    var sheetName = string.Format("Moduldaten {0}{1}", group.Key.ToString()[0], sheetPostFix);
                    var worksheet = package.Workbook.Worksheets[sheetName];
                    var map = new ExcelHeaderAddressMap(worksheet);

                    worksheet.Write(map.GetCellRightOf("ADU-min"), moduleData.AdcMin);
                    worksheet.Write(map.GetCellRightOf("ADU-max"), moduleData.AdcMax);
                    worksheet.Write(map.GetCellRightOf("Pixelanzahl"), moduleData.WavelengthArray.Length);

                    // Info lines start below the Pixelanzahl label and move one row down per line;
                    // writeLine captures and advances this address.
                    var infoLineAddress = map.GetCellBelow("Pixelanzahl");

                    Action<string> writeLine;
                    writeLine = line =>
                    {
                        // A line is split at both ';' and '='; the first token goes as text to the
                        // start cell, each later non-empty token to its index to the right, as a
                        // double when it parses in the invariant culture, otherwise as text. So
                        // a=1.5;b puts a at offset 0, the number 1.5 at 1 and text b at 2; an
                        // empty token leaves its cell blank but keeps the others' offsets.
                        var tokens = line.Split(';', '=');
                        worksheet.Write(infoLineAddress, tokens[0]);
                        for (var i = 1; i < tokens.Length; i++)
                        {
                            if (tokens[i].Length > 0)
                            {
                                double d;

                                worksheet.Write(
                                    infoLineAddress.AdvanceRight(i),
                                    double.TryParse(tokens[i], System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out d)
                                        ? (object)d
                                        : tokens[i]);
                            }
                        }

                        infoLineAddress = infoLineAddress.AdvanceDown();
                    };

                    // These calls fix the row order: 3S lines, revision pixel lines, diffuse
                    // straylight lines, then the temperature line; a null list or line adds no
                    // rows.
                    moduleData.Lines3S?.ForEach(writeLine);
                    moduleData.RevisionPixelLines?.ForEach(writeLine);
                    moduleData.DiffuseStraylightLines?.ForEach(writeLine);

                    if (moduleData.TemperatureLine != null)
                        writeLine(moduleData.TemperatureLine);

                    // A11 takes the wavelength array and nonlinearity array i goes to offset i
                    // from it, starting at 1.
                    var topLeftAddress = new ExcelCellAddress("A11");

                    // X Wavelengths
                    worksheet.Write(topLeftAddress, moduleData.WavelengthArray);

                    // Nonlinearity data
                    if (moduleData.NonLinearityAnd3SData != null)
                        for (var i = 1; i <= moduleData.NonLinearityAnd3SData.Length; i++)
                            worksheet.Write(topLeftAddress.AdvanceRight(i), moduleData.NonLinearityAnd3SData[i - 1]);

                    // Directed straylight data
                    if (moduleData.DirectedStrayLightData != null)
                    {
                        // Directed straylight goes to a second sheet with the same letter and
                        // number, laid out like the nonlinearity columns: wavelengths at A11,
                        // array i at offset i.
                        var secondSheet = package.Workbook.Worksheets[
                            string.Format("Gerifali-Daten {0}{1}", group.Key.ToString()[0], sheetPostFix)];

                        topLeftAddress = new ExcelCellAddress("A11");
                        secondSheet.Write(topLeftAddress, moduleData.WavelengthArray);

                        for (var i = 1; i <= moduleData.DirectedStrayLightData.Length; i++)
                            secondSheet.Write(topLeftAddress.AdvanceRight(i), moduleData.DirectedStrayLightData[i - 1]);
                    }

                    // Spectral Sensitivity data
                    if (moduleData.SpecSensData != null)
                    {
                        var secondSheet = package.Workbook.Worksheets[
                            string.Format("SpecSens Daten {0}{1}", group.Key.ToString()[0], sheetPostFix)];

                        topLeftAddress = new ExcelCellAddress("A11");
                        secondSheet.Write(topLeftAddress, moduleData.WavelengthArray);

                        // The unit goes to B10; the data goes to AdvanceRight() of A11 with no
                        // offset argument.
                        secondSheet.Write(new ExcelCellAddress("B10"), moduleData.SpecSensDataUnit);

                        secondSheet.Write(topLeftAddress.AdvanceRight(), moduleData.SpecSensData);
                    }


                    // Advancing only after all of this module's sheets are written gives the next
                    // module of the same source type the next number.
                    sheetPostFix++;
                }
            }
        }
    }
}
