using System;

using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
    /// <summary>
    /// DarkSignalCorrection with Dark spectrum.
    /// </summary>
    public class DarkSignalCompensation
    {
        /// <summary>
        /// DarkSignalCorrection with Dark spectrum.
        /// </summary>
        /// <param name="data2Correct">measurements data.</param>
        /// <param name="dataDark">dark data.</param>
        /// <returns></returns>
        public static SpectralArgument Calculate(SpectralArgument data2Correct, SpectralArgument dataDark, bool preserveSource)
        {
            // Rows are checked up front so a row count mismatch fails before anything is changed,
            // even when the source is modified in place.
            if (data2Correct.Data.Length != dataDark.Data.Length)
            {
                throw new ArgumentOutOfRangeException("DarkSignalCorrection: Row numbers are not equal in data2Correct and dataDark");
            }

            // With preserveSource false the caller's object is changed and returned; rows are then
            // processed in place since the clone, if any, already holds copies.
            var result = preserveSource ? data2Correct.Clone() : data2Correct;
            for (int i = 0; i < result.Data.Length; i++)
            {
                // Column counts are checked per row just before that row is changed, so a mismatch
                // in a later row leaves earlier rows already corrected when working in place.
                if (result.Data[i].Length != dataDark.Data[i].Length)
                {
                    throw new ArgumentOutOfRangeException(string.Format("DarkSignalCorrection: Column numbers are not equal in row {0} of data2Correct and dataDark ({1} != {2})", i, result.Data[i].Length, dataDark.Data[i].Length));
                }

                result.Data[i] = Calculate(result.Data[i], dataDark.Data[i], false);

            }

            return result;
        }

        /// <summary>
        /// Calculates a dark signal compensation.
        /// </summary>
        /// <param name="source">The source data, maybe preserending the original data.</param>
        /// <param name="dark">The dark data.</param>
        /// <param name="preserveSource">If set to <c>true</c> the source elemnts erey untouched and a copy is created.</param>
        /// <returns></returns>
        public static double[] Calculate(double[] source, double[] dark, bool preserveSource)
        {
            // Element k of the result is source[k] minus dark[k]; a dark array shorter than source
            // throws partway through, after earlier elements were already changed.
            var result = preserveSource ? (double[])source.Clone() : source;
            for (int k = 0; k < result.Length; k++)
            {
                result[k] -= dark[k];
            }

            return result;
        }
    }
}
