/*
 * Adds a typed Clone alongside the non-generic ICloneable one.
 */
using System;

namespace CALREFEN.Common
{
	public interface ICloneable<out TType> : ICloneable
	{
		TType Clone();
	}
}
