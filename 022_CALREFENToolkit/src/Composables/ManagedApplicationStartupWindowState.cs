namespace CALREFEN.Toolkit.Composables
{
	/// <summary>
	/// Window state a managed application is started with.
	/// </summary>
	public enum ManagedApplicationStartupWindowState
	{
		Default,
		Maximized,
		Minimized,
		Hidden,
	}
}
