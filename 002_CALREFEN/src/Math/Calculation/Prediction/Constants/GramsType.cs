/*
 * Byte-backed codes for the kind of spectrum values; the codes are fixed and not contiguous, and
 * the default value 0 is _Unknown.
 */
using CALREFEN.Babel;
using System;

namespace CALREFEN.Math.Calculation.Prediction.Constants
{
    [CALREFEN.Common.Reflection.ReflectionKnownType(typeof(GramsType))]
    public enum GramsType : byte
    {
        Absorbance        = 2,
        
        Log1R             = 10,
        
        Energy            = 14,
        
        Transmission      = 128,
        
        Reflectance       = 129,

        // No Grams type given; number chosen here.
        _Unknown          = 0
    };
}
