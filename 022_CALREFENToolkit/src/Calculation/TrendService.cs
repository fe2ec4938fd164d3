/*
 * Keeps one bounded trend for each enabled calculation output that has a non-empty TrendID; Init
 * sets these up from the calculation descriptions. For each added result whose ResultID matches a
 * trend source, a double result has its value appended. The trend is then trimmed to TrendLength,
 * and a trend result is returned. TrendLength defaults to 50 and can be overridden by the
 * TrendLength app setting.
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

		/// <summary>
		/// Number of trend elements. In case more trend data is added, old trend data will be removed
		/// </summary>
		public uint TrendLength { get; set; }

		public TrendService( CalculationDescriptionCollection calculationDescriptions )
		{
			// The default of 50 stays when the setting is missing, blank or unparsable; for
			// example "-1" or "abc" makes uint.Parse throw, which is only logged.
			TrendLength = 50;

			var trendLength = ApplicationSettings.GetAppSetting( ApplicationSettings.AppConfigSettingKeys.TrendLength, true );
			if ( ( !string.IsNullOrWhiteSpace( trendLength ) ) )
			{
				try
				{
					TrendLength = uint.Parse( trendLength );
				}
				catch ( Exception ex )
				{
					Logger.Warning( $"Can not cast app config setting {ApplicationSettings.AppConfigSettingKeys.TrendLength}: '{trendLength}'. Set trend length to {TrendLength}. Error was: {ex.Message}" );
				}
			}
			
			_calculationDescriptions = calculationDescriptions;
			_trends = new List<TrendInformation>();
		}

		#region ITrendService implementation

		/// <summary>
		/// Must run before AddResult, which otherwise finds no trend and returns null for every
		/// result.
		/// </summary>
		public void Init()
		{
			foreach ( var calculationDescription in _calculationDescriptions )
			{
				foreach ( var resultDefinition in calculationDescription.Outputs.Where( resultDefinition => resultDefinition.IsEnabled && resultDefinition.Output != null ) )
				{
					if ( !resultDefinition.Output.TrendID.Equals( Guid.Empty ) )
					{
						_trends.Add( new TrendInformation( resultDefinition.Output.ResultID, resultDefinition.Output.TrendID, new Trend( resultDefinition.OutputType ) ) );
					}
				}
			}
		}

		public IResult AddResult( IResult result )
		{
			if ( result.Info == null )
			{
				return null;
			}

			var resultID = result.Info.ResultID;
			// The first trend whose source ID matches the result is used.
			var trend = _trends.FirstOrDefault( x => x.SourceID.Equals( resultID ) );
			if ( trend == null )
			{
				return null;
			}

			var value = trend.Trend;

			// A result that is not a double still yields a trend result, but adds no element.
			var doubleResult = result as IDoubleResult;
			if ( doubleResult != null )
			{
				value.Elements.Add( new DoubleTrendElement( doubleResult ) );
			}

			// For example, with TrendLength 50 and a 51st element added, the oldest element at
			// index 0 is removed.
			while ( value.Elements.Count > TrendLength )
			{
				value.Elements.RemoveAt( 0 );
			}

			// The trend result gets a clone of the source result's info together with the shared
			// trend.
			return result.CreateTrendResult( result.Info.Clone(), trend.Trend );
		}

		/// <summary>
		/// Adds each result; the collection holds the trend results of those that feed a trend.
		/// </summary>
		public ResultCollection AddResults( ResultCollection results )
		{
			var trendResults = new ResultCollection();
			// Results that feed no trend, or that have no info, give null and are filtered out.
			foreach ( var trendResult in results.Select( AddResult ).Where( trendResult => trendResult != null ) )
			{
				trendResults.Add( trendResult );
			}

			return trendResults;
		}

		public IResult GetTrend( string resultName )
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
