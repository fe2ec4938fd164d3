namespace CALREFEN.Toolkit.Composables
{
	/// <summary>
	/// What happens when a managed application exits.
	/// </summary>
	public enum ManagedApplicationRestartBehavior
	{
		None,
		Restart,
	}
}
