using System;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.WPF.ViewModels.Result;
using Xunit;

namespace Robotics.Tests
{
	public class UiResultViewFaultTests
	{
		[Fact]
		public void TrendPointBothInvalidAndUnsafe_KeepsTheInvalidMarker()
		{
			// The ADT trend draws each resampled point's level as an invalid or unsafe marker line.
			var assembly = typeof(AdtTrendChartViewModel).Assembly;
			// The nested types and members are reached by name through reflection, so renaming
			// them breaks this test only at run time.
			var elementType = assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+Element", true);
			var resampledType = assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+ResampledElement", true);
			// The resampled element type is passed as the enum's zero value.
			var typeRef = Enum.ToObject(assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+ResampledElementType", true), 0);

			// Both flags are set, and the asserted level shows that Invalid takes precedence over
			// Unsafe.
			var element = Activator.CreateInstance(elementType, new DoubleTrendElement { Data = 1.0, ResultFlags = ResultFlags.Invalid | ResultFlags.Unsafe });
			var point = Activator.CreateInstance(resampledType, element, typeRef, false, 0f, 0);
			resampledType.GetMethod("UpdateInvalidOrUnsafeLevel").Invoke(point, new[] { element });

			Assert.Equal("Invalid", resampledType.GetProperty("InvalidOrUnsafeLevel").GetValue(point).ToString());
		}
	}
}
