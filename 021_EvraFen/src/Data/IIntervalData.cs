/*
 * One interval with its key, interval number and settable value, plus flags placing it before, at
 * or after the current date.
 */
using System;

namespace EvraFen.Data
{
	public interface IIntervalData<TValueType>
	{
		int Key { get; }
		int Interval { get; }

		TValueType Value { get; set; }

		bool IsPreviousIntervalToCurrentDataTime { get; }
		bool IsCurrentIntervalToCurrentDataTime { get; }
		bool IsFutureIntervalToCurrentDataTime { get; }

		bool Contains(Object obj);
	}
}
