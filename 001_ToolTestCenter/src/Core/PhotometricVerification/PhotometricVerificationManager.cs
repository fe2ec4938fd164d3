/*
 * Loads reference standard spectra from files with the LoadFirstSpectrumFromFile extension, one
 * list entry per name, in input order. The optional Log delegate receives one line for each file
 * before it is read.
 */
using CALREFEN.Common.Data;
using CALREFEN.IO.Extensions;
using System.Collections.Generic;

namespace Tool.TestCenter.Core.PhotometricVerification
{
    public class PhotometricVerificationManager
    {
        public static List<Spectrum> PrepareSpectralDataReferenceStandardsFromFiles(string[] fileNamesReferenceStandards,
         LogMessage Log = null)
        {
            List<Spectrum> spectrumList = new List<Spectrum>();
            foreach (string fileNamesReferenceStandard in fileNamesReferenceStandards)
            {
                if (string.IsNullOrEmpty(fileNamesReferenceStandard))
                {
                    // A null or empty name adds a null entry instead of being skipped, so list
                    // positions stay aligned with the input: names "a", "", "b" give a spectrum,
                    // null and a spectrum.
                    spectrumList.Add((Spectrum)null);
                    continue;
                }
                string text = "Read Reference standards  fileNamesReferenceStandard=" + fileNamesReferenceStandard;
                if (Log != null) Log(text);
                spectrumList.Add(fileNamesReferenceStandard.LoadFirstSpectrumFromFile());
            }

            return spectrumList;
        }

    }
}
