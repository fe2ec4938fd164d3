using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Extensions {
	public static class MeasurementUnitExtensions {
		/// <returns>Profile name - empty string if the unit has no spectral profile</returns>
		public static string GetProfileNameOrDefault(this IMeasurementUnit measurementUnit) =>
			measurementUnit is ISpectralMeasurementUnit unit ?
			unit.ProfileName :
			string.Empty;
	}
}
