/*
 * Carries the model facts a native engine reports, in managed form: calibration method, X and Y
 * variable counts, model type and signature flag. It can be built from either engine's TModelInfo
 * and written back as the prediction engine's struct. It also combines the method and model-type
 * caps into one result level.
 */
using System;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    internal class UnscramblerXModelInfo
    {
        public UnscramblerXModelInfo(UnscramblerXPredictionEngineAPI.TModelInfo modelInfo)
        {
            // Native integers are cast straight into the enums, so a value with no named member
            // passes through unchanged.
            CalibrationMethod = (UnscramblerXCalibrationMethod) modelInfo.CalMethod;
            XValuesCount = modelInfo.NumXVars;
            YValuesCount = modelInfo.NumYVars;
            ModelType = (UnscramblerXModelType) modelInfo.ModelSize;
            // Only a native value of exactly 1 reads as signed.
            IsSigned = modelInfo.DigitalSigned == 1;
        }

        public UnscramblerXModelInfo(UnscramblerXEngineAPI.TModelInfo modelInfo)
        {
            CalibrationMethod = (UnscramblerXCalibrationMethod) modelInfo.CalMethod;
            XValuesCount = modelInfo.NumXVars;
            YValuesCount = modelInfo.NumYVars;
            ModelType = (UnscramblerXModelType) modelInfo.ModelSize;
            IsSigned = modelInfo.DigitalSigned == 1;
        }

        public UnscramblerXCalibrationMethod CalibrationMethod { get; }
        public int XValuesCount { get; }
        public int YValuesCount { get; }
        public UnscramblerXModelType ModelType { get; }
        public bool IsSigned { get; }

        public UnscramblerXPredictionEngineAPI.TModelInfo ToStruct()
        {
            // Fields not named in the initializer, such as the component and sample counts, stay
            // at their default zero or null values.
            return new UnscramblerXPredictionEngineAPI.TModelInfo
            {
                VersionID = 3,
                NumXVars = XValuesCount,
                NumYVars = YValuesCount,
                CalMethod = (int) CalibrationMethod,
                ModelSize = (uint) ModelType,
                DigitalSigned = IsSigned ? 1 : 0
            };
        }

        /// <summary>
        /// Takes the smaller of the two caps by enum value. For example, a Short model with a
        /// non-MLR method gives min(Level1, Level5) = Level1, and an MLR method on any model type
        /// gives Level0.
        /// </summary>
        public UnscramblerXResultLevel GetResultLevel()
        {
            var calibrationMaximum = CalibrationMethod.GetMaximumResultLevel();
            var modelTypeMaximum = ModelType.GetMaximumResultLevel();

            return modelTypeMaximum < calibrationMaximum ? modelTypeMaximum : calibrationMaximum;
        }
    }
}
