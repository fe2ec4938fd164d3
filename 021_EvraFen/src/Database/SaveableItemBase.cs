using System;
using EvraFen.Data;

namespace EvraFen.Database {
    /// <summary>
    /// Base for records mapped to a database item; holds Id and who created it and when.
    /// </summary>
    public abstract class SaveableItemBase<T> where T : IDatabaseItem, new() {
        private readonly string _createdBy;
        /// <summary>
        /// Null when made with the parameterless constructor, so reading CreatedBy then throws.
        /// </summary>
        protected readonly Func<string, IEmployee> GetEmployee;
        public int        Id { get; set; }
        public DateTime   Created   { get; }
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
            // Created is set to the current time on every call, so the loaded Created value is not
            // written back.
            var result = new T
            {
                Id        = Id,
                Created   = DateTime.Now,
                CreatedBy = currentUserPersonnelNumber
            };
            return result;
        }
    }
}
