namespace CALREFEN.Toolkit
{
	/// <summary>
	/// The different graphic renderer for WPF applications.
	/// </summary>
	public enum RendererKind
    {
        /// <summary>
        /// The software renderer is the default rendering path when the system cannot access a graphics renderer.
        /// </summary>
        Software = 0,

        /// <summary>
        /// The default hardware renderer will rund the application.
        /// </summary>
        Hardware = 1
    }
}
