/*
 * Merges one reference measurement type with a sequence of further types into a single flag value.
 */
using System.Collections.Generic;
using CALREFEN.Driver;

namespace CALREFEN.Referencing {
    public static class ReferenceMeasurementTypeExtension {
        /// <summary>
        /// An empty sequence returns rmt unchanged, and a type with {B, C} yields rmt | B | C.
        /// </summary>
        public static ReferenceMeasurementType AddFLags( this ReferenceMeasurementType rmt, IEnumerable<ReferenceMeasurementType> rmts ) {
            ReferenceMeasurementType flags = rmt;
            foreach ( var t in rmts ) {
                flags |= t;
            }
            return flags;
        }
    }
}
