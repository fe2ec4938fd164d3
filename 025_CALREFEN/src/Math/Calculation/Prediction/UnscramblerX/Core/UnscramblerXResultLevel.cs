using System;
using CALREFEN.Extensions;
namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    /// <summary>
    /// Backed by uint, so a negative level cannot be expressed. Each member's number equals its
    /// suffix, 0 to 5.
    /// </summary>
    public enum UnscramblerXResultLevel : uint
    {

        /*!
            Required model matrices (e.g. loadings and beta coefficients for full calibration models)
         */
        Level0 = 0,
        /*!
            Addition raw data such predicted data and model input data (for all but batch documents).
         */
        Level1 = 1,
        /*!
            Task specific results, such as residuals and diagnostic plots.
         */
        Level2 = 2,
        Level3 = 3,

        Level4 = 4,

        Level5 = 5
    }
}
