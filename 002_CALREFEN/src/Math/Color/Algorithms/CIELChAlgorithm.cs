using System;

namespace CALREFEN.Math.Color.Algorithms
{
	/// <summary>
	/// CIELCh Algorithm
	/// </summary>
	public static class CIELChAlgorithm
	{
		/// <summary>
		/// Calculates the <paramref name="C"/> (relative Chroma (<paramref name="a"/>/<paramref name="b"/>)) and <paramref name="h"/> (hue angle) 
		/// values for the given <paramref name="a"/>, <paramref name="b"/> CIELab values.
		/// </summary>
		/// <param name="a">CIELab <i>a</i> color dimension value</param>
		/// <param name="b">CIELab <i>b</i> color dimension value</param>
		/// <param name="C">CIELCh C (relative Chroma (<paramref name="a"/>/<paramref name="b"/>))</param>
		/// <param name="h">CIELab hue-angle <i>h</i><sub>ab</sub> in degrees - <i>h</i> in [0; 360]</param>
		public static void Calculate(double a, double b, out double C, out double h)
		{
			//calc relative chroma
			C = System.Math.Sqrt(System.Math.Pow(a, 2.0) + System.Math.Pow(b, 2.0));
			//calc hue angle
			h = CIE_Cab_hab_Algorithm(a, b);
		}

		/// <summary>
		/// Shared with the CMC difference, which needs hab in degrees in [0, 360].
		/// </summary>
		internal static double CIE_Cab_hab_Algorithm(double astar, double bstar)
		{
			// Values within 0.005 of the neutral axis return hue 0 instead of an unstable angle.
			if (System.Math.Abs(astar) < 0.005 && System.Math.Abs(bstar) < 0.005)
			{
				return 0.0;
			}
			else
			{
				double habAngle;
				if (astar == 0)
				{
					if (bstar >= 0) { habAngle = System.Math.PI / 2.0; }
					else { habAngle = -System.Math.PI / 2.0; }
				}
				else
				{
					// Atan(b/a) alone is limited to [-90, 90] degrees; the quadrant fixes below
					// widen it.
					habAngle = System.Math.Atan(bstar / astar);    //habAngle is [-90;90]
				}
				// Example: a=-1, b=1 gives Atan=-45 degrees, plus 180 gives 135.
				if (astar < 0)                       //adjust to [90°;270°]
				{
					habAngle += System.Math.PI;    //habAngle [90; 270]
				}
				else if (bstar < 0)                   //adjust to [270°;360°]
				{
					habAngle += (2.0 * System.Math.PI);    //habAngle is [270; 360]
				}

				return habAngle / System.Math.PI * 180.0;

			}
		}
	}
}
