namespace CALREFEN.Toolkit.Interface
{
#region Using Directives

    using System;
    using System.Runtime.Serialization;

#endregion

    /// <summary>
    /// A value of result which is available to a view.
    /// </summary>
    [DataContract]
    [KnownType(typeof(System.Collections.Generic.List<CALREFEN.Math.Calculation.IResult>))] // Needed if the result value is a collection of results.
    [KnownType(typeof(ResultView.StatusViewItemData))]
    public class ViewResult
    {
        /// <summary>
        /// Value may be a result list or status item; both are declared as KnownType so they can be
        /// serialized.
        /// </summary>
        public ViewResult(IGroupID groupID, Guid viewID, object value)
        {
            this.GroupID = groupID;
            this.ViewID = viewID;
            this.Value = value;
        }

        /// <summary>
        /// Gets the unique view id.
        /// </summary>
        [DataMember]
        public Guid ViewID { get; private set; }

        /// <summary>
        /// Gets the group id.
        /// </summary>
        [DataMember]
        public IGroupID GroupID { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        [DataMember]
        public object Value { get; private set; }
    }
}
