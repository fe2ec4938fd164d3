/*
 * Maps calculation type names to the factories that build them and filters those types through
 * optional inclusion and exclusion lists read from app settings. When a factory is registered, it
 * is recorded for each type it offers that no earlier factory has claimed. CreateCalculation and
 * GetAvailableCalculations both apply the same filter, so a filtered type can neither be created
 * nor listed. RefreshDescription creates a calculation, applies a description to it and reads the
 * updated description back, turning failures during that step into model check results.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Calculation
{
    internal class CalculationProvider : ICalculationProvider
    {
        public List<string> CalculationInclusionList { get; set; }
        public List<string> CalculationExclusionList { get; set; }

        public CalculationProvider() : this(new MathCalculationFactory())
        {
        }

        /// <summary>
        /// Maps each calculation type to the first registered factory that offers it; creation
        /// looks up the factory here and listing walks it.
        /// </summary>
        private readonly Dictionary<string, ICalculationFactory> _calculationCache =
            new Dictionary<string, ICalculationFactory>();

        public CalculationProvider(MathCalculationFactory mathCalculationFactory)
        {
            // With the UseAllCalculations command line option both lists are null, which
            // IsValideCalculationType treats as no filtering at all.
            if (ApplicationSettings.IsCommandLineArgSpecified(ApplicationSettings.CommandLineOptions.UseAllCalculations))
            {
                CalculationInclusionList = null;
                CalculationExclusionList = null;
            }
            else
            {
                // Otherwise each list is read from its own semicolon-separated app setting.
                CalculationInclusionList = ApplicationSettings.GetAppSettingListSeparatedBySemicolon(ApplicationSettings.AppConfigSettingKeys.CalculationInclusionList);
                CalculationExclusionList = ApplicationSettings.GetAppSettingListSeparatedBySemicolon(ApplicationSettings.AppConfigSettingKeys.CalculationExclusionList);
            }
            // The math factory is registered before any other, so its types win over duplicates
            // added later.
            AddCalculationFactory(mathCalculationFactory);
        }

        public void ScanForAvailableCalculationFactories(string[] pathToAssemblies)
        {
            throw new NotImplementedException();
        }

        public void AddCalculationFactory(ICalculationFactory factory)
        {
            foreach (var calculation in factory.GetAvailableCalculations())
            {
                // A type already in the cache keeps its earlier factory; e.g. if factories A and
                // then B both offer "X", CreateCalculation("X") uses A.
                if (!_calculationCache.ContainsKey(calculation.CalculationType))
                {
                    _calculationCache.Add(calculation.CalculationType, factory);
                }
            }
        }

        public ICalculation CreateCalculation(string calculationType)
        {
            // Empty or whitespace-only names are rejected with ArgumentNullException too, before
            // any lookup.
            if(string.IsNullOrWhiteSpace(calculationType)) {throw new ArgumentNullException(nameof(calculationType));}

            // A type that is registered but filtered out by the inclusion or exclusion list fails
            // the same way as an unknown type.
            if (!IsCalculationAvailable(calculationType))
            {
                throw new CalculationException("Calculation type '{0}' not available",calculationType);
            }

            return _calculationCache[calculationType].CreateCalculation(calculationType);
        }

        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            var availableCalculations = new CalculationDescriptionCollection();
            // The cache holds a factory once per type it supplies, so visited factories are
            // tracked to query each one only once; a type offered by two factories is listed from
            // both.
            var addedFactories = new List<ICalculationFactory>();
            foreach (var factory in _calculationCache)
            {
                if (!addedFactories.Contains(factory.Value))
                {
                    addedFactories.Add(factory.Value);
                    foreach (var calculation in factory.Value.GetAvailableCalculations())
                    {
                        if (IsValideCalculationType(calculation.CalculationType))
                        {
                            availableCalculations.Add(calculation);
                        }
                    }
                }
            }
            return availableCalculations;
        }
      
        public CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription)
        {
            // Creation errors here, such as an unknown or filtered type, occur before the try
            // block and reach the caller as exceptions rather than as model check results.
            var calculation = CreateCalculation(calculationDescription.CalculationType);
            if (calculation == null)
            {
                throw new NotSupportedException($"The calculation of type {calculationDescription.CalculationType} is not supported.");
            }

            // Every type except the literal "SCOUT" is initialized before and deinitialized after
            // the description is applied.
            var isSimulated = calculationDescription.CalculationType != "SCOUT";
            try
            {
                if (isSimulated)
                {
                    calculation.Init();
                }
                
                // SetDescription runs before GetDescription in this initializer, so the returned
                // description reflects what was just applied.
                var result = new CalculationDescriptionRefreshResult
                {
                    ModelCheckResults = calculation.SetDescription(calculationDescription),
                    UpdatedDescription = calculation.GetDescription()
                };

                if (isSimulated)
                {
                    calculation.DeInit();
                }

                return result;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and returned as one model check result, with the
                // calculation's general source, together with the caller's description unchanged.
                Common.Logging.Logger.Error(ex);
                var result = new CalculationDescriptionRefreshResult
                {
                    ModelCheckResults = new[]
                    {
                        new Common.Data.ModelCheckResult()
                        {
                            Message = ex.Message,
                            Source =
                                CalculationDescription.EncodeModelCheckResultGeneralSource(
                                    calculation.Name)
                        }
                    },
                    UpdatedDescription = calculationDescription
                };
                return result;
            }
        }

        #region Private Methods

        private bool IsCalculationAvailable(string calculationType)
        {
            return IsValideCalculationType(calculationType) && _calculationCache.ContainsKey(calculationType);
        }

        private bool IsValideCalculationType(string calculationType)
        {
            // An inclusion list that is null or empty allows every type; a non-empty list allows
            // only its own entries, matched case-sensitively.
            if (CalculationInclusionList != null && CalculationInclusionList.Count > 0)
            {
                if (!CalculationInclusionList.Contains(calculationType))
                {
                    return false;
                }
            }

            // Exclusion is checked after inclusion, so a type on both lists is rejected.
            if (CalculationExclusionList != null && CalculationExclusionList.Contains(calculationType))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
