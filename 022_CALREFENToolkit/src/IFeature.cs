namespace CALREFEN.Toolkit
{
	/// <summary>
	/// An optional function of the application that is configured and switched on or off like a composable.
	/// </summary>
	public interface IFeature
	{
	}
}
