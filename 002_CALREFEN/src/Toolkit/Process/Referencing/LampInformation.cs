/*
 * Captures a snapshot of one lamp's identity, lifetime, electrical and temperature state, and
 * builds such snapshots for every lamp of a measurement unit. GetLampInformation finds the unit's
 * lamp-status composables and hands each one to BuildLampInformationWithLamp. That method
 * refreshes the lamp and copies its current readings together with the unit and profile names. The
 * snapshots are data contracts, so they can be stored inside a LampInfoTrend.
 */
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract]
    public class LampInformation
    {
        /// <summary>
        /// Contract names come from nameof, so renaming a property also renames its serialized
        /// member, and previously stored data no longer maps onto it. The private setters are still
        /// filled by the data contract serializer.
        /// </summary>
        [DataMember(Name = nameof(ComposableUniqueId))]
        public Guid ComposableUniqueId { get; private set; }

        [DataMember(Name = nameof(Timestamp))]
        public DateTime Timestamp { get; private set; }

        [DataMember(Name = nameof(MeasurementUnitName))]
        public string MeasurementUnitName { get; private set; }

        [DataMember(Name = nameof(ProfileName))]
        public string ProfileName { get; private set; }

        [DataMember(Name = nameof(LampComposableType))]
        public string LampComposableType { get; private set; }

        [DataMember(Name = nameof(LampLifetimeState))]
        public LampLifetimeState LampLifetimeState { get; private set; }

        [DataMember(Name = nameof(LampElectricCurrentState))]
        public LampElectricCurrentState LampElectricCurrentState { get; private set; }

        [DataMember(Name = nameof(LampOutputVoltageState))]
        public LampOutputVoltageState LampOutputVoltageState { get; private set; }

        [DataMember(Name = nameof(LampTemperatureState))]
        public LampTemperatureState LampTemperatureState { get; private set; }

        [DataMember(Name = nameof(MaximumLifetimeHours))]
        public uint MaximumLifetimeHours { get; private set; }

        [DataMember(Name = nameof(CurrentLifetimeHours))]
        public uint CurrentLifetimeHours { get; private set; }

        [DataMember(Name = nameof(VoltageMv))]
        public uint VoltageMv { get; private set; }

        [DataMember(Name = nameof(CurrentMa))]
        public uint CurrentMa { get; private set; }

        /// <summary>
        /// Copies the arguments without checks; because every setter is private, the values cannot
        /// be changed from outside the class after construction.
        /// </summary>
        public LampInformation(Guid composableUniqueId, 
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
            LampOutputVoltageState = lampOutputVoltageState;
            LampTemperatureState = lampTemperatureState;
            MaximumLifetimeHours = maximumLifetimeHours;
            CurrentLifetimeHours = currentLifetimeHours;
            VoltageMv = voltageMv;
            CurrentMa = currentMa;
        }

        public static IEnumerable<LampInformation> GetLampInformation(ISpectralMeasurementUnit spectralMeasurementUnit)
        {
            // Distinct drops a lamp reached more than once among the composables, using the lamps'
            // own equality. ToList makes each refresh happen once, right now, rather than again on
            // every enumeration of the result.
            return spectralMeasurementUnit
                .AllComposables()
                .OfType<ILampControlStatus>()
                .Distinct()
                .Select(l => BuildLampInformationWithLamp(spectralMeasurementUnit.Name, spectralMeasurementUnit.ProfileName, l))
                .ToList();
        }

        private static LampInformation BuildLampInformationWithLamp(string measurementUnitName, string profileName, ILampControlStatus lamp)
        {
            // Each lamp must also be an IComposable; otherwise composable is null and reading
            // UniqueID below throws a NullReferenceException.
            IComposable composable = lamp as IComposable;

            // The refresh happens before any property is read, so the values copied below come
            // after this refresh.
            lamp.Refresh(LampStatusRefreshMode.ElectricCurrentState | LampStatusRefreshMode.LifeTimeState | LampStatusRefreshMode.OutputVoltageState | LampStatusRefreshMode.TemperatureState | LampStatusRefreshMode.CurrentLifeTimeHours | LampStatusRefreshMode.VoltageMv | LampStatusRefreshMode.CurrentMa);

            // The timestamp is taken in UTC after the refresh, and the composable's display name
            // is what gets stored as LampComposableType.
            return new LampInformation(composable.UniqueID,
                DateTime.UtcNow,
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
}
