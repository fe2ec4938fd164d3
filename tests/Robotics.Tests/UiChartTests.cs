using System;
using System.Threading;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF;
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

		[Fact]
		public void FrequencyLimitedNotifications_AfterAHandlerThrows_LaterOnesAreStillDelivered()
		{
			// One shared loop delivers the throttled PropertyChanged of every chart and graph.
			var viewModel = new ThrottledViewModel();
			using var firstSeen = new ManualResetEventSlim();
			using var secondSeen = new ManualResetEventSlim();
			viewModel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Second")
				{
					secondSeen.Set();
					return;
				}
				firstSeen.Set();
				throw new InvalidOperationException("handler fails once");
			};

			viewModel.Raise("First");
			Assert.True(firstSeen.Wait(TimeSpan.FromSeconds(20)));
			viewModel.Raise("Second");
			Assert.True(secondSeen.Wait(TimeSpan.FromSeconds(20)));
		}

		private sealed class ThrottledViewModel : ControlledUpdateFrequencyViewModelBase
		{
			public void Raise(string propertyName) => OnPropertyChangedFrequencyLimited(propertyName);
		}
	}
}
