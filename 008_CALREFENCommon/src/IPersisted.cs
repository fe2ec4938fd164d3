namespace CALREFEN.Common
{
	/// <summary>
	/// interface definition of a persisted object
	/// </summary>
	public interface IPersisted
	{
		/// <summary>
		/// holds the persisted id
		/// </summary>
		long PersistedID { get; set; }
	}
}
