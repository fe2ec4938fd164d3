namespace CALREFEN.Toolkit.Interface
{
    using System;
    using System.Collections.Generic;

    public abstract class GroupBase
    {
        protected GroupBase(IGroupID uniqueID)
        {
            // Results start empty and are keyed by view ID. Unlike GroupInfoBase, this class is
            // not serialized.
            this.UniqueID = uniqueID;
            this.Results = new Dictionary<Guid, ViewResult>();
        }

        /// <summary>
        /// Gets an object used to identify the group behind this interface.
        /// </summary>
        public IGroupID UniqueID { get; private set; }

        /// <summary>
        /// The view results.
        /// </summary>
        public IDictionary<Guid, ViewResult> Results { get; private set; } 
    }
}
