/*
 * Maps calculation type names to the factory that builds them, and filters those types through an
 * inclusion list and an exclusion list read from application settings, unless a command-line
 * option turns filtering off. AddCalculationFactory fills the type-to-factory map, and both
 * CreateCalculation and GetAvailableCalculations consult that map and the filter.
 * RefreshDescription creates a calculation and first primes a result-ID cache from the
 * description's outputs. It then lets the calculation apply the description and copies the cached
 * IDs back onto the returned description. As a result, an output seen before under the same cache
 * id and inputs keeps its earlier ResultID.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    ///  Provider for calculation functions.
    /// </summary>
    internal class CalculationProvider : ICalculationProvider
    {
        /// <summary>
        /// Once the result-ID cache grows past this many entries, it is cut down to the 5000 most
        /// recently refreshed ones.
        /// </summary>
        private const int ResultIdCacheMaxSize = 10000;

        /// <summary>
        /// Several keys can point to the same factory instance, one key for each type that factory
        /// offers.
        /// </summary>
        private readonly Dictionary<string, ICalculationFactory> _calculationCache =
            new Dictionary<string, ICalculationFactory>();

        /// <summary>
        /// specific list of calculation types to be provided (semicolon-separated)
        /// </summary>
        public List<string> CalculationInclusionList { get; set; }

        /// <summary>
        /// specific list of calculation types to be excluded from the available list (semicolon-separated)
        /// </summary>
        public List<string> CalculationExclusionList { get; set; }

        /// <summary>
        /// CTOR
        /// </summary>
        public CalculationProvider() : this(new MathCalculationFactory())
        {

        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="mathCalculationFactory">mathematical calc factory</param>
        public CalculationProvider(MathCalculationFactory mathCalculationFactory)
        {
            // With the use-all-calculations option both lists are null, so IsValideCalculationType
            // accepts every type.
            if (ApplicationSettings.IsCommandLineArgSpecified(
                ApplicationSettings.CommandLineOptions.UseAllCalculations))
            {
                CalculationInclusionList = null;
                CalculationExclusionList = null;
            }
            else
            {
                // An empty inclusion list also admits every type, because only a non-empty
                // inclusion list restricts the types.
                CalculationInclusionList =
                    ApplicationSettings.GetAppSettingListSeparatedBySemicolon(
                        ApplicationSettings.AppConfigSettingKeys.CalculationInclusionList, true);
                CalculationExclusionList =
                    ApplicationSettings.GetAppSettingListSeparatedBySemicolon(
                        ApplicationSettings.AppConfigSettingKeys.CalculationExclusionList, true);
            }

            // The parameterless constructor passes a new MathCalculationFactory here, so its types
            // are registered before any factory added later.
            AddCalculationFactory(mathCalculationFactory);
        }

        #region Implementation of ICalculationProvider

        public void AddCalculationFactory(ICalculationFactory factory)
        {
            var descriptions = factory.GetAvailableCalculations();
            foreach (var description in descriptions)
            {
                // The first registration wins: a type that is already mapped keeps its earlier
                // factory, and later duplicates are ignored without error. No filtering happens at
                // registration.
                if (!_calculationCache.ContainsKey(description.CalculationType))
                {
                    _calculationCache.Add(description.CalculationType, factory);
                }
            }
        }

        // A dictionary to store the last result IDs for all output results of calculations

        private Dictionary<string, (Guid resultId, DateTime lastRefreshTime)> _resultIdCache =
            new Dictionary<string, (Guid resultId, DateTime lastRefreshTime)>();

        public ICalculation CreateCalculation(string calculationType)
        {
            // Null, empty and whitespace-only names all raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(calculationType))
            {
                throw new ArgumentNullException("calculationType");
            }

            // The type is refused both when no factory offers it and when the inclusion or
            // exclusion filter rejects it.
            if (!IsCalculationAvailable(calculationType))
            {
                throw new CalculationException("Calculation type '{0}' not available", calculationType);
            }

            return _calculationCache[calculationType].CreateCalculation(calculationType);
        }

        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            var availableCalculations = new CalculationDescriptionCollection();

            // Each factory is queried only once, even though it sits under many keys. A type
            // offered by two registered factories can therefore appear once per factory.
            var usedfactories = new List<ICalculationFactory>();
            foreach (var factory in _calculationCache)
            {
                if (!usedfactories.Contains(factory.Value))
                {
                    usedfactories.Add(factory.Value);
                    var calculations = factory.Value.GetAvailableCalculations();
                    foreach (var descr in calculations)
                    {
                        // Filtering happens here because AddCalculationFactory stores every
                        // advertised type.
                        if (IsValideCalculationType(descr.CalculationType))
                        {
                            availableCalculations.Add(descr);
                        }
                    }
                }
            }

            return availableCalculations;
        }

        public CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId)
        {
            var calc = calculationDescription;

            // This call sits outside the try block, so unknown or filtered types throw to the
            // caller instead of becoming a model-check result.
            var calculation = CreateCalculation(calc.CalculationType);
            if (calculation == null)
            {
                throw new NotSupportedException("The calculation of type " + calc.CalculationType +
                                                " is not supported.");
            }

            // For every type except these two, Init runs before SetDescription and DeInit runs
            // after the IDs are saved.
            var initAndDeInit = calc.CalculationType != "SCOUT" && calc.CalculationType != "SensoLogicPrediction";

            try
            {
                // The cache must be primed before SetDescription, so the save step can find
                // entries keyed on the original description's inputs.
                LoadTheOutputResultIdsFromTheDatabaseCache(calc, idCacheId);

                if (initAndDeInit)
                    calculation.Init();

                var result = new CalculationDescriptionRefreshResult
                {
                    ModelCheckResults = calculation.SetDescription(calc)
                };

                // The lookup keys on calc, the input description, not on the one returned by
                // GetDescription.
                result.UpdatedDescription = SaveTheOutputResultIDsToTheDatabase(calculation.GetDescription(), calc, idCacheId);

                // DeInit runs only on the success path. An exception thrown after Init goes
                // straight to the catch block.
                if (initAndDeInit)
                    calculation.DeInit();

                return result;
            }
            catch (Exception ex)
            {
                // The failure is logged and turned into a single model-check result, and the
                // unchanged input description is returned.
                Logger.Error(ex);
                return new CalculationDescriptionRefreshResult()
                {
                    ModelCheckResults = new[]
                    {
                        new ModelCheckResult
                        {
                            Message = ex.GetLocalizableMessageString(),
                            Source = CalculationDescription.EncodeModelCheckResultGeneralSource(calculation.Name)
                        }
                    },
                    UpdatedDescription = calc
                };
            }
        }

        #endregion

        #region Private helpers

        private bool IsCalculationAvailable(string calculationType)
        {
            return IsValideCalculationType(calculationType) && _calculationCache.ContainsKey(calculationType);
        }

        private bool IsValideCalculationType(string calculationType)
        {
            // The exclusion list applies even to included types. Example: inclusion "A;B" with
            // exclusion "B" leaves only A valid.
            if (CalculationInclusionList != null && CalculationInclusionList.Count > 0 && !CalculationInclusionList.Contains(calculationType))
            {
                return false;
            }

            if (CalculationExclusionList != null && CalculationExclusionList.Contains(calculationType))
            {
                return false;
            }

            return true;
        }

        private void LoadTheOutputResultIdsFromTheDatabaseCache(CalculationDescription description, string idCacheId)
        {
            // don't do this for Sequences, as Outputs of contained Calculations may be reflected
            // as Outputs of the Sequence itself!

            if (description.CalculationType == "Sequence")
                return;

            var OutputResultDefinitions =
                    description.Outputs.OfType<OutputResultDefinition>().Select(x => x.Output).Where(x => x != null).ToList();

            foreach (var output in OutputResultDefinitions)
            {
                // An existing entry keeps its ID and only has its timestamp refreshed; a new entry
                // takes the output's current ResultID. Example: a first refresh stores ID g1; a
                // later refresh whose output carries g2 still keeps g1.
                if (_resultIdCache.TryGetValue(OutputResultIDDatabaseCacheKey(output, description, idCacheId), out var ritemp))
                {
                    _resultIdCache[OutputResultIDDatabaseCacheKey(output, description, idCacheId)] =
                        (ritemp.resultId, CalrefenDateTime.UtcNow);
                }
                else
                {
                    _resultIdCache[OutputResultIDDatabaseCacheKey(output, description, idCacheId)] =
                        (output.ResultID, CalrefenDateTime.UtcNow);
                }
            }

            if (_resultIdCache.Count > ResultIdCacheMaxSize)
            {
                // Entries touched just above carry the current time, so they survive the cut.
                // Example: 10001 entries shrink to the 5000 newest.
                _resultIdCache = _resultIdCache.OrderByDescending(x => x.Value.lastRefreshTime).Take(5000)
                    .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        private CalculationDescription SaveTheOutputResultIDsToTheDatabase(CalculationDescription updatedDescription,
            CalculationDescription description, string idCacheId)
        {
            // don't do this for Sequences, as Outputs of contained Calculations may be reflected
            // as Outputs of the Sequence itself!

            if (description.CalculationType == "Sequence")
                return updatedDescription;

            // A null updated description passes through as null.
            if (updatedDescription == null)
                return null;

            var OutputResultDefinitions =
                updatedDescription.Outputs.OfType<OutputResultDefinition>().Select(x => x.Output).Where(x => x != null)
                    .ToList();

            foreach (var output in OutputResultDefinitions)
            {
                if (_resultIdCache.TryGetValue(OutputResultIDDatabaseCacheKey(output, description, idCacheId), out var ritemp))
                {
                    // Outputs with no cache entry keep whatever ID the calculation assigned.
                    output.ResultID = ritemp.resultId;
                }
            }

            return updatedDescription;
        }

        /// <summary>
        /// Returns the appropriate "result_name" for the result database.
        /// </summary>
        /// <param name="output">result definition</param>
        /// <param name="description">calculation description whose inputs are part of the key</param>
        /// <param name="idCacheId">cache id</param>
        /// <returns></returns>
        private string OutputResultIDDatabaseCacheKey(ResultDescription output, CalculationDescription description, string idCacheId)
        {
            // The key has the form "X >> g / [Type] / qualified name", where g is the single
            // input's ResultID. With zero inputs or two or more inputs, g is replaced by
            // "Multiple". With one input whose Output is null, g is replaced by "Not set". The
            // invariant culture keeps keys identical across UI languages.
            var inputs = description.Inputs.Count == 1
                ? description.Inputs[0].Output?.ResultID.ToString() ?? "Not set"
                : "Multiple";

            return $"{idCacheId} >> {inputs} / [{output.ResultType}] / {output.GetLocalizedQualifiedName(System.Globalization.CultureInfo.InvariantCulture, " / ")}";
        }

        #endregion
    }
}
