/*
 * Checks that multiplying two spectral arguments of unequal size throws
 * ArgumentOutOfRangeException carrying the spectral resources' message.
 */
using System;
using CALREFEN.Common.Data;
using Xunit;

namespace Robotics.Tests
{
	public class ResourcesTests
	{
		[Fact]
		public void SpectralArgument_MultiplyingUnequalLengths_ThrowsWithMessageFromSpectralResources()
		{
			var factor1 = new SpectralArgument(new[] { 1.0, 2.0 });
			// Built from two one-element arrays, unlike factor1's single two-element array, so the
			// sizes differ.
			var factor2 = new SpectralArgument(new[] { new[] { 1.0 }, new[] { 2.0 } });

			var exception = Assert.Throws<ArgumentOutOfRangeException>(() => factor1 * factor2);

			Assert.Contains("Spectral arguments must have the axact same lengths for multiplication: Size 1 != Size2 2.", exception.Message);
		}
	}
}
