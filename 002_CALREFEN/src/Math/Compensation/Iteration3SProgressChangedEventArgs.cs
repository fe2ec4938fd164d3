/*
 * Carries the iteration number and S1 value reported with each progress event of an iterative
 * calculation.
 */
using System;

namespace CALREFEN.Math.Compensation
{
    public class Iteration3SProgressChangedEventArgs : EventArgs
    {
        public readonly int Iteration;
        public readonly double S1;

        public Iteration3SProgressChangedEventArgs(int iteration, double s1)
        {
            S1 = s1;
            Iteration = iteration;
        }
    }
}
