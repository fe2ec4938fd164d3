namespace CALREFEN.Common.Constants
{
	/// <summary>
	/// Contains the various channel types.
	/// </summary>
	public enum ChannelType
	{
		/// <summary>
		/// The channel represents spectral data. Its data property will be of type Spectral.
		/// </summary>
		Spectral,

		/// <summary>
		/// The channel represents numeric data. Its data property will be of type Numeric.
		/// </summary>
		Numeric,

		/// <summary>
		/// The channel represents digital data. Its data property will be of type Digital.
		/// </summary>
		Digital,

		/// <summary>
		/// The channel represents textual data. Its data property will be of type Text.
		/// </summary>
		Textual,
	}
}
