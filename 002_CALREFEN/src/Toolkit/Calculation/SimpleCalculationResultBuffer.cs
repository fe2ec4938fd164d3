/*
 * Keeps recent calculation results in memory, up to MaxResultCount, and drops the oldest once that
 * limit is exceeded. A result is skipped if one with the same result ID and identifier is already
 * stored. Every member takes the same lock, so adds, lookups and clears from different threads do
 * not interleave.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
    public class SimpleCalculationResultBuffer : ICalculationResultBuffer
    {
        public uint MaxResultCount { get; set; }
        private ResultCollection _buffer = new ResultCollection();
        private readonly object _bufferLock = new object();

        public SimpleCalculationResultBuffer()
        {
            // Defaults to 100; a changed limit is applied on the next add.
            MaxResultCount = 100;
        }

        public void AddResult(IEnumerable<IResult> results)
        {
            lock (_bufferLock)
            {
                // Each item is checked after the previous ones were added, so duplicates within
                // one batch are skipped too.
                foreach (var result in results)
                {
                    // Prevent the same result to be inserted in the buffer
                    if (!_buffer.Contains(result.Info.ResultID, result.Identifier))
                    {
                        _buffer.Add(result);
                    }
                }

                // Trimming from index 0 removes the earliest added results; e.g. with a limit of
                // 100 and 103 stored, the three oldest are dropped.
                while (_buffer.Count > MaxResultCount)
                {
                    _buffer.RemoveAt(0);
                }
            }
        }


        public void AddResult(IResult result)
        {
            lock (_bufferLock)
            {
                // Prevent the same result to be inserted in the buffer
                if (!_buffer.Contains(result.Info.ResultID, result.Identifier))
                {
                    _buffer.Add(result);
                }

                while (_buffer.Count > MaxResultCount)
                {
                    _buffer.RemoveAt(0);
                }
            }
        }

        public IResult GetResult(Guid resultId, object identifier)
        {
            lock (_bufferLock)
            {
                return _buffer.GetResult(resultId, identifier);
             
            }
        }
      
        public void Clear()
        {
            lock (_bufferLock)
            {
                // The buffer is replaced with a fresh empty collection while the lock is held.
                _buffer = new ResultCollection();
            }
        }
    }
}
