/*
 * A calculation that is set up with the result descriptions it needs and a database importer, then
 * run on a single base result.
 */
using System.Collections.Generic;

namespace CALREFEN.Math.Calculation
{
    public interface IDatabaseImportCalculation : ICalculation
    {
        #region Methods

        void Init(List<ResultDescription> requiredResults, IDatabaseImporter importer);

        ResultCollection Calculate(IResult baseResult);

        #endregion
    }
}
