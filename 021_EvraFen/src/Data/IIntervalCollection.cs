/*
 * Enumerable set of interval entries, each holding a value, built around today or around a given
 * base date. The CreateIntervals overloads take how many intervals to create before and after that
 * point, either as one count for both sides or as separate counts, and optionally a length.
 * Entries are found by position, by date or by another entry.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.Data
{
	public interface IIntervalCollection<TValueType> : IEnumerable<IIntervalData<TValueType>>
	{
		void CreateIntervals(int intervalsBeforeAndAfterToday);
		void CreateIntervals(int intervalsBeforeToday, int intervalsAfterToday);
		void CreateIntervals(DateTime baseDateTime, int intervalsBeforeAndAfter);
		void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter);
		void CreateIntervals(DateTime baseDateTime, int intervalsBefore, int intervalsAfter, int length);

		bool Contains(DateTime dateTime);

		int Count { get; }

		IIntervalData<TValueType> this[int index] { get; }
		IIntervalData<TValueType> this[DateTime dateTime] { get; }
		IIntervalData<TValueType> this[IIntervalData<TValueType> data] { get; }
	}
}
