using CALREFEN.Toolkit.ResultView;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// The KnownType attributes let the DataContract serializer handle these runtime types when
    /// they are stored in the object-typed Value.
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<CALREFEN.Math.Calculation.IResult>))]
    [KnownType(typeof(StatusViewItemData))]
    /// <summary>
    /// Contains the value of a not-calculation result which is assigned to a <see cref="Product.ViewItemSetting"/>.
    /// </summary>
    public class ViewResult
    {
        /// <inheritdoc />
        public ViewResult(IGroupID groupID, Guid viewID, object value)
        {
            // Setters are private so the values are fixed at construction and set again only by
            // deserialization.
            GroupID = groupID;
            ViewID = viewID;
            Value = value;
        }

        /// <summary>
        /// Unique ID of the <see cref="Product.ViewItemSetting"/> to which this result value applies.
        /// </summary>
        [DataMember]
        public Guid ViewID { get; private set; }

        /// <summary>
        /// Unique ID of the <see cref="Product.ViewSettingGroup"/> to which the target <see cref="Product.ViewItemSetting"/> belongs to.
        /// </summary>
        [DataMember]
        public IGroupID GroupID { get; private set; }

        /// <summary>
        /// Value of this result.
        /// </summary>
        [DataMember]
        public object Value { get; private set; }
    }
}
