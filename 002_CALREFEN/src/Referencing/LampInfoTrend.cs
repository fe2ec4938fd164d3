/*
 * Captures lamp status snapshots from a measurement unit and keeps them in a bounded, serializable
 * trend. LampInformation.GetLampInformation finds the lamp composables of a unit, refreshes each
 * one and copies its state into a record stamped with the current UTC time. LampInfoTrend holds
 * those records oldest first in a list capped at MaxItemCount. The constructors, the Objects
 * setter and the MaxItemCount setter all route through InitializeFromCollection, so the cap holds
 * however the list is filled. CreateFromItems builds a trend from a queue of records and takes the
 * source id from the first record.
 */
namespace CALREFEN.Referencing
{
    using CALREFEN.Collections;
    using CALREFEN.Common;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Reflection;
    using CALREFEN.Common.Serialization;
    using CALREFEN.Composables;
    using CALREFEN.Driver;
    using CALREFEN.Math.Calculation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// An object used as element for the <see cref="LampInfoTrend"/>. 
    /// </summary>
    [DataContract]
    public class LampInformation
    {
        /// <summary>
        /// CreateFromItems uses the first record's value as the trend's SourceId, so records in one
        /// trend are expected to share it.
        /// </summary>
        [DataMember(Name = "ComposableUniqueId")]
        public System.Guid ComposableUniqueId { get; private set; }

        /// <summary>
        /// BuildLampInformationWithLamp sets this to the UTC time when the snapshot is built, not
        /// to a time reported by the lamp.
        /// </summary>
        [DataMember(Name = "Timestamp")]
        public DateTime Timestamp { get; private set; }

        [DataMember(Name = "MeasurementUnitName")]
        public string MeasurementUnitName { get; private set; }

        [DataMember(Name = "ProfileName")]
        public string ProfileName { get; private set; }

        /// <summary>
        /// BuildLampInformationWithLamp fills this from the composable's display name, not from a
        /// type name.
        /// </summary>
        [DataMember(Name = "LampComposableType")]
        public string LampComposableType { get; private set; }

        [DataMember(Name = "LampLifetimeState")]
        public LampLifetimeState LampLifetimeState { get; private set; }

        [DataMember(Name = "LampElectricCurrentState")]
        public LampElectricCurrentState LampElectricCurrentState { get; private set; }

        [DataMember(Name = "LampOutputVoltageState")]
        public LampOutputVoltageState LampOutputVoltageState { get; private set; }

        [DataMember(Name = "LampTemperatureState")]
        public LampTemperatureState LampTemperatureState { get; private set; }

        [DataMember(Name = "MaximumLifetimeHours")]
        public uint MaximumLifetimeHours { get; private set; }

        [DataMember(Name = "CurrentLifetimeHours")]
        public uint CurrentLifetimeHours { get; private set; }

        [DataMember(Name = "VoltageMv")]
        public uint VoltageMv { get; private set; }

        [DataMember(Name = "CurrentMa")]
        public uint CurrentMa { get; private set; }

        public LampInformation(
            Guid composableUniqueId,
            DateTime timestamp, 
            string measurementUnitName,
            string profileName, 
            string lampComposableType, 
            LampLifetimeState lampLifetimeState, 
            LampElectricCurrentState lampElectricCurrentState, 
            LampOutputVoltageState lampOutputVoltageState, 
            LampTemperatureState lampTemperatureState, 
            uint maximumLifetimeHours,
            uint currentLifetimeHours,
            uint voltageMv,
            uint currentMa)
        {
            ComposableUniqueId = composableUniqueId;
            Timestamp = timestamp;
            MeasurementUnitName = measurementUnitName;
            ProfileName = profileName;
            LampComposableType = lampComposableType;
            LampLifetimeState = lampLifetimeState;
            LampElectricCurrentState = lampElectricCurrentState;
            LampOutputVoltageState= lampOutputVoltageState;
            LampTemperatureState = lampTemperatureState;
            MaximumLifetimeHours = maximumLifetimeHours;
            CurrentLifetimeHours = currentLifetimeHours;
            VoltageMv = voltageMv;
            CurrentMa = currentMa;
        }

        /// <summary>
        /// ToList runs the query here, so each lamp is refreshed once per call rather than once per
        /// enumeration. Distinct drops lamps that appear more than once under the default equality
        /// of the lamp objects. A unit without lamps yields an empty list.
        /// </summary>
        public static IEnumerable<LampInformation> GetLampInformation(ISpectralMeasurementUnit spectralMeasurementUnit)
        {
            return
                spectralMeasurementUnit.AllComposables()
                    .OfType<ILampControlStatus>()
                    .Distinct()
                    .Select(l => BuildLampInformationWithLamp(spectralMeasurementUnit.Name, spectralMeasurementUnit.ProfileName, l))
                    .ToList();
        }

        private static LampInformation BuildLampInformationWithLamp(string measurementUnitName, string profileName, ILampControlStatus lamp)
        {
            // The same object is read through both interfaces: UniqueID and the display name come
            // from IComposable, the lamp state from ILampControlStatus.
            IComposable composable = lamp;
            // Refresh runs before any property below is read, so the record holds the values
            // present after this refresh with these flags.
            lamp.Refresh(
                LampStatusRefreshMode.ElectricCurrentState |
                LampStatusRefreshMode.LifeTimeState |
                LampStatusRefreshMode.OutputVoltageState |
                LampStatusRefreshMode.TemperatureState |
                LampStatusRefreshMode.CurrentLifeTimeHours |
                LampStatusRefreshMode.VoltageMv |
                LampStatusRefreshMode.CurrentMa);

            return new LampInformation(
                composable.UniqueID,
                Common.Utility.CalrefenDateTime.UtcNow,
                measurementUnitName,
                profileName,
                composable.ComposableDisplayName,
                lamp.LifetimeState,
                lamp.ElectricCurrentState,
                lamp.OutputVoltageState,
                lamp.TemperatureState,
                lamp.MaximumLifeTimeHours,
                lamp.CurrentLifeTimeHours,
                lamp.VoltageMv,
                lamp.CurrentMa);
        }
    }

    /// <summary>
    /// Contains a trend of lamp information entries. 
    /// </summary>
    [Serializable]
    [DataContract(Name = "ElectricalPowerTrend")]
    [ReflectionKnownType]
    public class LampInfoTrend : SerializableObjectBase<LampInfoTrend>, ICloneable
    {
        /// <summary>
        /// Oldest record is at index 0 and the newest at the end; Add trims from the front.
        /// </summary>
        private List<LampInformation> _objects;
        private uint _maxItemCount;
        
        /// <summary>
        /// Gets or sets the name of the trend.
        /// </summary>
        [DataMember(Name = "TrendName")]
        public string TrendName { get; set; }

        /// <summary>
        /// Gets or sets the source id.
        /// </summary>
        [DataMember(Name = "SourceId")]
        public Guid SourceId { get; set; }

        /// <summary>
        /// Gets or sets the maximum item count before the list wraps.
        /// </summary>
        /// <value>
        /// The maximum number of items contained in the trend.
        /// </value>
        [DataMember(Name = "MaxItemCount")]
        public uint MaxItemCount
        {
            get
            {
                return _maxItemCount;
            }

            set
            {
                _maxItemCount = value;

                // Re-trims an existing list to the new cap. With 30 records and MaxItemCount set
                // to 10, the last 10 remain. In the default constructor the list is still empty,
                // so nothing is trimmed there.
                if (_objects != null && _objects.Count > 0)
                {
                    _objects = this.InitializeFromCollection(_objects);
                }
            }
        }

        /// <summary>
        /// Gets or sets all points of the trend.
        /// </summary>
        [DataMember(Name = "Objects")]
        public List<LampInformation> Objects
        {
            get
            {
                return _objects;
            }

            set
            {
                _objects = this.InitializeFromCollection(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LampInfoTrend"/> class.
        /// </summary>
        public LampInfoTrend()
        {
            // The list must exist before MaxItemCount is set, because the setter reads _objects.
            _objects = new List<LampInformation>();
            this.MaxItemCount = 20000;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LampInfoTrend"/> class.
        /// </summary>
        public LampInfoTrend(string trendName, Guid sourceId, IEnumerable<LampInformation> objects)
            : this()
        {
            TrendName = trendName;
            SourceId = sourceId;
            // The cap here is the 20000 set by the chained constructor. Assigning through Objects
            // runs InitializeFromCollection a second time on the already trimmed list, which
            // leaves it unchanged.
            Objects = InitializeFromCollection(objects);
        }

        private List<LampInformation> InitializeFromCollection(IEnumerable<LampInformation> objects)
        {
            // An array argument is used as is; any other sequence is copied once, so it is
            // enumerated only a single time.
            LampInformation[] objs = objects as LampInformation[] ?? objects.ToArray();

            // Determine how many points can be stored in the trend
            var numberOfPoints = System.Math.Min((int)this._maxItemCount, objs.Length);

            // get points from the array which can be stored in the trend
            var visiblePoints = objs.Reverse().Take(numberOfPoints);

            // Reversing, taking and reversing again keeps the newest records in their original
            // order. For A, B, C, D, E with a cap of 3, the reversed sequence E, D, C, B, A gives
            // E, D, C, and reversing that returns C, D, E.
            return new List<LampInformation>(visiblePoints.Reverse());
        }
        
        /// <summary>
        /// Adds the specified point to the trend.
        /// </summary>
        /// <param name="lampInformation"></param>
        public void Add(LampInformation lampInformation)
        {
            // The record is appended before the count is checked, so the list can briefly hold
            // MaxItemCount + 1 entries. After that, one oldest record is removed. With a cap of 0,
            // the list is empty again after every Add.
            _objects.Add(lampInformation);

            if (_objects.Count > this.MaxItemCount)
            {
                _objects.RemoveAt(0);
            }
        }

        /// <summary>
        /// Gets the trend XML namespace.
        /// </summary>
        [IgnoreDataMember]
        protected override string XmlNamespace => "http://www.zenlelio.com/spectral/ElectricalPowerTrend/1_0";

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public object Clone()
        {
            // Each record is deep-cloned, so the copy shares no LampInformation instances with
            // this trend. The new trend gets the constructor's cap of 20000, not this trend's
            // MaxItemCount.
            var points = Objects.Select(trendPoint => CALREFEN.Common.Extensions.ObjectExtensions.DeepClone(trendPoint)).ToList();

            return new LampInfoTrend(
                TrendName,
                SourceId,
                points);
        }

        public void Add(ISpectrumResult result)
        {
            // The result's ResultID must match SourceId; otherwise InvalidOperationException is
            // thrown.
            if (result.Info.ResultID != SourceId)
            {
                throw new InvalidOperationException("Cannot add trendpoint from result to the specified trend, because the source id's are not matching.");
            }
        }

        public static LampInfoTrend CreateFromItems(ISpectralMeasurementUnit measurementUnit, Queue<LampInformation> values)
        {
            // Callers get null, not an empty trend, when there are no values.
            if (values == null || !values.Any())
            {
                return null;
            }

            // A queue enumerates from its head, so the first record is the oldest. The trend name
            // comes from the unit, and the list is trimmed to the 20000 default with the newest
            // records kept.
            var lampInformation = values.First();
            return new LampInfoTrend(measurementUnit.Name, lampInformation.ComposableUniqueId, values);
        }
    }
}
