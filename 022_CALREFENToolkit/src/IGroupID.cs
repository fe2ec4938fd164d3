namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Identifies a group of view results; implementations must be data-contract serializable.
	/// </summary>
	public interface IGroupID
	{
	}
}
