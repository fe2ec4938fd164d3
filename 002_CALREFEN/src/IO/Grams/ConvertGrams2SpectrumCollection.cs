/*
 * Turns scans decoded from a Grams file into a MetaDataSpectrumCollection and a parallel list of
 * Spectrum objects. The log block metadata is parsed once from groupInfo and applied to every
 * scan, so all spectra from one file share the same module, timing and validity values. Only X and
 * Y differ from scan to scan. Group-level fields such as units, normalization and the raw log text
 * come straight from groupInfo, and GroupData2MetaData fills the per-scan MetaDataBase fields
 * afterwards.
 */
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.IO.Grams.Low;
using static CALREFEN.IO.Grams.Low.LogBlock;

namespace CALREFEN.IO.Grams
{
    internal class ConvertGrams2SpectrumCollection
    {
        /// <summary>
        /// Only the static BuildResult is meant to be used, so no instances can be created.
        /// </summary>
        private ConvertGrams2SpectrumCollection() { }

        /// <summary>
        /// spectraList and the returned collection hold the same Spectrum objects in the same
        /// order, one per scan. An empty scans list yields two empty collections.
        /// </summary>
        public static MetaDataSpectrumCollection BuildResult(GroupInfo groupInfo, System.Collections.Generic.List<OneScan> scans, out System.Collections.Generic.List<Spectrum> spectraList)
        {
            MetaDataSpectrumCollection metaSpectra = new MetaDataSpectrumCollection();
            var metaData = LogBlock.GetMetaData(groupInfo);
            spectraList = new System.Collections.Generic.List<Spectrum>();
            foreach (var scan in scans)
            {
                var spectrum = new Spectrum(scan.Y, scan.X);

                // Without embedded JSON, a single ModuleInformation entry is built from the log
                // fields. With JSON, the whole ExtendedInfo is replaced by the parsed object, so
                // anything set on it earlier does not survive.
                if (string.IsNullOrEmpty(metaData.MetaDataJson))
                {
                    spectrum.ExtendedInfo.ListMetaInfoModule.Add(new ModuleInformation
                    {
                        Average = metaData.Average,
                        IntegTimeMs = metaData.Integtime,
                        SerialNumber = metaData.SerialNr,
                        TimeStamp = metaData.Time,
                        FlashNumber = metaData.FlashNumber
                    });

                    spectrum.ExtendedInfo.TimeStamp = metaData.Time;
                }
                else
                {
                    spectrum.ExtendedInfo = SpectrumInformationExtensions.FromJson(metaData.MetaDataJson);
                }

                // This runs after either branch, so the validity flags are applied even when
                // ExtendedInfo came from JSON.
                spectrum.ExtendedInfo.ImportFlagsFromValidityInfo(metaData.ValidityInfoShort, metaData.ValidityInfoLong);

                spectraList.Add(spectrum);

                // The nested initializer MetaDataBase = { ... } sets properties on the instance
                // MetaDataBase already holds rather than assigning a new one.
                var metaSpectrum = new MetaDataSpectrum
                {
                    Spectrum = spectrum,
                    MetaDataBase =
                    {
                        XType = groupInfo.AspectUnitX,
                        Normalization = groupInfo.Normalization,
                        ZType = groupInfo.AspectUnitZ,
                        GramsLogBlock = string.Join("\r\n", from x in groupInfo.LogBlock where !string.IsNullOrWhiteSpace(x) select x)
                    }
                };
                GroupData2MetaData(ref metaSpectrum, metaData);

                metaSpectra.Add(metaSpectrum);
            }
            return metaSpectra;
        }

        /// <summary>
        /// Copies the per-scan fields that the initializer in BuildResult does not set. The values
        /// are identical for every scan of one file.
        /// </summary>
        private static void GroupData2MetaData(ref MetaDataSpectrum spectrum, LogBlockData data)
        {
            spectrum.MetaDataBase.SampleIntTime = data.Integtime;
            spectrum.MetaDataBase.SampleAverage = data.Average;
            spectrum.MetaDataBase.BypassIntTime = data.IntegtimeBypass;
            spectrum.MetaDataBase.BypassAverage = data.AverageBypass;
            spectrum.MetaDataBase.InfoShort = data.Comment;
            spectrum.MetaDataBase.ModuleNumber = data.ModuleNr;
            spectrum.MetaDataBase.Path = data.Path;
            spectrum.MetaDataBase.TimeStamp = data.Time;
            spectrum.MetaDataBase.ValidityInfoShort = data.ValidityInfoShort;
            spectrum.MetaDataBase.ValidityInfoLong = data.ValidityInfoLong;
            spectrum.MetaDataBase.SerialNumber = data.SerialNr;
            spectrum.MetaDataBase.Origin = data.Origin;
            spectrum.MetaDataBase.IntTimeAll = data.IntTimeAll;
            spectrum.MetaDataBase.FlashNumberAll = data.FlashNumberAll;
            spectrum.MetaDataBase.AverageAll = data.AverageAll;
            spectrum.MetaDataBase.ModuleNumberAll = data.ModuleNumberAll;
        }
    }
}
