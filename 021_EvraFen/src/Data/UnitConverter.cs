/*
 * Parses a Unit enum member from its name, case-sensitively; unknown names throw.
 */
using System;

namespace EvraFen.Data
{
    public abstract class UnitConverter
    {
        public static Unit Parse(string value) { return (Unit)Enum.Parse(typeof(Unit), value); }
    }
}
