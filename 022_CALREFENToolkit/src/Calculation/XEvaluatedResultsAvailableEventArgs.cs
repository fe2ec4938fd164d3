/*
 * Event data carrying the evaluated results for a process controller, together with the controller
 * name and run ID, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
   public class XEvaluatedResultsAvailableEventArgs : EventArgs
   {
      public XEvaluatedResultsAvailableEventArgs( string processControllerName, Guid runId, IList<IResult> results )
      {
         ProcessControllerName = processControllerName;
         RunId = runId;
         Results = results;
      }

      public string ProcessControllerName { get; }

      public Guid RunId { get; }

      public IList<IResult> Results { get; }
   }
}
