using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// Color-Difference-Algorithm
	/// </summary>
	/// <remarks>
	/// <para>Gustav Wyszecki, Winfried Stiles: Color Science: Concept and Methods, Quantitative Data and Formulae, Second Edition, ISBN 0-471-39918-3, John Wi-ley &amp; Sons.</para>
	/// <para>Second Edition, John Wi-ley &amp; Sons, 1982.</para>
	/// <para>Kenji Nishifuji: &quot;Color-Sensing Technique for High-Speed and High-Precision Identification of Printed Out Paper.&quot; Ph. D. Thesis Physics Dpt., Kobe Univ., Nov. 1996.</para>
	/// <para>H.J. Ribinsky: DIN99 Colour Difference Formula, 3rd Opinion, "color" conference 2000</para>
	/// <para>JA Dagleish, JD Quarshie, JS Atkinson: A Comparison of Colour Systems Used In Seamless Flooring In The Health Care Field, “color” conference 2000</para>
	/// </remarks>
	public static class ColorDifferenceAlgorithm
	{
		#region "CIELab"
		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using CIELab color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <a href="https://hal.archives-ouvertes.fr/hal-00422593/document">Study of Color Difference Formulas for the Assessment of Diffusion Phenomena in Food</a>
		public static void Calculate_CIELab_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, out double dE)
		{
			ColorDifferenceAlgorithmResult result = Calculate_CIELab_DeltaE(L_std, a_std, b_std, L_sam, a_sam, b_sam);
			dE = result.dE;
		}
		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using CIELab color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <a href="https://hal.archives-ouvertes.fr/hal-00422593/document">Study of Color Difference Formulas for the Assessment of Diffusion Phenomena in Food</a>
		public static ColorDifferenceAlgorithmResult Calculate_CIELab_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam)
		{
			//dL* = L*(Std) - L*(Test)
			//da* = a*(Std) - a*(Test)
			//db* = b*(Std) - b*(Test)
			//dE* =  Sqr( dL*^2 + da*^2 + db*^2 )
			ColorDifferenceAlgorithmResult result = new ColorDifferenceAlgorithmResult();
			// Deltas are sample minus standard, so a positive deltaL means the sample is lighter.
			result.deltaL = L_sam - L_std;
			result.deltaA = a_sam - a_std;
			result.deltaB = b_sam - b_std;
			// Plain Euclidean distance, e.g. deltas 3, 4, 0 give dE = 5.
			result.dE = System.Math.Sqrt(System.Math.Pow(result.deltaL, 2.0) + System.Math.Pow(result.deltaA, 2.0) + System.Math.Pow(result.deltaB, 2.0));
			return result;
		}
		#endregion
		#region "CIELuv"
		/// <summary>
		/// Calculates the color difference &Delta;E<sub>uv</sub> using CIELuv color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <a href="https://hal.archives-ouvertes.fr/hal-00422593/document">Study of Color Difference Formulas for the Assessment of Diffusion Phenomena in Food</a>
		/// <seealso cref="http://hyperphysics.phy-astr.gsu.edu/hbase/vision/cfchrom.html#c1"/>
		public static void Calculate_CIELuv_DeltaE(double L_std, double u_std, double v_std, double L_sam, double u_sam, double v_sam, out double dE)
		{
			// Same Euclidean formula as Lab but applied to L, u*, v*; no component deltas are
			// returned here.
			dE = System.Math.Sqrt(System.Math.Pow(L_sam - L_std, 2.0) + System.Math.Pow(u_sam - u_std, 2.0) + System.Math.Pow(v_sam - v_std, 2.0));
		}
		#endregion

		#region "CIELCh"
		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using CIELab LCh color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		public static void Calculate_CIELCh_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, out double dE)
		{
			//Calc delta L
			double deltaL = L_sam - L_std;

			//Calc delta C
			double Cstandard = System.Math.Sqrt(System.Math.Pow(a_std, 2.0) + System.Math.Pow(b_std, 2.0));
			// Chroma of the sample is computed from a and b here rather than passed in.
			double Csample = System.Math.Sqrt(System.Math.Pow(a_sam, 2.0) + System.Math.Pow(b_sam, 2.0));

			double deltaC = Csample - Cstandard;

			//Calc squared delta H
			double temp = System.Math.Pow(a_sam - a_std, 2.0) + System.Math.Pow(b_sam - b_std, 2.0) - System.Math.Pow(deltaC, 2.0);

			//calc delta E
			dE = System.Math.Sqrt(System.Math.Pow(deltaL, 2.0) + System.Math.Pow(deltaC, 2.0) + temp);
		}
		#endregion

		#region "CIE94"
		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using CIELab color spcae values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <param name="L_std">The L* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="a_std">The a* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="b_std">The b* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="C_std">The absolute CAB color space value from the standard</param>
		/// <param name="L_sam">The L* value from the perfect reflecting sample white in L*a*b* color space(must be normalized using same whitepoint as standard</param>
		/// <param name="a_sam">The a* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="b_sam">The b* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="C_sam">The absolute CAB color space value from the standard</param>
		/// <param name="kL"><paramref name="kL"/>=parameters scale as function of reference whiteness</param>
		/// <param name="k1"><paramref name="k1"/>=parameters scale as function of chroma</param>
		/// <param name="k2"><paramref name="k2"/>=parameters scale as function of chroma</param>
		public static void Calculate_CIE94_DeltaE(double L_std, double a_std, double b_std, double C_std, double L_sam, double a_sam, double b_sam, double C_sam, double kL, double k1, double k2, out double dE)
		{
			ColorDifferenceAlgorithmResult result = ColorDifferenceAlgorithm.Calculate_CIE94_DeltaE(L_std, a_std, b_std, C_std, L_sam, a_sam, b_sam, C_sam, kL, k1, k2);
			dE = result.dE;
		}

		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using CIELab color spcae values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <param name="L_std">The L* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="a_std">The a* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="b_std">The b* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="C_std">The absolute CAB color space value from the standard</param>
		/// <param name="L_sam">The L* value from the perfect reflecting sample white in L*a*b* color space(must be normalized using same whitepoint as standard</param>
		/// <param name="a_sam">The a* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="b_sam">The b* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="C_sam">The absolute CAB color space value from the standard</param>
		/// <param name="kL"><paramref name="kL"/>=parameters scale as function of reference whiteness</param>
		/// <param name="k1"><paramref name="k1"/>=parameters scale as function of chroma</param>
		/// <param name="k2"><paramref name="k2"/>=parameters scale as function of chroma</param>
		public static ColorDifferenceAlgorithmResult Calculate_CIE94_DeltaE(double L_std, double a_std, double b_std, double C_std, double L_sam, double a_sam, double b_sam, double C_sam, double kL, double k1, double k2)
		{
			// kL = 0 divides by zero and gives infinity or NaN.
			double temp1 = System.Math.Pow(L_sam - L_std, 2.0) / System.Math.Pow(kL, 2.0);
			// The chroma weight uses only the standard's chroma, so swapping standard and sample
			// changes dE.
			double temp2 = System.Math.Pow((C_sam - C_std) / (1.0 + (k1 * C_std)), 2.0);
			double temp3 = System.Math.Pow(a_sam - a_std, 2.0);
			double temp4 = System.Math.Pow(b_sam - b_std, 2.0);
			// This is squared delta H divided by (1 + k2·C_std)², using the C_std and C_sam values
			// passed in, not chroma recomputed from a and b.
			double temp5 = (temp3 + temp4 - System.Math.Pow(C_sam - C_std, 2.0)) / System.Math.Pow((1 + (k2 * C_std)), 2.0);

			// deltaC and deltaH stay 0 in this result; only L, a, b deltas and dE are filled.
			ColorDifferenceAlgorithmResult result = new ColorDifferenceAlgorithmResult()
			{
				deltaL = L_sam - L_std,
				deltaA = a_sam - a_std,
				deltaB = b_sam - b_std,
				dE = System.Math.Sqrt(temp1 + temp2 + temp5)
			};
			return result;
		}
		#endregion

		/// <summary>
		/// Calculates the color difference &Delta;E<sub>ab</sub> using DIN99 color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <param name="L_std">The L99 value from the perfect reflecting standard white in DIN99 color space</param>
		/// <param name="a_std">The a99 value from the perfect reflecting standard white in DIN99 color space</param>
		/// <param name="b_std">The b99 value from the perfect reflecting standard white in DIN99 color space</param>
		/// <param name="L_sam">The L99 value from the perfect reflecting sample white in DIN99 color space</param>
		/// <param name="a_sam">The a99 value from the perfect reflecting sample white in DIN99 color space</param>
		/// <param name="b_sam">The b99 value from the perfect reflecting sample white in DIN99 color space</param>
		/// <seealso cref="http://hyperphysics.phy-astr.gsu.edu/hbase/vision/cfchrom.html"/>
		/// <seealso cref="https://en.wikipedia.org/wiki/DIN99_color_space"/>
		/// <seealso cref="http://colour.online-convert.com/din99-colour-space-colour-vector-euclidean-distance/9131"/>
		public static void Calculate_DIN99_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, out double dE)
		{
			// DIN99 differences are plain Euclidean distances in L99, a99, b99.
			dE = System.Math.Sqrt(System.Math.Pow(L_sam - L_std, 2.0) + System.Math.Pow(a_sam - a_std, 2.0) + System.Math.Pow(b_sam - b_std, 2.0));
		}

		/// <summary>
		/// Calculates the difference E<sub>ab</sub> using Hunter color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <param name="L_std">The <i>L</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="a_std">The <i>a</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="b_std">The <i>b</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="L_sam">The <i>L</i> value from the perfect reflecting sample white in Hunter color space</param>
		/// <param name="a_sam">The <i>a</i> value from the perfect reflecting sample white in Hunter color space</param>
		/// <param name="b_sam">The <i>b</i> value from the perfect reflecting sample white in Hunter color space</param>
		public static void Calculate_HunterLab_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, out double dE)
		{
			ColorDifferenceAlgorithmResult result = Calculate_HunterLab_DeltaE(L_std, a_std, b_std, L_sam, a_sam, b_sam);
			dE = result.dE;
		}

		/// <summary>
		/// Calculates the difference E<sub>ab</sub> using Hunter color space values (simple euclidian distance between the two color points in 3D color space).
		/// </summary>
		/// <param name="L_std">The <i>L</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="a_std">The <i>a</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="b_std">The <i>b</i> value from the perfect reflecting standard white in Hunter color space</param>
		/// <param name="L_sam">The <i>L</i> value from the perfect reflecting sample white in Hunter color space</param>
		/// <param name="a_sam">The <i>a</i> value from the perfect reflecting sample white in Hunter color space</param>
		/// <param name="b_sam">The <i>b</i> value from the perfect reflecting sample white in Hunter color space</param>
		public static ColorDifferenceAlgorithmResult Calculate_HunterLab_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam)
		{
			//dL = L(Std) - L(Test)
			//da = a(Std) - a(Test)
			//db = b(Std) - b(Test)
			//dE =  Sqr( dL^2 + da^2 + db^2 )
			ColorDifferenceAlgorithmResult result = new ColorDifferenceAlgorithmResult();
			result.deltaL = L_sam - L_std;
			result.deltaA = a_sam - a_std;
			result.deltaB = b_sam - b_std;
			// Same Euclidean form as CIELab, applied to Hunter L, a, b.
			result.dE = System.Math.Sqrt( System.Math.Pow(result.deltaL, 2.0) + System.Math.Pow(result.deltaA, 2.0) + System.Math.Pow(result.deltaB, 2.0));

			return result;
		}

		#region "CMC l:c"
		/// <summary>
		/// Calculates %-difference for the given CIELAB color space values.
		/// </summary>
		/// <param name="L_std">The L* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="a_std">The a* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="b_std">The b* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="L_sam">The L* value from the perfect reflecting sample white in L*a*b* color space(must be normalized using same whitepoint as standard</param>
		/// <param name="a_sam">The a* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="b_sam">The b* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="chromaWeight">(<i>c</i>) Chroma weight</param>
		/// <param name="lightnessWeight">(<i>l</i>) Lightness weight</param>
		public static void Calculate_CMC_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, double lightnessWeight, double chromaWeight, out double dE)
		{
			ColorDifferenceAlgorithmResult result = Calculate_CMC_DeltaE(L_std, a_std, b_std, L_sam, a_sam, b_sam, lightnessWeight, chromaWeight);
			dE = result.dE;
		}

		/// <summary>
		/// Calculates %-difference for the given CIELAB color space values.
		/// </summary>
		/// <param name="L_std">The L* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="a_std">The a* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="b_std">The b* value from the perfect reflecting standard white in L*a*b* color space</param>
		/// <param name="L_sam">The L* value from the perfect reflecting sample white in L*a*b* color space(must be normalized using same whitepoint as standard</param>
		/// <param name="a_sam">The a* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="b_sam">The b* value from the perfect reflecting sample white in L*a*b* color space (must be normalized using same whitepoint as standard</param>
		/// <param name="chromaWeight">(<i>c</i>) Chroma weight</param>
		/// <param name="lightnessWeight">(<i>l</i>) Lightness weight</param>
		public static ColorDifferenceAlgorithmResult Calculate_CMC_DeltaE(double L_std, double a_std, double b_std, double L_sam, double a_sam, double b_sam, double lightnessWeight, double chromaWeight)
		{
			//delta L
			double del_L = L_sam - L_std;

			//get delta c
			double Cabstandard = System.Math.Sqrt(System.Math.Pow(a_std, 2.0) + System.Math.Pow(b_std, 2.0));
			double Cabsample = System.Math.Sqrt(System.Math.Pow(a_sam, 2.0) + System.Math.Pow(b_sam, 2.0));
			// Positive del_c means the sample has more chroma than the standard.
			double del_c = Cabsample - Cabstandard;

			//geht delta h
			double del_h = (System.Math.Pow(a_sam - a_std, 2.0) + System.Math.Pow(b_sam - b_std, 2.0) - System.Math.Pow(del_c, 2.0));
			// If rounding makes the squared value slightly negative, it is treated as zero.
			del_h = System.Math.Sqrt(System.Math.Max(0.0, del_h));

			//determine value of sl: Lightness SD weight
			double Lstandard = L_std;
			double Labsstandard;
			// Below L*=16 SL is fixed at 0.511; above it the rational formula applies, e.g. L=50
			// gives about 1.081.
			if (Lstandard < 16.0)
			{
				Labsstandard = 0.511;
			}
			else
			{
				// Only the standard's lightness sets SL, so dE is not symmetric in standard and
				// sample.
				Labsstandard = (Lstandard * 0.040975) / ((Lstandard * 0.01765) + 1.0);
			}
			//determine value of sc: Chroma or Saturation SD weight from EQ 3c: (in CIE 2000 system)
			double sc = (Cabstandard * 0.0638) / ((Cabstandard * 0.0131) + 1.0) + 0.638;

			//determine habstandard to determine T(value) used to adjust for the hue angle effects.
			double habstandard = CIELChAlgorithm.CIE_Cab_hab_Algorithm(a_std, b_std);
			ColorDifferenceAlgorithmResult result = new ColorDifferenceAlgorithmResult()
			{
				deltaL = del_L,
				deltaC = del_c,
				deltaH = del_h
			};
			// deltaA and deltaB are left at 0 in the CMC result.
			result.dE = CalcCMC_Result(lightnessWeight, chromaWeight, result.deltaL, result.deltaC, del_h, Labsstandard, sc, habstandard, Cabstandard);
			return result;
		}

		private static double CalcCMC_Result(double lightnessWeight, double chromaWeight, double del_L, double del_c, double del_h, double sl, double sc, double habStandard, double cabStandard)
		{
			//determine T: Hue variation weight
			double offsetAngle, factor, T;
			// Hues from 164 to 345 degrees inclusive use T = 0.56 + |0.2 cos(h+168)|; all others
			// use 0.36 + |0.4 cos(h+35)|.
			if (habStandard <= 345.0 && habStandard >= 164.0)
			{
				T = 0.56;
				factor = 0.2;
				offsetAngle = 168.0;
			}
			else
			{
				T = 0.36;
				factor = 0.4;
				offsetAngle = 35.0;
			}
			double tempValue = System.Math.Abs(System.Math.Cos((habStandard + offsetAngle) / 180.0 * System.Math.PI) * factor) + T;

			double fourthPower = System.Math.Pow(cabStandard, 4.0);
			// F goes from 0 at zero chroma toward 1 for high chroma, blending sh between sc and
			// sc·T.
			double F = System.Math.Sqrt(fourthPower / (fourthPower + 1900.0));
			double sh = sc * ((F * tempValue) + 1.0 - F);
			// Lightness and chroma terms are divided by the l and c weights; the hue term is not,
			// and a zero weight divides by zero.
			double xresult = del_L / (sl * lightnessWeight);
			double yresult = del_c / (sc * chromaWeight);
			double zresult = del_h / sh;
			tempValue = System.Math.Sqrt(System.Math.Pow(xresult, 2.0) + System.Math.Pow(yresult, 2.0) + System.Math.Pow(zresult, 2.0));

			return tempValue;
		}
		#endregion
	}
}
