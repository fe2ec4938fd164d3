namespace CALREFEN.Common
{
	/// <summary>
	/// Any class that requires persistence within the CALREFEN database in 1 or more contexts,
	/// will have an ID property implemented from here.
	/// </summary>
	public interface IPersisted
	{
		/// <summary>
		/// Long type value ID of this object. The value is 0 if it never been persisted before.
		/// If an object with an ID entry, is later persisted then a NEW ID, will be used and the results
		/// will be applied to this property before returning to the caller.
		/// </summary>
		long PersistedID { get; set; }
	}
}
