using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Common
{
	/// <summary>
	/// ComVisible, so COM clients can read UniqueID through this interface.
	/// </summary>
	[ComVisible(true)]
	public interface IUnique
	{
		/// <summary>
		/// UniqueID is a random Guid that will never be changed. Its purpose is to prove uniqueness.
		/// </summary>
		Guid UniqueID { get; }
	}
}
