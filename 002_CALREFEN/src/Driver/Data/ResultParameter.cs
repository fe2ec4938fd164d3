/*
 * Groups color limits with tolerance spectra keyed by string. Only the parameterless constructor
 * creates the dictionary, so after the list-taking constructor ToleranceSpectra is null; the given
 * list is stored as passed, null included.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Constants;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data
{
    public class ResultParameter
    {
        public List<DoubleValueLimit> ColorLimits { get; set; }

        public Dictionary<string, List<Spectrum>> ToleranceSpectra { get; set; }

        public ResultParameter() : this(new List<DoubleValueLimit>())
        {
            ToleranceSpectra = new Dictionary<string, List<Spectrum>>();
        }

        public ResultParameter(List<DoubleValueLimit> colorLimits)
        {
            ColorLimits = colorLimits;
        }

    }
}
