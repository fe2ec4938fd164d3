/*
 * Keeps a bounded, serializable history of lamp snapshots for one source, named by TrendName and
 * SourceId. The Objects setter, a change of MaxItemCount and the constructors all trim through
 * InitializeFromCollection, and Add drops the oldest entry. Together these paths hold the list to
 * the newest MaxItemCount entries in their original order.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver;
using CALREFEN.Math.Calculation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [Serializable]
    [DataContract(Name = "ElectricalPowerTrend")]
    [ReflectionKnownType()]
    public class LampInfoTrend : SerializableObjectBase<LampInfoTrend>, ICloneable
    {
        private List<LampInformation> _objects;
        private uint _maxItemCount;

        [DataMember(Name = "TrendName")]
        public string TrendName { get; set; }

        [DataMember(Name = "SourceId")]
        public Guid SourceId { get; set; }

        [DataMember(Name = "MaxItemCount")]
        public uint MaxItemCount
        {
            get { return _maxItemCount; }
            set
            {
                _maxItemCount = value;

                //update when a different max count is configured
                if (_objects != null && _objects.Count > 0)
                {
                    _objects = InitializeFromCollection(_objects);
                }
            }
        }

        [DataMember(Name = "Objects")]
        public List<LampInformation> Objects
        {
            get { return _objects; }
            set { _objects = InitializeFromCollection(value); }
        }

        public LampInfoTrend()
        {
            _objects = new List<LampInformation>();
            MaxItemCount = 20000;
        }

        public LampInfoTrend(string trendName, Guid sourceId, IEnumerable<LampInformation> objects) : this()
        {
            TrendName = trendName;
            SourceId = sourceId;
            Objects = InitializeFromCollection(objects);
        }

        private List<LampInformation> InitializeFromCollection(IEnumerable<LampInformation> objects)
        {
            var array = objects as LampInformation[] ?? objects.ToArray();
            // Reverse, take, reverse keeps the newest entries in order: entries 1..5 with a limit
            // of 3 become 5,4,3 after the first reverse and take, then 3,4,5.
            return new List<LampInformation>(array.Reverse().Take(System.Math.Min((int)_maxItemCount, array.Length)).Reverse());
        }

        public void Add(LampInformation lampInformation)
        {
            _objects.Add(lampInformation);
            // One removal is enough because the setters keep the list at the limit, so here it is
            // at most one entry over.
            if (_objects.Count > MaxItemCount)
            {
                _objects.RemoveAt(0);
            }
        }

        [IgnoreDataMember]
        protected override string XmlNamespace => "http://www.spectral-instruments.example/spectral/ElectricalPowerTrend/1_0";

        public object Clone()
        {
            // Going through the constructor gives the clone the default MaxItemCount of 20000, not
            // this instance's limit.
            var clonedList = Objects.Select(trendPoint => trendPoint.DeepClone()).ToList();
            return new LampInfoTrend(TrendName, SourceId, clonedList);
        }

        public void Add(ISpectrumResult result)
        {
            if (result.Info.ResultID != SourceId) throw new InvalidOperationException("Cannot add trendpoint from result to the specified trend, because the source id's are not matching.");
        }


        public static LampInfoTrend CreateFromItems(ISpectralMeasurementUnit measurementUnit, Queue<LampInformation> values)
        {
            // A null or empty queue yields null, not an empty trend.
            if (values == null || !values.Any())
                return null;

            // The source id comes from the queue's head, which is its oldest entry.
            var firstElement = values.First();

            return new LampInfoTrend(measurementUnit.Name, firstElement.ComposableUniqueId, values);
        }
    }
}
