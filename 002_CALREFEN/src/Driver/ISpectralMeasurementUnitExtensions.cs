using System;
using CALREFEN.Common.Constants;
using CALREFEN.Extensions;
using CALREFEN.Properties;

namespace CALREFEN.Driver
{ 
	/// <summary>
	/// Provides extensions methods for the <see cref="ISpectralMeasurementUnit"/>
	/// </summary>
	public static class ISpectralMeasurementUnitExtensions
	{
		/// <summary>
		/// Gets the device category.
		/// </summary>
		/// <param name="m">The <see cref="ISpectralMeasurementUnit"/> being examined.</param>
		/// <returns>The device category.</returns>
		/// <exclude/>
		public static string GetDeviceCategory(this ISpectralMeasurementUnit m)
		{
			// The checks run in a fixed order and the first match wins, so a unit meeting several
			// tests gets the lowest category number; reordering changes results.
			if (m.IsSequentialDoubleBeamReflection())
			{
				return "I";
			}
			if (m.IsDoubleBeamReflection())
			{
				return "II";
			}
			if (m.IsSequentialDoubleBeamTransmission())
			{
				return "III";
			}
			if (m.IsDoubleBeamTransmission())
			{
				return "IV";
			}
			if (m.IsTripleBeam())
			{
				return "V";
			}
			if (m.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
			{
				return "VI";
			}
			if (m.IsSingleBeamReflectionWithSwitchableMeasuringBeam())
			{
				return "VII";
			}
			if (m.IsSingleBeamTransmission())
			{
				return "VIII";
			}
			// Emission units share category VIII with single-beam transmission units.
			if (m.IsSingleBeamEmission())
			{
				return "VIII";
			}
			// Units matching none of the tests are an error rather than a default category.
			throw new ArgumentException("Device does not fall in any of the known categories");
		}
	}
}
