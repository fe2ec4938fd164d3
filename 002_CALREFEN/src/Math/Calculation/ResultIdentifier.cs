/*
 * Hands out 64-bit identifiers from a shared static counter that starts at zero. The lock makes
 * concurrent callers each receive a distinct value.
 */
using System;

namespace CALREFEN.Math.Calculation
{
	public static class ResultIdentifier
	{
		private static readonly Object AccessLog = new Object();
		private static UInt64 _nextIdentifier;

		public static UInt64 GetNew()
		{
			UInt64 result;
			lock (AccessLog)
			{
				// The read and the increment must happen together inside the lock. Otherwise two
				// threads could read the same value before either one increments it.
				result = _nextIdentifier;
				_nextIdentifier++;
			}
			return result;
		}
	}
}
