/*
 * Keeps a bounded history of values for each enabled calculation output that has a trend ID. After
 * construction, Init creates one trend per such output from the descriptions given to the
 * constructor. AddResult then appends each incoming double result to the trend whose source ID
 * matches, trims that trend to TrendLength and returns a trend result. A result with no matching
 * trend yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class TrendService : ITrendService
    {
        private readonly CalculationDescriptionCollection _calculationDescriptions;
        private readonly List<TrendInformation> _trends;

        public uint TrendLength { get; set; }

        public TrendService(CalculationDescriptionCollection calculationDescriptions)
        {
            // Defaults to 50 when the TrendLength app setting is missing or blank; a value that
            // does not parse as an unsigned integer is logged and the default is kept.
            TrendLength = 50;
            string appSettingTrendLength = ApplicationSettings.GetAppSetting(ApplicationSettings.AppConfigSettingKeys.TrendLength);
            if (!string.IsNullOrWhiteSpace(appSettingTrendLength))
            {
                try
                {
                    TrendLength = uint.Parse(appSettingTrendLength);
                }
                catch (Exception ex)
                {
                    Logger.Warning($"Can not cast app config setting {ApplicationSettings.AppConfigSettingKeys.TrendLength}: '{appSettingTrendLength}'. Set trend length to {TrendLength}. Error was: {ex.Message}");
                }
            }
            _calculationDescriptions = calculationDescriptions;
            _trends = new List<TrendInformation>();
        }

        public void Init()
        {
          foreach (var desc in _calculationDescriptions)
            {
                foreach(var output in desc.Outputs)
                {
                    if(output.IsEnabled &&  output.Output != null)
                    {
                        // Outputs whose trend ID is Guid.Empty have no trend and are skipped.
                        if (!output.Output.TrendID.Equals(Guid.Empty))
                        {
                            _trends.Add(new TrendInformation(output.Output.ResultID, output.Output.TrendID,new Trend(output.OutputType)));
                        }
                    }
                }
            }
        }

        public IResult AddResult(IResult result)
        {
            // Without Info a result cannot be matched to a source, so null is returned.
            if (result.Info == null) return null;

            var resultID = result.Info.ResultID;
            // Only the first trend whose SourceID equals the result ID is updated.
            var trend = _trends.FirstOrDefault(x => x.SourceID.Equals(resultID));
            if(trend == null)
            {
                return null;
            }
            var trendData = trend.Trend;
            // Only double results add an element; any other result still trims the trend and gets
            // a trend result, with no new value added.
            if (result is IDoubleResult doubleResult)
            {
                ((trendData.Elements) as ICollection<TrendElement>).Add(new DoubleTrendElement(doubleResult));
            }
         
            // Oldest elements at index 0 are dropped; e.g. with TrendLength 50 and 51 elements,
            // one is removed.
            while (((trendData.Elements) as ICollection<TrendElement>).Count > TrendLength)
            {
                trendData.Elements.RemoveAt(0);
            }
            // The trend result gets a cloned Info and the same Trend instance that this service
            // keeps updating.
            return result.CreateTrendResult(result.Info.Clone(),trend.Trend);
        }

        public ResultCollection AddResults(ResultCollection results)
        {
            throw new NotImplementedException();
        }

        public IResult GetTrend(string resultName)
        {
            throw new NotImplementedException();
        }
    }
}
