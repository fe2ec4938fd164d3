/*
 * Holds three prediction settings: result level, outlier detection and pretreatments. It converts
 * them to and from the option structs the two native engines take, encoding each flag as 1 or 0.
 */
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core
{
    internal class UnscramblerXOptions
    {
        /// <summary>
        /// Builds the settings from managed values, for passing to SetOptions on a wrapper.
        /// </summary>
        public UnscramblerXOptions(UnscramblerXResultLevel resultLevel, bool outlierDetection, bool doPretreatments)
        {
            ResultLevel = resultLevel;
            OutlierDetection = outlierDetection;
            DoPretreatments = doPretreatments;
        }

        public UnscramblerXOptions(UnscramblerXPredictionEngineAPI.TOptions options)
        {
            ResultLevel = (UnscramblerXResultLevel)options.ResultLevel;
            // Only a stored 1 reads as true; any other number reads as false.
            OutlierDetection = options.OutlierDetection == 1;
            DoPretreatments = options.DoPretreatments == 1;
        }

        public UnscramblerXResultLevel ResultLevel { get; }
        public bool OutlierDetection { get; }
        public bool DoPretreatments { get; }

        public UnscramblerXPredictionEngineAPI.TOptions ToPredictionEngineStruct()
        {
            // VersionID is the literal 1 here, while ToEngineStruct takes
            // UnscramblerXEngineAPI.OptionsVersion. _Reserved keeps its default in both structs.
            return new UnscramblerXPredictionEngineAPI.TOptions
            {
                VersionID = 1,
                ResultLevel = (uint) ResultLevel,
                OutlierDetection = (uint) (OutlierDetection ? 1 : 0),
                DoPretreatments = (uint) (DoPretreatments ? 1 : 0)
            };
        }

        public UnscramblerXEngineAPI.TOptions ToEngineStruct()
        {
            return new UnscramblerXEngineAPI.TOptions
            {
                VersionID = UnscramblerXEngineAPI.OptionsVersion,
                ResultLevel = (uint) ResultLevel,
                OutlierDetection = (uint) (OutlierDetection ? 1 : 0),
                DoPretreatments = (uint) (DoPretreatments ? 1 : 0)
            };
        }
    }
}
