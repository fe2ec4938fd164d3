/*
 * The abstract base of product change-log entries, holding an id, a timestamp, a user and a path.
 * The XmlInclude list names the six concrete entry types so XmlSerializer can write and read them
 * through a base-typed reference; a new subclass needs its own entry here.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [XmlInclude(typeof(ProductAddItemChangeLogEntry))]
    [XmlInclude(typeof(ProductChangeTypeChangeLogEntry))]
    [XmlInclude(typeof(ProductMoveItemChangeLogEntry))]
    [XmlInclude(typeof(ProductRemoveItemChangeLogEntry))]
    [XmlInclude(typeof(ProductRenameItemChangeLogEntry))]
    [XmlInclude(typeof(ProductSimplePropertyChangeLogEntry))]
    public abstract class ProductChangeLogEntry
    {
        [DataMember] public long ChangeId { get; set; }
        [DataMember] public DateTime Timestamp { get; set; }
        [DataMember] public string User { get; set; }
        [DataMember] public string[] Path { get; set; }
    }
}
