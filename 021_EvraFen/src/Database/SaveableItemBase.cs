/*
 * Base for items loaded from, and written back to, a database record type T. The loading
 * constructor copies Id, creation time and creator key, and keeps a lookup that turns that key
 * into an employee. ToDatabaseEntry builds a fresh T from these values for derived classes to
 * extend.
 */
using System;
using EvraFen.Data;

namespace EvraFen.Database {
    public abstract class SaveableItemBase<T> where T : IDatabaseItem, new() {
        private readonly string _createdBy;
        protected readonly Func<string, IEmployee> GetEmployee;
        public int        Id { get; set; }
        public DateTime   Created   { get; }
        /// <summary>
        /// Looked up on every read. With the parameterless constructor GetEmployee is null, so
        /// reading this throws.
        /// </summary>
        public IEmployee CreatedBy => GetEmployee( _createdBy );

        protected SaveableItemBase() {
        }

        protected SaveableItemBase(T databaseItem, Func<string, IEmployee> getEmployee) {
            Id = databaseItem.Id;
            Created = databaseItem.Created;
            _createdBy = databaseItem.CreatedBy;
            GetEmployee = getEmployee;
        }

        /// <summary>
        ///     ToDatabaseEntry
        /// </summary>
        /// <returns></returns>
        public virtual T ToDatabaseEntry(string currentUserPersonnelNumber) {
            // Created and CreatedBy are kept from the loaded record; a new record takes the
            // current time and user.
            var result = new T
            {
                Id        = Id,
                Created   = Created == default(DateTime) ? DateTime.Now : Created,
                CreatedBy = _createdBy ?? currentUserPersonnelNumber
            };
            return result;
        }
    }
}
