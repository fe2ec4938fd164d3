using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Contains a result value. Sent together with <see cref="IsNew"/> to build an Ack/NAck mechanism.
    /// </summary>
    public class ViewResultData
    {
        /// <summary>
        /// Gets/sets whether this result is "new" - not transmitted to the HMI yet - or confirmed back "old" in which case it does not need to be transmitted again to the given HMI.
        /// </summary>
        public bool IsNew { get; set; } = true;

        /// <inheritdoc />
        public ViewResultData(ViewResult result)
        {
            // IsNew starts as true, so every freshly wrapped result is treated as not yet sent to
            // the HMI.
            Result = result;
        }

        /// <summary>Gets/sets the result instance.</summary>
        public ViewResult Result { get; set; }
    }

    /// <summary>
    /// Server-side group state. It is not marked DataContract, so it is not serialized with the
    /// shared info types.
    /// </summary>
    public abstract class GroupBase
    {
        /// <inheritdoc />
        protected GroupBase(IGroupID uniqueID)
        {
            UniqueID = uniqueID;
            // Keyed by view item ID, so a new result for the same view replaces the earlier one
            // rather than adding another.
            Results = new Dictionary<Guid, ViewResultData>();
        }

        /// <summary>
        /// ID of this target Restriction.
        /// </summary>
        public IGroupID UniqueID { get; }

        /// <summary>
        /// Results of all <see cref="ViewItemSetting"/>s associated with this restriction.
        /// </summary>
        public IDictionary<Guid, ViewResultData> Results { get; }
    }
}
