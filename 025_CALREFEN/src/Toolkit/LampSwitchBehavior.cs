namespace CALREFEN.Toolkit
{
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	using CALREFEN.Babel;

	/// <summary>
	/// Light source behavior when switching off the application.
	/// </summary>
	[DataContract(Name = "ShutDownLampBehavior" )]
	[XmlRoot("ShutDownLampBehavior")]
	public enum LampSwitchBehavior
	{
		/// <summary>
		/// Lamp remains untouched.
		/// </summary>
		[XmlEnum("0")]
		[EnumMember(Value = "0")]
		[LocalizedDescription("ShutDownLampBehavior.LeaveLampsOn")]
		SwitchOn = 0,

		/// <summary>
		/// If a measurement is active, the lamp will be switched off.
		/// </summary>
		[XmlEnum("1")]
		[EnumMember(Value = "1")]
		[LocalizedDescription("ShutDownLampBehavior.SwitchLampsOff")]
		SwitchOff,

		/// <summary>
		/// If a measurement is actuve, a user will be asked wether to switch off when shutting down the application.
		/// </summary>
		[XmlEnum("2")]
		[EnumMember(Value = "2")]
		[LocalizedDescription("ShutDownLampBehavior.Ask")]
		AlwaysAsk,

		/// <summary>
		/// Never switches off the lamp.s
		/// </summary>
		[XmlEnum("3")]
		[EnumMember(Value = "3")]
		[LocalizedDescription("ShutDownLampBehavior.None")]
		None
	}
}
