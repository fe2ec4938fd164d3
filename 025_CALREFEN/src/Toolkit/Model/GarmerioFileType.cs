namespace CALREFEN.Toolkit.Model
{
	/// <summary>
	/// Defines the kinds of files that can be handled.
	/// </summary>
	public enum GarmerioFileType
	{
		/// <summary>
		/// The values are spaced in steps of ten so new kinds can be inserted between them. The
		/// tolerance spectra take consecutive values from 50 to 54.
		/// </summary>
		EquipmentFile = 0,
		ConfigurationFile = 10,
		ParameterFile = 20,
		MovementFile = 30,
		ViewSettingFile = 40,
		ToleranceSpectrumErrorUpper = 50,
		ToleranceSpectrumWarningUpper = 51,
		ToleranceSpectrumNominal = 52,
		ToleranceSpectrumWarningLower = 53,
		ToleranceSpectrumErrorLower = 54,
	}
}
