namespace EvraFen.QualityData
{
	/// <summary>
	/// Kind of device a quality record is about.
	/// </summary>
	public enum DeviceType
	{
		Unknown,
		Module,
		Probe,
		System,
		Cassette,
		Detector,
		Accessory,
		Component,
		FilterSensor,
		Motherboard,
		Sensor,
		Stimulus,

		// TestCenter names an unknown system type so.
		Undefined = Unknown
	}
}
