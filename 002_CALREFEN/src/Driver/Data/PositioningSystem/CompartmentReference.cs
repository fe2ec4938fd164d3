/*
 * Abstract, serializable description of a compartment: its name, its measurement units and a set
 * of flip and rotation settings. The three derived types are registered for polymorphic
 * serialization. Equality compares the name and the five orientation settings but not
 * MeasurementUnits, and the hash uses only the name.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    [KnownType(typeof(QCompartmentReference))]
    [KnownType(typeof(PCompartmentReference))]
    [KnownType(typeof(ConvertingCompartmentReference))]
    [XmlInclude(typeof(QCompartmentReference))]
    [XmlInclude(typeof(PCompartmentReference))]
    [XmlInclude(typeof(ConvertingCompartmentReference))]
    public abstract class CompartmentReference : IEquatable<CompartmentReference>
    {
        public string Name { get; set; }

        public ObservableCollection<MeasurementUnitReference> MeasurementUnits { get; set; }

        public bool FlipMount { get; set; }

        public bool FlipObserverPosition { get; set; }

        public NamedRotation LoadRotation { get; set; }

        public bool FlipLoadLateral { get; set; }

        public bool FlipLoad { get; set; }

        /// <summary>
        /// Hashing only Name gives equal objects equal hashes, because Equals requires equal names;
        /// a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
                return 0;

            return Name.GetHashCode();
        }

        /// <summary>
        /// Routes through the virtual typed overload, so a derived override that adds its own
        /// fields decides the result; objects that are not compartments become null and compare
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;
            if (obj == null)
                return false;

            return Equals(obj as CompartmentReference);
        }

        public virtual bool Equals(CompartmentReference r)
        {
            if (r == null)
                return false;

            return Name == r.Name &&
                   FlipMount == r.FlipMount &&
                   FlipObserverPosition == r.FlipObserverPosition &&
                   LoadRotation == r.LoadRotation &&
                   FlipLoadLateral == r.FlipLoadLateral &&
                   FlipLoad == r.FlipLoad;
        }
    }
}
