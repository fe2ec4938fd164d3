/*
 * Database item that also records when it was changed and by whom.
 */
using System;

namespace EvraFen.Database
{
    public interface IChangeableDatabaseItem : IDatabaseItem
    {
        DateTime Changed { get; set; }

        string ChangedBy { get; set; }
    }
}
