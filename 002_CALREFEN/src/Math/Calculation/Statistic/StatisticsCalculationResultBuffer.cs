/*
 * Holds a window of statistics samples as three parallel deques of cycle timestamp, value and
 * flags. A static registry tracks every live buffer, so a cycle can be removed from all of them at
 * once. Create is the only way to build one and registers it; Dispose unregisters it. Instance
 * methods take no lock, so callers hold SyncRoot, while RemoveCycleFromBuffers takes the registry
 * lock and then each buffer's SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Collections;

namespace CALREFEN.Math.Calculation.Statistic
{
	public class StatisticsCalculationResultBuffer : IDisposable
	{
		private static readonly HashSet<StatisticsCalculationResultBuffer> _buffers = new HashSet<StatisticsCalculationResultBuffer>();

		public static StatisticsCalculationResultBuffer Create()
		{
			var instance = new StatisticsCalculationResultBuffer();
			lock (_buffers)
			{
				_buffers.Add(instance);
			}

			return instance;
		}

		public static void RemoveCycleFromBuffers(Double cycleTimestampAsOADate)
		{
			lock (_buffers)
			{
				foreach (var buffer in _buffers)
				{
					lock (buffer.SyncRoot)
					{
						buffer.RemoveCycle(cycleTimestampAsOADate);
					}
				}
			}
		}

		/// <summary>
		/// Callers lock on this themselves; none of the buffer's instance members take this lock.
		/// </summary>
		public Object SyncRoot { get; } = new object();

		public Deque<DateTime> CycleTimestamps { get; } = new Deque<DateTime>();

		public Deque<Double> Values { get; } = new Deque<Double>();

		public Deque<ResultFlags> Flags { get; } = new Deque<ResultFlags>();

		private StatisticsCalculationResultBuffer()
		{

		}

		/// <summary>
		/// Every method that changes the buffer changes all three deques together, so the timestamp
		/// count stands for all of them.
		/// </summary>
		public int Count => CycleTimestamps.Count;

		public void AddResult(DateTime cycleTimestamp, Double value, ResultFlags flags)
		{
			CycleTimestamps.AddToBack(cycleTimestamp);
			Values.AddToBack(value);
			Flags.AddToBack(flags);
		}

		public void RemoveFirstResult()
		{
			// Does nothing on an empty buffer.
			if (!CycleTimestamps.Any())
			{
				return;
			}

			CycleTimestamps.RemoveFromFront();
			Values.RemoveFromFront();
			Flags.RemoveFromFront();
		}

		public void RemoveCycle(Double cycleTimestampAsOADate)
		{
			// Removes only the first entry whose timestamp, converted with ToOADate, exactly
			// equals the argument.
			for (var i = 0; i < CycleTimestamps.Count; i++)
			{
				if (CycleTimestamps[i].ToOADate() == cycleTimestampAsOADate)
				{
					CycleTimestamps.RemoveAt(i);
					Values.RemoveAt(i);
					Flags.RemoveAt(i);
					break;
				}
			}
		}

		public void Clear()
		{
			CycleTimestamps.Clear();
			Values.Clear();
			Flags.Clear();
		}

		public void Dispose()
		{
			lock (_buffers)
			{
				_buffers.Remove(this);
			}
		}
	}
}
