/*
 * A prediction calculation that turns an input spectrum into values for each model component,
 * using a model file run by a native engine wrapper. OnInit picks the wrapper. OnRefresh writes
 * the model to a temp file, chooses the sub-model, reads spectrum settings from a side .amf file,
 * opens the model and declares one output per component and result type. OnCalculate then adapts
 * the spectrum, predicts, and reads only the result matrices that enabled outputs need.
 * _modelFilePath, _modelInfo and _components are set by OnRefresh and read by OnCalculate, so a
 * successful refresh must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.IO.INI;
using CALREFEN.Math.Calculation.Prediction.Constants;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Core;
using CALREFEN.Math.Calculation.Prediction.UnscramblerX.Properties;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX
{
    [Calculation("OLUPX", "Prediction")]
    [ReflectionKnownType(typeof(NamedByteDataCollection))]
    [ReflectionKnownType(typeof(GramsType))]
    public class UnscramblerXPrediction : CalculationBase
    {
        /// <summary>
        /// These names serve both as property attribute arguments and as keys into Options and
        /// ChangeProperty.
        /// </summary>
        public static class PropertyCategories
        {
            public const string CalibrationFile = nameof(CalibrationFile);
            public const string Normalization = nameof(Normalization);
        }

        public static class PropertyNames
        {
            public const string ModelFile = nameof(ModelFile);
            public const string Model = nameof(Model);
            public const string Normalization = nameof(Normalization);
            public const string InterpolationStart = nameof(InterpolationStart);
            public const string InterpolationEnd = nameof(InterpolationEnd);
            public const string InterpolationStep = nameof(InterpolationStep);
            public const string Password = nameof(Password);
        }

        public UnscramblerXPrediction()
        {
            // Starts with an empty collection so that OnRefresh reports a missing model instead of
            // failing on null.
            ModelFile = new NamedByteDataCollection();
        }

        [Property(PropertyNames.ModelFile, "Model File", PropertyCategories.CalibrationFile, "Model file for the prediction engine.", FileExtensions = new[] {"Unscrambler X", "unsb;unsbx" })]
        public NamedByteDataCollection ModelFile { get; set; }

        [Property(PropertyNames.Password, "Model password", PropertyCategories.CalibrationFile, "Password for the model file.", "", IsVisible = false)]
        public string Password { get; set; }

        [Property(PropertyNames.Model, "Model", PropertyCategories.CalibrationFile, "The sub-model of the model file to use.", "", IsVisible = false)]
        public string Model { get; set; }

        [Property(PropertyNames.Normalization, "Normalization", PropertyCategories.Normalization, "The necessary normalization of the model input spectrum.", GramsType._Unknown)]
        public GramsType NormalizationType { get; set; }

        [Property(PropertyNames.InterpolationStart, "Interpolation start", PropertyCategories.Normalization, "The start wavelength of the model input spectrum.", 950.0)]
        public double InterpolationStart { get; set; }

        [Property(PropertyNames.InterpolationEnd, "Interpolation end", PropertyCategories.Normalization, "The start wavelength of the model input spectrum.", 1650.0)]
        public double InterpolationEnd { get; set; }

        [Property(PropertyNames.InterpolationStep, "Interpolation step", PropertyCategories.Normalization, "The equidistant wavelength step of the model input spectrum between start and end wavelength.", 2.0)]
        public double InterpolationStep { get; set; }

        /// <summary>
        /// Name of the single spectrum input, registered in OnRefresh and looked up in OnCalculate.
        /// </summary>
        private const string InputSpectrumInfo = "Spectrum";

        /// <summary>
        /// Section and keys read from the .amf INI file by ImportAmf.
        /// </summary>
        private const string SpectrumINICategory = "Spectrum";

        private const string InterpolationStartINIKey = "XMin";

        private const string InterpolationEndINIKey = "XMax";

        private const string InterpolationStepINIKey = "XStep";

        private const string NormalizationTypeINIKey = "Normalization";

        /// <summary>
        /// The .amf path is the model path with its extension replaced by this one.
        /// </summary>
        private const string AMFileExtension = ".amf";

        /// <summary>
        /// Created in OnInit and set to null in OnDeInit.
        /// </summary>
        private IUnscramblerXWrapper _wrapper;

        private string _modelFilePath;

        private UnscramblerXModelInfo _modelInfo;

        private string[] _components;

        /// <summary>
        /// Cleared by OnInit and OnDeInit, so the first calculation after either one narrows the
        /// engine's result level again.
        /// </summary>
        private bool _resultLevelSet;

        /// <summary>
        /// Set only for container files. It is kept so that OnDeInit can delete the temp copy of
        /// the inner model.
        /// </summary>
        private PredictionDataFile _predictionData;

        /// <summary>
        /// Returns null on success, or a one-element array that names the property the user must
        /// fix.
        /// </summary>
        protected override ModelCheckResult[] OnRefresh()
        {
            // Registered before any early return, so the input exists even when no model is set.
            AddInput(InputSpectrumInfo, ResultType.Spectrum);

            if (ModelFile == null || ModelFile.IsEmpty)
            {
                return new[] { CreateRefreshResult(nameof(Resources.Product_Calculation_PredictionProperties_ModelFileNotSet), PropertyNames.ModelFile) };
            }

            try
            {
                _modelFilePath = ModelFile.SaveToTemp();
                // A name ending in "x" is treated as a container. Its inner prediction data is
                // written to a second temp file, which replaces _modelFilePath. For example,
                // "m.unsbx" is unpacked, while "m.unsb" is used as saved.
                if (ModelFile.Name.EndsWith("x"))
                {
                    _predictionData = PredictionDataFile.LoadPredictionData(_modelFilePath);
                    _modelFilePath = _predictionData.PredictionData.SaveToTemp();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return new[] { CreateRefreshResult(e.Message, PropertyNames.ModelFile) };
            }

            string[] availableModels;
            try
            {
                availableModels = _wrapper.GetAvailableModels(_modelFilePath, Password);
            }
            catch (UnscramblerXPredictionEngineException e)
            {
                // A password error reveals the hidden Password property and points the result at
                // it. Any other engine error propagates.
                if(e.Error == UnscramblerXPredictionEngineErrorCode.OLPERR_PASSWORD)
                {
                    Options[PropertyNames.Password].IsVisible = true;
                    return new[] { CreateRefreshResult(Resources.Execution_PredictionCalculation_PasswordProtected_Message, PropertyNames.Password)};
                }
                throw;
            }

            // With no models, this is an error. With one, it is chosen and the Model choice is
            // hidden. With several, they are offered as choices, and the current Model is kept
            // only if it is among them.
            if (availableModels.Length == 0)
            {
                return new[] { CreateRefreshResult(Resources.Execution_PredictionCalculation_NoModels_Message, PropertyNames.ModelFile) };
            }
            else if (availableModels.Length == 1)
            {
                Model = availableModels[0];
                ChangeProperty(PropertyNames.Model, false);
            }
            else
            {
                ChangeProperty(PropertyNames.Model, true, availableModels);
                if (!Array.Exists(availableModels, (x) => x.Equals(Model)))
                {
                    return new[] { CreateRefreshResult(Resources.Execution_PredictionCalculation_NoMatchingModel_Message, PropertyNames.Model) };
                }
            }

            // Overwrites the normalization and interpolation properties from a matching .amf file,
            // if one exists.
            ImportAmf();

            _wrapper.SetFile(_modelFilePath, Model, Password);

            _modelInfo = _wrapper.GetModelInfo();
            // The calibration method is checked before names are read, so a model with an
            // unsupported method declares no outputs.
            if (!_modelInfo.CalibrationMethod.IsValidPredictionMethod())
            {
                return new[] { CreateRefreshResult(Resources.Execution_PredictionCalculation_InvalidModelMethod_Message, PropertyNames.Model) };
            }
            _components = _wrapper.GetAllYNames();

            // Starts with the model's full result level so that every output can be declared.
            // SetResultLevel narrows it later.
            var resultLevel = _modelInfo.GetResultLevel();
            _wrapper.SetOptions(new UnscramblerXOptions(resultLevel));

            foreach (var component in _components)
            {
                foreach (var resultType in resultLevel.GetAvailableResultTypes())
                {
                    // Output names are "<component> <result description>". Example: two components
                    // and three result types give six outputs. The last argument is true only for
                    // YPredicted outputs.
                    AddOutput(component + " " + resultType.ToDescription(),
                        ResultType.Number, component, resultType == UnscramblerXResultType.YPredicted);
                }
            }

            return null;
        }


        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            // Deferred to the first calculation, once the user has enabled or disabled outputs.
            if(!_resultLevelSet)
            {
                SetResultLevel();
            }

            var returnValue = new ResultCollection();

            var spectrum = GetInput(inputs, Inputs[InputSpectrumInfo]) as ISpectrumResult;
            // A missing spectrum yields empty results, and the engine is not called.
            if (spectrum == null || spectrum.Value == null)
            {
                return new ResultCollection();
            }

            // Resamples the spectrum to the model's grid, then casts it to float as a single-row
            // matrix.
            var adaptedSpectrum = PredictionHelper.AdaptSpectrum(spectrum.Value, NormalizationType, InterpolationStart, InterpolationEnd, InterpolationStep);
            var floatSpectrum = new float[1][];
            floatSpectrum[0] = new float[adaptedSpectrum.Length];
            for(var i = 0; i < adaptedSpectrum.Length; i++)
            {
                floatSpectrum[0][i] = (float) adaptedSpectrum[i];
            }

            _wrapper.Predict(floatSpectrum);

            foreach (var resultType in _modelInfo.GetResultLevel().GetAvailableResultTypes())
            {
                // Fetched at most once per result type, and only when some enabled output needs
                // it.
                float[][][] resultMatrix = null;

                foreach (var component in _components)
                {
                    var fullResultName = component + " " + resultType.ToDescription();

                    var outputDefinition = Outputs[fullResultName];
                    if (outputDefinition != null && outputDefinition.IsEnabled)
                    {
                        if (resultMatrix == null)
                        {
                            resultMatrix = _wrapper.GetResultMatrix(resultType);
                        }

                        // A component-dependent type is indexed by the component's position in
                        // _components. Any other type uses the last column. The value taken is the
                        // last plane of row 0. Example: with components ["A","B"], B's
                        // column-dependent result comes from column 1.
                        var componentIndex = resultType.IsComponentDependant() ? 
                            Array.IndexOf(_components, component) : resultMatrix[0].Length-1;
                        var result = resultMatrix[0][componentIndex];
                        returnValue.Add(spectrum.CreateDoubleResult(outputDefinition.Output.Clone(), result[result.Length - 1]));
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Collects every result type that has at least one enabled output, and asks the engine
        /// only for the lowest result level that covers them all.
        /// </summary>
        private void SetResultLevel()
        {
            var resultTypes = new List<UnscramblerXResultType>();
            foreach (var resultType in _modelInfo.GetResultLevel().GetAvailableResultTypes())
            {
                foreach (var component in _components)
                {
                    var fullResultName = component + " " + resultType.ToDescription();

                    var outputDefinition = Outputs[fullResultName];
                    if (outputDefinition != null && outputDefinition.IsEnabled && 
                        outputDefinition.IsEnabled && !resultTypes.Contains(resultType))
                    {
                        resultTypes.Add(resultType);
                    }
                }
            }
            var resultLevel = resultTypes.ToArray().GetLowestResultLevelForTypes();
            _wrapper.SetOptions(new UnscramblerXOptions(resultLevel));
            _resultLevelSet = true;
        }

        /// <summary>
        /// Tries Engine.UnscramblerXEngineWrapper first and falls back to the prediction-engine
        /// wrapper. If both fail, the first wrapper's exception is rethrown.
        /// </summary>
        protected override bool OnInit()
        {
            try
            {
                _wrapper = new Engine.UnscramblerXEngineWrapper();
                _wrapper.Init();
            }
            catch(Exception first)
            {
                try
                {
                    _wrapper = new PredictionEngine.UnscramblerXPredictionEngineWrapper();
                    _wrapper.Init();
                }
                catch
                {
                    throw first;
                }
            }

            _resultLevelSet = false;

            return true;
        }

        /// <summary>
        /// Errors are logged, not thrown. The temp files are deleted before the engine session is
        /// closed.
        /// </summary>
        protected override void OnDeInit()
        {
            _resultLevelSet = false;
            try
            {
                _predictionData?.PredictionData.DeleteFromTemp();
                ModelFile.DeleteFromTemp();
                _wrapper.DeInit();
                _wrapper = null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Example: for "temp/model.unsb", the extension ".unsb" is found at its last occurrence,
        /// giving "temp/model.amf". If there is no such file, the properties keep their values.
        /// </summary>
        private void ImportAmf()
        {
            var modelFileInfo = new FileInfo(_modelFilePath);
            var extension = modelFileInfo.Extension;
            var path = modelFileInfo.FullName;
            var index = path.LastIndexOf(extension, StringComparison.InvariantCulture);
            var amfFileName = path.Substring(0, index) + AMFileExtension;
            if (!new FileInfo(amfFileName).Exists)
            {
                return;
            }
            try
            {
                // If parsing fails partway, the properties already assigned keep their new values,
                // but no ChangeProperty call is made.
                var file = new FileIniDataParser();
                var data = file.LoadFile(amfFileName);
                InterpolationStart = data[SpectrumINICategory][InterpolationStartINIKey].ToDouble();
                InterpolationEnd = data[SpectrumINICategory][InterpolationEndINIKey].ToDouble();
                InterpolationStep = data[SpectrumINICategory][InterpolationStepINIKey].ToDouble();
                // The integer is narrowed to a byte before the cast to GramsType.
                NormalizationType = (GramsType)(byte)data[SpectrumINICategory][NormalizationTypeINIKey].ToInteger();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return;
            }

            // Change notifications are sent only after all four values have been read.
            ChangeProperty(PropertyNames.InterpolationStart);
            ChangeProperty(PropertyNames.InterpolationEnd);
            ChangeProperty(PropertyNames.InterpolationStep);
            ChangeProperty(PropertyNames.Normalization);
        }
    }
}
