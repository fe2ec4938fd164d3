/*
 * Filters writes to a digital output port so that callers who register a bit mask keep their
 * output bits to themselves. Callers call RegisterOutputBits before PostSubcomponentsInit. That
 * method rejects overlapping masks with a SharedObjectException and stores the union of all masks
 * as reserved bits. Write with a caller Guid clears the reserved bits from an unregistered
 * caller's mask, then hands off to the locked base Write, which calls OnWriting.
 * PreSubcomponentsDeInit drops all registrations. Helpers write a configured default state, reject
 * a second enabled instance of the same internal digital I/O, and force a non-three-state
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Core
{
    public abstract class DigitalOutputChannelBase : DuplexMeasurementChannelBase<DigitalArgument, DigitalChannelData>, IDigitalOutputChannel
    {
        // Output value bit-mask utility - bits in each instance represent those outputs used by the registered
        // caller. This functionality allows a caller to simply perform its own writes without need to
        // share output bit utilization with other callers.
        private readonly Dictionary<Guid, ByteBitMask> _registeredMasks;
        /// <summary>
        /// Holds one flag per output for every bit owned by a registered caller. It stays unset
        /// until PostSubcomponentsInit builds it, and both ReservedOutputs and
        /// GetDigitalChannelParameter hand out this same array.
        /// </summary>
        private bool[] _bitsToIgnoreForUnregisteredCallers;

        protected DigitalOutputChannelBase()
        {
            _registeredMasks = new Dictionary<Guid, ByteBitMask>();
        }

        [Property("IsEnabled", "Enabled", "General", "If true, the digital channel will be enabled and can be used", true)]
        public override bool IsEnabled { get; set; }

        [Property("DefaultDigitalOutConfiguration", "CALREFEN.Driver.GarmerioSpectralMeasurementUnit.DefaultDigitalOutConfiguration", "Hardware Reference", "DefaultDigitalOutConfiguration_Description", EditorType = EditorType.DigitalOutConfiguration)]
        public MaskedDigitalOutConfiguration DefaultDigitalOutConfiguration { get; set; }

        public bool[] ReservedOutputs => _bitsToIgnoreForUnregisteredCallers;

        public virtual bool InvertForSwivel => false;

        public override bool PostSubcomponentsInit()
        {
            // Compares each pair of masks once. For example, 0x03 and 0x06 share bit 0x02 and
            // throw, while 0x03 and 0x0C pass and give usedBits 0x0F.
            var tempList = _registeredMasks.ToList();
            UInt32 usedBits = 0;
            for (var i = 0; i < tempList.Count; i++)
            {
                usedBits |= (UInt32)tempList[i].Value;
                for (var j = i + 1; j < tempList.Count; j++)
                {
                    if ((tempList[i].Value & tempList[j].Value) != 0)
                    {
                        throw new SharedObjectException(tempList[i].Key, tempList[j].Key, "At least one digital output will be used by more than one configuration unit");
                    }
                }
            }
            // Only the first Length bits of the union become flags.
            _bitsToIgnoreForUnregisteredCallers = DigitalArgument.ConvertUIntToBoolArray(usedBits, Length);
            return base.PostSubcomponentsInit();
        }

        public override void PreSubcomponentsDeInit()
        {
            // After deinit no caller is registered, so Write stops filtering until masks are
            // registered again before the next init.
            _registeredMasks.Clear();
            base.PreSubcomponentsDeInit();
        }

        public abstract int Length { get; }

        public void Write(DigitalArgument values, Guid caller)
        {
            // If nobody has registered, every caller writes unfiltered. A registered caller is not
            // limited to its own bits; only unregistered callers lose the reserved bits, and those
            // entries are cleared in place in the caller's own DigitalArgument.
            if (_registeredMasks.Count > 0 && !_registeredMasks.ContainsKey(caller))
            {
                // Covers only the indices that exist in both the mask and the channel.
                for (var i = System.Math.Min(values.Mask.Length, Length) - 1; i >= 0; i--)
                {
                    if (_bitsToIgnoreForUnregisteredCallers[i])
                    {
                        values.Mask[i] = false;
                    }
                }
            }
            Write(values);
        }

        /// <summary>
        /// Returns false on a caller's first registration. Otherwise it returns whether the new
        /// bits overlap bits that caller already holds, and merges them either way: existing 0x03
        /// plus 0x06 returns true and stores 0x07. The reserved set is rebuilt only in
        /// PostSubcomponentsInit.
        /// </summary>
        public bool RegisterOutputBits(Guid caller, ByteBitMask usedBits)
        {
            if (!_registeredMasks.ContainsKey(caller))
            {
                _registeredMasks.Add(caller, usedBits);
                return false;
            }

            var tempOutputBit = (_registeredMasks[caller] & usedBits) != 0;
            _registeredMasks[caller] |= usedBits;
            return tempOutputBit;
        }

        public DigitalChannelParameter GetDigitalChannelParameter()
        {
            // A readable channel reports both Input and Output; otherwise it reports Output only.
            return new DigitalChannelParameter(Name, UniqueID, IsInitialized, CanRead ? DigitalChannelType.Input | DigitalChannelType.Output : DigitalChannelType.Output, Length, _bitsToIgnoreForUnregisteredCallers);
        }

        /// <summary>
        /// Throws DuplicateObjectException when this channel and the other composable would both
        /// initialize. Each side counts as enabled through its parent spectrometer device when it
        /// has one, otherwise through its own IsEnabled.
        /// </summary>
        protected void AdvertiseAndCheckInternalDio(IComposable composable)
        {
            var tempListThisInstance = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, tempListThisInstance);
            var tempCanInit = tempListThisInstance.Count > 0 ? IsParentDeviceEnabled() : IsEnabled;

            var tempListOtherInstance = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(composable, tempListOtherInstance);
            var tempCanInitOtherInstance = tempListOtherInstance.Count > 0 ? composable.IsParentDeviceEnabled() : ((IInitializable)composable).IsEnabled;

            if (tempCanInit & tempCanInitOtherInstance)
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "digital output", Name, composable.Name);
            }
        }

        /// <summary>
        /// Writes through the uncallered Write, so reserved bits are not filtered. Nothing is
        /// written when there is no configuration, the channel id is empty, or the mask is zero.
        /// </summary>
        protected void SetDigitalOutputChannelsDefaultStates()
        {
            if (DefaultDigitalOutConfiguration != null && DefaultDigitalOutConfiguration.DigitalOutputChannelId != Guid.Empty)
            {
                if (DefaultDigitalOutConfiguration.Mask == 0)
                {
                    return;
                }
                var tempValues = DigitalArgument.ConvertUIntToBoolArray((uint)DefaultDigitalOutConfiguration.Values, Length);
                var tempMask = DigitalArgument.ConvertUIntToBoolArray((uint)DefaultDigitalOutConfiguration.Mask, Length);
                Write(new DigitalArgument(tempValues, tempMask));
            }
        }

        /// <summary>
        /// Overwrites any previous mask and leaves the configured values as they were, or at their
        /// defaults when a new configuration is created here.
        /// </summary>
        protected void DisableThreeState()
        {
            if (DefaultDigitalOutConfiguration == null)
            {
                DefaultDigitalOutConfiguration = new MaskedDigitalOutConfiguration();
            }
            DefaultDigitalOutConfiguration.IsThreeState = false;
            DefaultDigitalOutConfiguration.Mask = (WordBitMask)0x8FFF;
        }
    }
}
