/*
 * Exposes a read-only DateTime timestamp for an item.
 */
using System;

namespace CALREFEN.Common
{
	public interface ITimestamp
	{
		DateTime TimeStamp { get; }
	}
}
