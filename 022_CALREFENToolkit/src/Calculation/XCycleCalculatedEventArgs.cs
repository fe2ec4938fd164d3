/*
 * Event data for a cycle that has been calculated on a process controller. It holds the run ID,
 * the cycle identifier, level and name, the results produced, the result descriptions that are
 * missing, and the product in effect. Each value is stored exactly as given to the constructor and
 * exposed read-only.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
   public class XCycleCalculatedEventArgs : EventArgs
   {
      public XCycleCalculatedEventArgs( string processControllerName,
                                        Guid runId,
                                        ulong cylceIdentifier,
                                        XCycleLevel cycleLevel,
                                        string cycleName,
                                        IList<IResult> results,
                                        IList<ResultDescription> missingResults,
                                        IProductDefinition product )
      {
         ProcessControllerName = processControllerName;
         RunId = runId;
         CylceIdentifier = cylceIdentifier;
         CycleLevel = cycleLevel;
         Results = results;
         MissingResults = missingResults;
         Product = product;
         CycleName = cycleName;
      }

      public string ProcessControllerName { get; }

      public Guid RunId { get; }

      public ulong CylceIdentifier { get; }

      public XCycleLevel CycleLevel { get; }

      public string CycleName { get; }

      public IList<IResult> Results { get; }

      /// <summary>
      /// Holds descriptions rather than results, since each entry describes an expected result that
      /// is not present.
      /// </summary>
      public IList<ResultDescription> MissingResults { get; }

      public IProductDefinition Product { get; }
   }
}
