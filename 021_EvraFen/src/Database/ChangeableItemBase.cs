/*
 * Extends SaveableItemBase with who last changed a record and when. ToDatabaseEntry first lets the
 * base fill Id and the creation fields. It then calls the abstract ApplyTo so a subclass copies
 * its own fields, and finally stamps Changed with the current time and ChangedBy with the given
 * user.
 */
using System;
using EvraFen.Data;

namespace EvraFen.Database {
    /// <summary>
    ///     ChangeableItemBase
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ChangeableItemBase<T> : SaveableItemBase<T> where T : IChangeableDatabaseItem, new() {
        private readonly string _changedBy;
        public DateTime     Changed   { get; }
        /// <summary>
        /// Resolved through GetEmployee on every read, so it needs the lookup function passed to
        /// the loading constructor.
        /// </summary>
        public IEmployee ChangedBy => GetEmployee( _changedBy );

        protected ChangeableItemBase() {
        }

        protected ChangeableItemBase(T databaseItem, Func<string, IEmployee> getEmployee)
        : base( databaseItem, getEmployee ) {
            Changed = databaseItem.Changed;
            _changedBy = databaseItem.ChangedBy;
        }

        /// <summary>
        ///     ToDatabaseEntry
        /// </summary>
        /// <returns></returns>
        public override sealed T ToDatabaseEntry(string currentUserPersonnelNumber) {
            var result = base.ToDatabaseEntry(currentUserPersonnelNumber);

            ApplyTo(result, currentUserPersonnelNumber);

            return result;
        }

        /// <summary>
        ///     ApplyTo
        /// </summary>
        /// <param name="databaseEntry">The database entry.</param>
        public void ApplyTo( T databaseEntry, string currentUserPersonnelNumber ) {
            ApplyTo( databaseEntry );

            // Stamped after the subclass's ApplyTo, so these values replace anything the subclass
            // sets.
            databaseEntry.Changed   = DateTime.Now;
            databaseEntry.ChangedBy = currentUserPersonnelNumber;
        }

        /// <summary>
        ///     ApplyTo
        /// </summary>
        /// <param name="databaseEntry">The database entry.</param>
        protected abstract void ApplyTo( T databaseEntry );
    }
}
