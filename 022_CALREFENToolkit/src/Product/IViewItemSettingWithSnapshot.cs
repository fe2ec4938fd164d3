/*
 * A view item setting that carries a settable nullable Guid, SnapshotId, which can therefore hold
 * no value.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    public interface IViewItemSettingWithSnapshot
    {
        [DataMember(Name = "SnapshotId")]
        [XmlElement("SnapshotId")]
        Guid? SnapshotId { get; set; }
    }
}
