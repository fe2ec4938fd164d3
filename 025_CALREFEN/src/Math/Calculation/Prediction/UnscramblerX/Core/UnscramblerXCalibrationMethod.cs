using System;
using CALREFEN.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    /// <summary>
    /// Values are explicit, 1 to 8, with no zero member. default(UnscramblerXCalibrationMethod) is
    /// 0 and matches no named method, so an uninitialised value needs its own check.
    /// </summary>
    public enum UnscramblerXCalibrationMethod
    {
        /* Quantitative calibration methods. */
        CALMETHOD_PCA =			1,	/* Principle Component Analysis */
        CALMETHOD_PCR =			2,	/* Principle Component Regression */
        CALMETHOD_PLS =			3,	/* Partial Least Squares */
        CALMETHOD_MLR =			4,	/* Multiple Linear Regression */

        /* Qualitative calibration methods. */
        CALMETHOD_LDA =			5,	/* Linear Discriminant Analysis */
        CALMETHOD_SVM =			6,	/* Support Vector Machine Classifier */
        CALMETHOD_SVMR =		7,	/* Support Vector Machine Regression */

        /* Batch calibration methods. */
        CALMETHOD_BATCH =		8,	/* Batch Prediction / Classification. */

        /* Qualitative methods the model checks name; numbers chosen here. */
        CALMETHOD_CLASSIS =		9,
        CALMETHOD_KNN =			10
    }
}
