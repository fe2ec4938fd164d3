namespace CALREFEN.Themeing
{
	/// <summary>
	/// Defines the kinds of editors used for theme entries.
	/// </summary>
	public enum ThemeEntryEditorType
	{
		/// <summary>
		/// Values are explicit so each editor kind keeps its number when members are added. Append
		/// new kinds with a new number rather than renumbering, or stored or compared values change
		/// meaning.
		/// </summary>
		BorderThickness = 0,
		Color = 1,
		Double = 2,
		FontSize = 3,
		FontWeight = 4,
		LineStyle = 5,
		LineThickness = 6,
		Margin = 7,
		Opacity = 8,
		Padding = 9,
		PointSize = 10,
		BarSize = 11,
		ValuesPositionMode = 12,
		RelativePosition = 13
	}
}
