using System;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    /// <summary>
    /// Numbers are explicit and not contiguous: 14, 15 and 24 are unused. Don't treat them as array
    /// indices or loop over a numeric range. The block comments give dimensions as rows, then
    /// columns. For example, with a loop dimension of 5, HotellingT2Limits is 2 × 5 (lower and
    /// upper per column), InlierLimit is 1 × 5, and QResidualLimits is 2 × 5 or 4 × 5. Per-sample
    /// types have one row per sample, so 20 samples against 256 variables give XResiduals 20 × 256.
    /// FValidationResiduals is the one type described with a single dimension. Description text is
    /// display wording only and is not unique across members.
    /// </summary>
    public enum UnscramblerXResultType
    {
        /*!
           Matrix of total X-residuals. Dimensions: U_NSAMP, loop dimension.
        */
        [Description("X Total Residuals")]
        XTotalResiduals = 1,

        /*!
            Prediction information on a per sample basis. Dimensions: U_NSAMP, U_STDDIM.

         */
        [Description("X Sample Validation Residuals")]
        XSampleValidationResiduals = 2,

        /*!
            Matrix of sample scores. Dimensions: U_NSAMP, loop dimension.
         */
        [Description("Scores")]
        Scores = 3,

        /*!
            Leverages per sample. Dimensions: U_NSAMP, loop dimension.
         */
        [Description("Sample Leverage")]
        SampleLeverage = 4,

        /*!
            Matrix of x-residuals. Dimensions: U_NSAMP, U_NVAR.
         */
        [Description("X Residuals")]
        XResiduals = 5,

        /*!
            Predicted Y values per sample and per Y variable. Dimensions: U_NSAMP, U_NYVAR.

         */
        [Description("Y Predicted")]
        YPredicted = 6,

        /*!
            Deviation from training set of predicted Y value. Dimensions: U_NSAMP, U_NYVAR.

         */
        [Description("Y Deviation")]
        YDeviation = 7,

        /*!
            Matrix of Hotelling's T2. Dimensions: U_NSAMP, loop dimension.
         */
        [Description("Hotelling's T²")]
        HotellingT2 = 8,


        /*!
            Hotelling's T2 limits. Dimensions: 2 (lower / upper), loop dimension.

         */
        [Description("Hotelling's T² Limits")]
        HotellingT2Limits = 9,

        /*!
            Inlier distance limit. Dimensions: 1, loop dimension.
         */
        [Description("Inlier Limit")]
        InlierLimit = 10,

        /*!
            Inlier distance per sample. Dimensions: U_NSAMP, loop dimension.
         */
        [Description("Sample Inlier Distance")]
        SampleInlierDistance = 11,

        /*!
            Q residual limits. Dimensions: 2 (wozt / oz) or 4 (uncertainty limits) x loop dimension.
         */
        [Description("Q Residual Limits")]
        QResidualLimits = 12,

        /*!
            Q residuals per sample.  Dimensions: U_NSAMP, loop dimension.
         */
        [Description("X Sample Q-Residuals")]
        XSampleQResiduals = 13,
        /* 14,15 Are deprecated , Uncertainty ior limits*/

        /*!
            F residual limits .  Dimensions: 2 x loop dimension (LM only: loop dimension from training set).
         */
        [Description("F Residual Limits")]
        FResidualLimits = 16,

        /*!
            F residuals . Dimensions: U_NSAMP.
         */
        [Description("F Validation Residuals")]
        FValidationResiduals = 17,

        /*!
            Q residual contribution from individual variables  . Dimensions: U_NSAMP, U_NVAR.
         */
        [Description("Q Residual Contribution")]
        QResidualContribution = 18,

        /*!
            Hotelling's T2 contribution  from individual variables  . Dimensions: U_NSAMP, U_VAR.
         */
        [Description("Hotelling's T² Contribution")]
        HotellingT2Contribution = 19,

        /*!
            Average model q-residuals contributions per variable. Dimensions: 1, U_NVAR.
         */
        [Description("Model's Average Q-Residual Contribution")]
        ModelAverageQResidualContribution = 20,

        /*!
            Average model T2  contributions per variable. Dimensions: 1, U_VAR.
         */
        [Description("Model's Average Hotelling's T² Contribution")]
        ModelAverageHotellingT2Contribution = 21,

        /*!
            Hotelling's T2 ellipse per PC loop dimension. Dimensions: 4, number of points in ellipse.
         */
        [Description("Hotelling's T² Ellipse")]
        HotellingT2Ellipse = 22,

        // Result type with _CORRECTED is deprecated , backw compatibility

        /*!
            Y-corrected predictions per sample and per Y variable. Dimensions: U_NSAMP, U_NYVAR.
         */
        [Description("Y Predicted Corrected")]
        YPredictedCorrected = 23,

        /* 24 is obsolete - cross val deviance*/

        /*!
            Relative time between samples in specific dimension. Dimensions: U_NSAMP, U_STDDIM.
         */
        [Description("RelativeTime")]
        RelativeTime = 25,

        [Description("Trajectory Model Distance")]
        TrajectoryModelDistance = 26,

        /*!
            Matrix of x-residuals (transform space). Dimensions: U_NSAMP, U_NVAR.
         */
        [Description("Variable Residuals")]
        VariableResiduals = 27,

        [Description("Weighted Beta Coefficients Variance")]
        WeightedBetaCoefficientsVariance = 28,

        /// <summary>
        /// BetaCoefficientsWeighted1 and 2 share the same Description. Only the member itself, or
        /// 29 versus 30, tells them apart, so a lookup by description text is ambiguous.
        /// </summary>
        [Description("Beta Coefficients Weighted")]
        BetaCoefficientsWeighted1 = 29,

        [Description("Beta Coefficients Weighted")]
        BetaCoefficientsWeighted2 = 30,


        [Description("Trajectory Model Distance Limits")]
        TrajectoryModelDistanceLimits = 31,

        [Description("Trajectory F Residuals Limits")]
        TrajectoryFResidualLimits = 32,

        /// <summary>
        /// 33 is the largest value defined here.
        /// </summary>
        [Description("Leverage Limits")]
        LeverageLimits = 33,

        // Component-dependent results the extensions name; numbers chosen here.
        XPerVar = 34,
        XVariance = 35,
        YPredictedPerVar = 36

    }
}
