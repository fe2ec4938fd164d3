/*
 * Holds the outcome of a photometric verification. It has header strings for the reference
 * standard and one row per measured value, each with nominal, actual, calculated limits,
 * wavelength range and its own pass flag. The overall Qc is derived from those rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tool.TestCenter.Workflow.FieldService
{
    public class PhotometricVerificationResult
    {
        public PhotometricVerificationResult()
        {
            Rows = new List<PhotometricVerificationResultRow>();
        }

        /// <summary>
        /// Rows is emptied in place, because its setter is private. The list created in the
        /// constructor stays the same instance, so anyone holding it sees it empty.
        /// </summary>
        public void Reset()
        {
            Rows.Clear();
            ReferenceStandardName = string.Empty;
            CzIdentNoStandard = string.Empty;
        }

        /// <summary>
        /// Passes only when there is at least one row and every row passed; an empty list
        /// counts as not passed.
        /// </summary>
        public bool Qc => Rows?.Count > 0 && Rows.All(x => x.Qc == true);

        public string ReferenceStandardName { get; set; }
        public string CzIdentNoStandard { get; set; }

        public List<PhotometricVerificationResultRow> Rows { get; private set; }
    }

    public class PhotometricVerificationResultRow
    {
        public string ReferenceStandardDescription { get; set; }

        public PhotometricVerificationStandardType StandardType { get; set; }

        public int MeasuredIdx { get; set; }

        public double Actual { get; set; }

        public string FormattedActual { get; set; }

        public double CalculatedMin { get; set; }
        public double CalculatedMax { get; set; }

        public double Nominal { get; set; }

        public string FormattedNominal { get; set; }

        public double WaveLengthMin { get; set; }
        public double WaveLengthMax { get; set; }

        /// <summary>
        /// Nullable, and a null counts as not passed in the overall Qc, which requires every row to
        /// be exactly true.
        /// </summary>
        public bool? Qc { get; set; }

        public string ComparisonOperator { get; set; }
    }
}
