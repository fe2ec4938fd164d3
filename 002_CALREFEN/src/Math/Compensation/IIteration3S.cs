/*
 * Declares three bool-returning Create3S overloads under one name. The first works on in-memory
 * dark and bright arrays and returns all of its outputs through out parameters. The other two take
 * dark and bright paths plus a result root path and a module number.
 */
using System;

namespace CALREFEN.Math.Compensation
{
    public interface IIteration3S
    {
        event EventHandler<Iteration3SProgressChangedEventArgs> Iteration3SProgressChanged;
        
        bool Create3S(
            double[,] dblEnDark,
            double[,] dblEnBright,
            double[] xValuesOfCorrFunction,
            double startS,
            double endS,
            int numberSteps,
            int nMaxIterate,
            double startWave,
            double endWave,
            out double[,] dblCorr,
            out double[,] dblResiduenInvers,
            out double[,] dblCorrFunction,
            out double[,] dblCorrRes,
            out double[,] dblUnCorrRes,
            out double dblOptPerformance,
            out double optS1,
            out double optS3,
            out double plausibilityCheck);

        /// <summary>
        /// This path-based variant has no wavelength window or iteration limit; the longer overload
        /// below adds startWave, endWave and nMaxIterate.
        /// </summary>
        bool Create3S(
            string pathDark,
            string pathBright,
            string pathRootResult,
            int nModuleNo);

        bool Create3S(
            string pathDark,
            string pathBright,
            string pathRootResult,
            int nModuleNo,
            double startWave,
            double endWave,
            int nMaxIterate);
    }
}
