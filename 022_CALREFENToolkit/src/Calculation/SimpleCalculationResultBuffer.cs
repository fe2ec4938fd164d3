/*
 * Keeps at most MaxResultCount results (100 by default) in insertion order, all under one lock. It
 * skips any result whose ResultID and Identifier pair is already stored, and drops the oldest
 * entries once the cap is exceeded.
 */
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{

   public class SimpleCalculationResultBuffer : ICalculationResultBuffer
   {
      private ResultCollection _buffer = new ResultCollection();
      private readonly object _bufferLock = new object();

      /// <summary>
      /// A lower value takes effect at the next AddResult call, which trims the excess.
      /// </summary>
      public uint MaxResultCount { get; set; }

      public SimpleCalculationResultBuffer()
      {
         MaxResultCount = 100;
      }

      public void AddResult( IEnumerable<IResult> results )
      {
         lock (_bufferLock)
         {
            foreach (var result in results)
            {
               // A second result with the same ResultID and Identifier is ignored, so the first
               // one stored wins.
               if (_buffer.Contains( result.Info.ResultID, result.Identifier ))
               {
                  continue;
               }

               _buffer.Add( result );
            }

            // For example, with the cap at 100 and 103 entries after adding, the three oldest
            // entries at index 0 are removed.
            while (_buffer.Count > MaxResultCount)
            {
               _buffer.RemoveAt (0);
            }
         }
      }

      public void AddResult( IResult result )
      {
         lock (_bufferLock)
         {
            if (!_buffer.Contains( result.Info.ResultID, result.Identifier ))
            {
               _buffer.Add( result );
            }

            while (_buffer.Count > MaxResultCount)
            {
               _buffer.RemoveAt( 0 );
            }
         }
      }

      public IResult GetResult( System.Guid resultId, object identifier )
      {
         lock (_bufferLock)
         {
            return _buffer.GetResult( resultId, identifier );
         }
      }

      public void Clear()
      {
         lock (_bufferLock)
         {
            // Replaces the collection rather than emptying it; the lock keeps the swap consistent
            // with concurrent adds.
            _buffer = new ResultCollection();
         }
      }
   }
}
