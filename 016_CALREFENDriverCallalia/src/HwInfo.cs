/*
 * Holds hardware limits and parameters as public fields with no behaviour, and CalibCoeff starts
 * as a five-element array, so it is never null.
 */
using System;

namespace CALREFEN.Driver.Callalia
{
    public class HwInfo
    {
        public UInt32 AverageMin;
        public UInt32 AverageMax;
        public double IntegMin;
        public double IntegMax;
        public Int32 Pixels;
        public Int32 BinningRows;
        public Int32 PhysRows;
        public Int32 IntensityMin;
        public Int32 IntensityMax;
        public UInt32 BurstMax;
        public double[] CalibCoeff = new double[5];
    };
}
