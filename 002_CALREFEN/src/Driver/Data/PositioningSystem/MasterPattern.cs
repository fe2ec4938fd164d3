/*
 * Groups pattern metadata with its list of single pattern collections.
 */
using System.Collections.Generic;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    public class MasterPattern
    {
        public MasterPatternMetaData MetaData { get; set; }
        public List<PatternCollection> SinglePatterns { get; set; }

    }
}
