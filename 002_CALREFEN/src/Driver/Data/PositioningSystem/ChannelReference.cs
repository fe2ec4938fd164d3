/*
 * Abstract base for a named channel; the KnownType and XmlInclude attributes let the DataContract
 * and XML serializers write and read both derived reference types through a member typed as the
 * base.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    /// <summary>
    /// Summary description for ChannelReference
    /// </summary>
    [Serializable]
    [KnownType(typeof(DigitalChannelReference))]
    [KnownType(typeof(MeasurementUnitReference))]
    [XmlInclude(typeof(DigitalChannelReference))]
    [XmlInclude(typeof(MeasurementUnitReference))]
    public abstract class ChannelReference
    {
        public string Name { get; set; }
    }
}
