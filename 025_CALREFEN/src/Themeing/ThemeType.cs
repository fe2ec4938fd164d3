namespace CALREFEN.Themeing
{
	/// <summary>
	/// Defines the kinds of themes.
	/// </summary>
	public enum ThemeType
	{
		/// <summary>
		/// Numbers are explicit; add new kinds at the end and keep existing values unchanged.
		/// </summary>
		BuiltIn = 0,
		User = 1,
		Override = 2,
		Individual = 3
	}
}
