/*
 * Holds distance compensation coefficients and turns them into per-band correction values. The
 * coefficients come either directly from a constructor or from a block of key=value text lines.
 * Init precomputes, for one wavelength grid and its reference values, a term that is linear in the
 * reference value (ab1, ab2) and terms that are quadratic in wavelength (qmn1..qmn3). CalcRfbAndF
 * then evaluates these for a given distance into RfbZ and F. Init must run before CalcRfbAndF, and
 * both return early while IsAvailable is false.
 */
using System;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer
{
    public class DistanceCompensationInfo
    {
        /// <summary>
        /// False until a coefficient set has been accepted; Init clears it again when the reference
        /// values don't match the wavelength grid.
        /// </summary>
        public bool IsAvailable { get; private set; }
        /// <summary>
        /// Set only when the three-coefficient Q/M/N set is present.
        /// </summary>
        public bool V2Loaded { get; private set; }
        public bool NirLoaded { get; private set; }

        /// <summary>
        /// Per band, A and B give ab = A*reference + B for the first- and second-order distance
        /// terms of the RfbZ divisor.
        /// </summary>
        public double[] A = new double[2];
        public double[] B = new double[2];
        /// <summary>
        /// Q, M and N are quadratic-in-wavelength coefficients for three distance orders; in the
        /// two-coefficient M/N form, Q and the third entries stay zero.
        /// </summary>
        public double[] Q = new double[3];
        public double[] M = new double[3];
        public double[] N = new double[3];
        /// <summary>
        /// Wavelengths up to and including this value use Q/M/N, and longer ones use the NIR set;
        /// the text parser sets it to double.MaxValue when no NIR set is loaded.
        /// </summary>
        public double MergeWavelength;
        public double[] Q_NIR = new double[3];
        public double[] M_NIR = new double[3];
        public double[] N_NIR = new double[3];
        
        /// <summary>
        /// Quartic polynomial in distance that is shared by all bands (f1 in CalcRfbAndF).
        /// </summary>
        public double[] P = new double[4];

        /// <summary>
        /// Refers to the caller's reference array passed to Init, which is not copied; the arrays
        /// below are per-band results sized by Init.
        /// </summary>
        public double[] Rfb0;

        public double[] ab1;
        public double[] ab2;
        public double[] qmn1;
        public double[] qmn2;
        public double[] qmn3;

        public double[] RfbZ;
        public double[] F;

        public DistanceCompensationInfo(double[] a, double[] b, double[] q, double[] m, double[] n, double[] p,
            double mergeWavelength, double[] q_nir = null, double[] m_nir = null, double[] n_nir = null)
        {
            A = a;
            B = b;
            P = p;
            // A missing or empty q selects the two-coefficient form: only m[0], m[1], n[0] and
            // n[1] are used, and with Q and the third entries at zero the wavelength terms become
            // linear.
            if (q == null || q.Length == 0)
            {
                Q = new double[3];
                M = new double[] { m[0], m[1], 0 };
                N = new double[] { n[0], n[1], 0 };
            }
            else
            {
                Q = q;
                M = m;
                N = n;
            }
            // Without an NIR set these are zero, so a band beyond MergeWavelength keeps qmn terms
            // of 0 and F reduces to f1.
            if (q_nir == null || q_nir.Length == 0)
            {
                Q_NIR = new double[3];
                M_NIR = new double[3];
                N_NIR = new double[3];
            }
            else
            {
                Q_NIR = q_nir;
                M_NIR = m_nir;
                N_NIR = n_nir;
            }

            MergeWavelength = mergeWavelength;
            // This path marks the data available even without a v2 set, unlike the text parser.
            V2Loaded = q != null ? q.Length == 3 : false;
            NirLoaded = q_nir != null ? q_nir.Length == 3 : false;
            IsAvailable = true;
        }

        public DistanceCompensationInfo(string cfg, string name)
        {
            // A null configuration leaves IsAvailable false, so Init and CalcRfbAndF do nothing.
            if (cfg == null)
                return;

            string[] linesSrc = cfg.Split(new[] { MyExtension.NOTES_LINE_SEPERATOR },
                StringSplitOptions.RemoveEmptyEntries);
            BuildCompensationInfo(linesSrc, name);
        }

        private void BuildCompensationInfo(string[] linesSrc, string name)
        {
            try
            {
                IsAvailable = false;
                V2Loaded = false;

                // Spaces are removed and the prefix test ignores case, so " m = ..." matches "M=",
                // while "M_V2=" does not, because the character after the letter must be '='.
                string[] plines = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("P=", true, null)).ToArray();
                string[] alines = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("A=", true, null)).ToArray();
                string[] blines = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("B=", true, null)).ToArray();
                string[] mlines = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("M=", true, null)).ToArray();
                string[] nlines = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("N=", true, null)).ToArray();
                string[] qlines_v2 = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("Q_V2=", true, null)).ToArray();
                string[] mlines_v2 = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("M_V2=", true, null)).ToArray();
                string[] nlines_v2 = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("N_V2=", true, null)).ToArray();
                string[] qlines_v2_nir = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("Q_NIR=", true, null)).ToArray();
                string[] mlines_v2_nir = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("M_NIR=", true, null)).ToArray();
                string[] nlines_v2_nir = linesSrc.Select(line => line.Replace(" ", string.Empty))
                    .Where(line => line.StartsWith("N_NIR=", true, null)).ToArray();

                // Any key that appears twice makes the whole configuration invalid.
                if (plines.Length > 1 || alines.Length > 1 || blines.Length > 1 ||
                    mlines.Length > 1 || nlines.Length > 1 ||
                    qlines_v2.Length > 1 || mlines_v2.Length > 1 || nlines_v2.Length > 1 ||
                    qlines_v2_nir.Length > 1 || mlines_v2_nir.Length > 1 || nlines_v2_nir.Length > 1)
                    throw new ArgumentException(
                        string.Format("Invalid distance compensation '{0}'.".Localize(), name));

                // exclude default
                if ((plines.Length == 0 || alines.Length == 0 || blines.Length == 0))
                {
                    // P, A and B are all-or-nothing: none of them means no compensation
                    // (IsAvailable stays false, no exception), and a partial set is an error.
                    if (plines.Length != 0 || alines.Length != 0 || blines.Length != 0)
                        throw new ArgumentException(
                            string.Format("Invalid distance compensation '{0}'.".Localize(), name));
                    return;
                }

                ScanCoefficients(plines[0], P, 4, name, "P");
                ScanCoefficients(alines[0], A, 2, name, "A");
                ScanCoefficients(blines[0], B, 2, name, "B");

                // A full v2 set takes precedence over M/N, and the NIR set is read only together
                // with a full v2 set. If neither a full v2 set nor both M and N exist, IsAvailable
                // stays false even though P, A and B were read.
                if (qlines_v2.Length != 0 && mlines_v2.Length != 0 && nlines_v2.Length != 0)
                {
                    ScanCoefficients(qlines_v2[0], Q, 3, name, "Q_V2");
                    ScanCoefficients(mlines_v2[0], M, 3, name, "M_V2");
                    ScanCoefficients(nlines_v2[0], N, 3, name, "N_V2");
                    IsAvailable = true;
                    V2Loaded = true;

                    if (qlines_v2_nir.Length != 0 && mlines_v2_nir.Length != 0 && nlines_v2_nir.Length != 0)
                    {
                        ScanCoefficients(qlines_v2_nir[0], Q_NIR, 3, name, "Q_NIR");
                        ScanCoefficients(mlines_v2_nir[0], M_NIR, 3, name, "M_NIR");
                        ScanCoefficients(nlines_v2_nir[0], N_NIR, 3, name, "N_NIR");
                        NirLoaded = true;
                    }
                }
                else if (mlines.Length != 0 && nlines.Length != 0)
                {
                    // Only two values go into the three-element M and N, so their third entries
                    // and all of Q remain zero.
                    ScanCoefficients(mlines[0], M, 2, name, "M");
                    ScanCoefficients(nlines[0], N, 2, name, "N");
                    IsAvailable = true;
                }

                // With MaxValue, every wavelength passes the "<= MergeWavelength" test in Init, so
                // only Q/M/N is used.
                if (!NirLoaded)
                    MergeWavelength = double.MaxValue;
            }
            catch (Exception)
            {
                // Every failure, including the more specific ScanCoefficients message and number
                // parse errors, is reported as this one generic message.
                throw new ArgumentException(
                    string.Format("Invalid distance compensation '{0}'.".Localize(), name));
            }
        }

        /// <summary>
        /// Rebuilds the per-band arrays for one wavelength grid; earlier results are cleared first,
        /// so an early return leaves them null.
        /// </summary>
        public void Init(double[] destinationWaves, double[] rfbValuesAdapted)
        {
            ab1 = null;
            ab2 = null;
            qmn1 = null;
            qmn2 = null;
            qmn3 = null;
            Rfb0 = null;
            RfbZ = null;
            F = null;

            if (!IsAvailable)
                return;

            int nBands = destinationWaves.Length;
            // A missing or mismatched reference array switches compensation off for this instance;
            // later Init calls then return at the IsAvailable check.
            if ((rfbValuesAdapted == null) || (nBands != rfbValuesAdapted.Length))
            {
                IsAvailable = false;
                return;
            }

            ab1 = new double[nBands];
            ab2 = new double[nBands];
            qmn1 = new double[nBands];
            qmn2 = new double[nBands];
            qmn3 = new double[nBands];
            Rfb0 = rfbValuesAdapted;
            RfbZ = new double[nBands];
            F = new double[nBands];

            for (int i = 0; i < nBands; i++)
            {
                // Example: A[0]=0.2, B[0]=0.1 and a reference value of 0.5 give ab1 = 0.2.
                ab1[i] = A[0] * rfbValuesAdapted[i] + B[0];
                ab2[i] = A[1] * rfbValuesAdapted[i] + B[1];
                if (destinationWaves[i] <= MergeWavelength)
                {
                    // Horner form of Q*w² + M*w + N. Example: Q[0]=0.001, M[0]=-0.5, N[0]=2 at
                    // w=500 gives (0.5-0.5)*500+2 = 2.
                    qmn1[i] = (Q[0] * destinationWaves[i] + M[0]) * destinationWaves[i] + N[0];
                    qmn2[i] = (Q[1] * destinationWaves[i] + M[1]) * destinationWaves[i] + N[1];
                    qmn3[i] = (Q[2] * destinationWaves[i] + M[2]) * destinationWaves[i] + N[2];
                }
                else if (NirLoaded)
                {
                    qmn1[i] = (Q_NIR[0] * destinationWaves[i] + M_NIR[0]) * destinationWaves[i] + N_NIR[0];
                    qmn2[i] = (Q_NIR[1] * destinationWaves[i] + M_NIR[1]) * destinationWaves[i] + N_NIR[1];
                    qmn3[i] = (Q_NIR[2] * destinationWaves[i] + M_NIR[2]) * destinationWaves[i] + N_NIR[2];
                }
            }
        }

        /// <summary>
        /// Evaluates all bands for one whole-millimetre distance, writing into the arrays that Init
        /// created.
        /// </summary>
        public void CalcRfbAndF(int nDistanceInMm)
        {
            if (!IsAvailable)
                return;

            double d = nDistanceInMm;
            double dd = d * d;
            double ddd = d * dd;
            double dddd = d * ddd;
            int nBands = RfbZ.Length;

            // Example: P = {0.01, 0, 0, 0} at d=10 gives f1 = 1.1.
            double f1 = 1.0 + P[0] * d + P[1] * dd + P[2] * ddd + P[3] * dddd;

            for (int i = 0; i < nBands; i++)
            {
                // Example: ab1=0.1, ab2=0.05 and d=2 give a divisor of 1.4, so a reference of 1.0
                // becomes about 0.714.
                RfbZ[i] = Rfb0[i] / (1.0 + ab1[i] * d + ab2[i] * dd);
                // Multiplies the band-independent f1 by a cubic in distance whose coefficients
                // Init derived from wavelength.
                F[i] = f1 * (1.0 + qmn1[i] * d + qmn2[i] * dd + qmn3[i] * ddd);
            }
        }

        /// <summary>
        /// Parses the values after the first '=' into para in place, writing at most paraLength
        /// entries and never more than para.Length.
        /// </summary>
        private static void ScanCoefficients(string line, double[] para, int paraLength, string name, string id)
        {
            // A cloned culture format with '.' as the decimal point and no group separator keeps
            // decimal parsing independent of the user's locale.
            NumberFormatInfo nFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            nFormat.NumberDecimalSeparator = ".";
            nFormat.NumberGroupSeparator = String.Empty;

            string[] elements = line.Split('=')[1].Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
            // Fewer than paraLength elements is an error; extra elements are ignored, and blank
            // ones become 0.
            if (elements.Length < paraLength)
                throw new ArgumentException(
                    string.Format("Invalid distance compensation ({0}) '{1}'.".Localize(), id, name));

            for (var i = 0; i < paraLength && i < para.Length; i++)
                para[i] = string.IsNullOrWhiteSpace(elements[i]) ? 0 : Double.Parse(elements[i], nFormat);
        }
    }
}
