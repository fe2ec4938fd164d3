using CALREFEN.Toolkit.Product;
using Xunit;

namespace Robotics.Tests
{
	public class UiChartTests
	{
		[Fact]
		public void TrendDuration_CountModesOfTheTrendCharts_GiveTheirFixedCounts()
		{
			// The ADT trend chart trims to ToCount() in LoadCount/LoadCountPerGraph and lays its X axis
			// out over ToCount() points in FixedLength.
			var duration = new TrendDuration(TrendDurationMode.FixedLength, 1000, 20, 7);
			Assert.Equal(20, duration.ToCount());

			duration.TrendDurationMode = TrendDurationMode.LoadCountPerGraph;
			Assert.Equal(7, duration.ToCount());

			duration.TrendDurationMode = TrendDurationMode.AutomaticLength;
			Assert.Equal(3, duration.ToCount(3));
		}
	}
}
