using CALREFEN.Common.Data;

namespace CALREFEN.IO.Grams.Low
{
    /// <summary>
    /// One unit dimension: its label and unit text, its GRAMS x/z and y type codes (-1 where the
    /// code does not apply) and the matching unit and normalization of the spectrum.
    /// </summary>
    public class Dim
    {
        public string Label { get; set; }

        public string Unit { get; set; }

        public int GramsXzId { get; set; }

        public int GramsYid { get; set; }

        public string AspectUnit { get; set; }

        public SpectrumType Normalization { get; set; }
    }
}
