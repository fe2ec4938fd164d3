/*
 * Database record with an id, a creation time and a creator, all settable.
 */
using System;

namespace EvraFen.Database
{
    public interface IDatabaseItem
    {
        int Id { get; set; }

        DateTime Created { get; set; }

        string CreatedBy { get; set; }
    }
}
