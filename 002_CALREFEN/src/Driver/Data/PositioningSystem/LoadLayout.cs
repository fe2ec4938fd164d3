/*
 * Named, serializable layout of samples with a one-dimensional flag, built on
 * SerializableObjectBase with its own XML namespace. Equality covers the name, the samples in
 * order and the flag, while the hash uses only the name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    [DataContract]
	public class LoadLayout : SerializableObjectBase<LoadLayout>, IEquatable<LoadLayout>, ICloneable<LoadLayout>
	{
        public LoadLayout()
        {
            Samples = new ObservableCollection<Sample>();
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ObservableCollection<Sample> Samples { get; set; }

        [DataMember]
        public bool OneDimensional { get; set; }

        /// <summary>
        /// Supplied to the base class as the XML namespace of this type.
        /// </summary>
        protected override string XmlNamespace
        {
            get { return "http://www.zenlelio.com/spectral/LoadLayout/1_0"; }
        }

        /// <summary>
        /// A null name hashes to 0; equal layouts share a name and therefore a hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name == null)
                return 0;

            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;
            if (obj == null)
                return false;

            return Equals(obj as LoadLayout);
        }

        /// <summary>
        /// Samples match when both refer to the same collection, including both being null, or when
        /// both are present and hold equal samples in the same order. Exactly one null collection
        /// makes the layouts unequal.
        /// </summary>
        public bool Equals(LoadLayout r)
        {
            return r != null &&
                   Name == r.Name &&
                   (ReferenceEquals(Samples, r.Samples) || (Samples != null && r.Samples != null && Samples.SequenceEqual(r.Samples))) &&
                   OneDimensional == r.OneDimensional;
        }

        /// <summary>
        /// The copy holds the results of Sample.Clone in a new collection, not the original sample
        /// objects; a null collection is copied as null.
        /// </summary>
        public LoadLayout Clone()
        {
            return new LoadLayout
            {
                Name = Name,
                Samples = Samples != null ? new ObservableCollection<Sample>(Samples.Select(x => x.Clone())) : null,
                OneDimensional = OneDimensional
            };
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
	}
}
