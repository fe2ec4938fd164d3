/*
 * Serves as the common base for bus couplers. A derived driver supplies raw process-image reads
 * and writes and the list of configured channels. This class adds the initialization check, one
 * lock around all bus access, and per-composable byte ranges. Composables register an offset and
 * length for reading, writing or both; reads for a registered composable return only its slice,
 * and output writes are shifted to its offset after a length check. Registrations are validated
 * against the matching channel's ByteSize and against each other whenever the coupler is
 * initialized, and writes in any non-output direction are sent as single bytes under the "Ctrl"
 * subkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
    public abstract class BuslinkBase : InitializableComposableBase, IBuslink
    {
        /// <summary>
        /// List containing all available (configured) channels for reading and/or writing
        /// </summary>
        /// <remarks>
        /// This is a lazily initialized list containing all available channels.
        /// 
        /// If null any reference to the list should lead to FillAvailableChannels being
        /// called before further processing.
        /// </remarks>
        private List<IBuslinkObjectAttributes> _availableChannels;

        /// <summary>
        /// The type of bus channel provided (for the concrete driver)
        /// </summary>
        protected abstract BusChannelType BusChannelType { get; }


        protected BuslinkBase()
        {
        }


        /// <summary>
        /// Reads a range of the process data
        /// </summary>
        /// <param name="buslinkObjectAttributes">Attributes describing the clamp and range to be read</param>
        /// <returns>All process data read for the given clamp and range (concrete bus coupler type specific)</returns>
        protected abstract byte[] ReadProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes);


        /// <summary>
        /// Writes data to the process image
        /// </summary>
        /// <param name="buslinkObjectAttributes">Attributes describing the clamp and range to be written</param>
        /// <param name="data">the data to write </param>
        protected abstract void WriteProcessDataInternal(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data, uint offset);


        /// <summary>
        /// Fills the available channel list
        /// </summary>
        /// <remarks><paramref name="listChannels"/> is initialized before calling this method</remarks>
        /// <param name="listChannels">the list to fill with all available channels on the given bus system</param>
        protected abstract void FillAvailableChannels(List<IBuslinkObjectAttributes> listChannels);

        public abstract LocalizableText GetBusErrorMessage(int busStatus);

        public abstract bool ShouldShowErrorMessage(int busStatus);

        public abstract bool CheckBusIsAvailable(int busStatus);

        #region InitializableComposableBase

        public override void PreSubcomponentsInit()
        {
            // Dropping the cache forces the next GetAvailableChannels to call
            // FillAvailableChannels again, so a reinitialized coupler sees a fresh list.
            _availableChannels = null;
        }

        public override void PreSubcomponentsDeInit()
        {
            lock (_buslinkObjectLock)
            {
                // Registrations are cleared on deinit, so composables have to register again after
                // the next init.
                _rangesForRead.Clear();
                _rangesForWrite.Clear();
            }
        }

        #endregion

        #region IBuslink

        public byte[] ReadProcessData(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            // Read before the lock; a null composable means the caller gets the whole driver
            // buffer.
            IComposable registeredComposable = buslinkObjectAttributes.RegisteredComposable;


            // Status starts at zero on every read, so callers such as the clamp polling loop see
            // only what this call leaves in it.
            buslinkObjectAttributes.Status = (byte) 0;

            lock (_buslinkObjectLock)
            {
                byte[] result = ReadProcessDataInternal(buslinkObjectAttributes);
                // A null result from the driver is passed straight through without slicing.
                if (result == null)
                {
                    return null;
                }

                if (registeredComposable == null)
                {
                    return result;
                }

                // Direction In uses the read table; Out, InOut or Undefined use the write table.
                Dictionary<IComposable, RegisteredRange> relevantRanges = buslinkObjectAttributes.Direction == BusDirection.In ? _rangesForRead : _rangesForWrite;

                // The composable must be registered in the chosen table, otherwise the dictionary
                // indexer throws KeyNotFoundException. Example: Offset 2 and Length 4 copy bytes 2
                // to 5 of the driver buffer into a new 4-byte array.
                uint length = relevantRanges[registeredComposable].Length;

                byte[] retVal = new byte[length];
                Array.Copy(result, relevantRanges[registeredComposable].Offset, retVal, 0, length);
                return retVal;
            }
        }


        /// <summary>
        /// One registration: a start offset and length within a channel's process data, plus the
        /// composable so error messages can name it after the entries are sorted apart from their
        /// dictionary keys.
        /// </summary>
        private class RegisteredRange
        {
            public uint Offset { get; set; }
            public uint Length { get; set; }
            public IComposable Comp { get; set; }
        }


        public event EventHandler<int> BusStatusChanged;

        /// <summary>
        /// Handler for directly firing the bus status changed event when the bus status is known
        /// </summary>
        public virtual void OnBusStatusChanged(int status)
        {
            BusStatusChanged?.Invoke(this, status);
        }

        public void WriteProcessData(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }
            // Output writes: a registered composable must have a write range whose length equals
            // data.Length, and the data is written at that range's offset; an unregistered caller
            // writes at offset 0.
            if (buslinkObjectAttributes.Direction == BusDirection.Out)
            {
                lock (_buslinkObjectLock)
                {
                    uint offset = 0;
                    IComposable registeredComposable = buslinkObjectAttributes.RegisteredComposable;
                    if (registeredComposable != null)
                    {
                        if (!_rangesForWrite.ContainsKey(registeredComposable))
                        {
                            throw new ArgumentException(registeredComposable.Name + " was not registered for profibus access in " + Name);
                        }

                        if (_rangesForWrite[registeredComposable].Length != data.Length)
                        {
                            throw new ArgumentException(String.Format("Length {0} does not match registered length {1}", data.Length, _rangesForWrite[registeredComposable].Length));
                        }

                        offset = _rangesForWrite[registeredComposable].Offset;
                    }

                    WriteProcessDataInternal(buslinkObjectAttributes, data, offset);
                }

                return;
            }

            BeckhoffBuslinkObjectAttributes beckhoffBuslinkObject = buslinkObjectAttributes as BeckhoffBuslinkObjectAttributes;
            // Any other direction is accepted only as a single byte on Beckhoff attributes, such
            // as a clamp's control byte; anything else throws.
            if (data.Length != 1 || beckhoffBuslinkObject == null)
            {
                throw new ComposableException(UniqueID, string.Format("Clamp {0} does not support writing", buslinkObjectAttributes), Name);
            }

            lock (_buslinkObjectLock)
            {
                // Same registration and length checks as the output path; since data has one byte
                // here, a registered write range must have length 1.
                uint offset = 0;
                IComposable registeredComposable = buslinkObjectAttributes.RegisteredComposable;
                if (registeredComposable != null)
                {
                    if (!_rangesForWrite.ContainsKey(registeredComposable))
                    {
                        throw new ArgumentException(registeredComposable.Name + " was not registered for profibus access in " + Name);
                    }

                    if (_rangesForWrite[registeredComposable].Length != data.Length)
                    {
                        throw new ArgumentException(String.Format("Length {0} does not match registered length {1}", data.Length, _rangesForWrite[registeredComposable].Length));
                    }

                    offset = _rangesForWrite[registeredComposable].Offset;
                }

                // The write goes through a clone whose Subkey is "Ctrl"; the caller's object is
                // not assigned that subkey here, so it can keep being used for reads.
                BeckhoffBuslinkObjectAttributes buslinkObjectAttributesCheck = beckhoffBuslinkObject.Clone();
                buslinkObjectAttributesCheck.Subkey = "Ctrl";
                WriteProcessDataInternal(buslinkObjectAttributesCheck, data, offset);
            }
        }

        public IEnumerable<IBuslinkObjectAttributes> GetAvailableChannels()
        {
            // Filled once on first use and cached until PreSubcomponentsInit clears it;
            // FillAvailableChannels receives an empty list.
            if (_availableChannels == null)
            {
                _availableChannels = new List<IBuslinkObjectAttributes>();
                FillAvailableChannels(_availableChannels);
            }
            return _availableChannels;
        }

        public IBuslinkObjectAttributes GetReadWriteOperationAttributes(BusDirection direction, IComposable registeredComposable)
        {
            // Takes the first channel whose type equals this coupler's BusChannelType and whose
            // direction equals the requested one exactly, so InOut matches only a channel declared
            // InOut; the clone is tagged with the composable so reads and writes through it use
            // that composable's registered range.
            IBuslinkObjectAttributes result = GetAvailableChannels()?.FirstOrDefault(clamp => clamp.ObjectType == BusChannelType && clamp.Direction == direction)?.Clone() as IBuslinkObjectAttributes;
            if (result == null)
            {
                throw new ComposableException(UniqueID, "Did not find any configured buslink channel", Name);
            }

            result.RegisteredComposable = registeredComposable;
            return result;
        }


        public void RegisterForDataExchange(IComposable comp, uint startOffset, uint length, BusDirection direction)
        {
            // InOut stores the same offset and length in both tables; any other value, e.g.
            // Undefined, throws ArgumentOutOfRangeException.
            switch (direction)
            {
                case BusDirection.In:
                    RegisterForDataExchangeInternal(comp, startOffset, length, true);
                    break;
                case BusDirection.Out:
                    RegisterForDataExchangeInternal(comp, startOffset, length, false);
                    break;
                case BusDirection.InOut:
                    RegisterForDataExchangeInternal(comp, startOffset, length, true);
                    RegisterForDataExchangeInternal(comp, startOffset, length, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction));
            }
        }

        private void RegisterForDataExchangeInternal(IComposable comp, uint startOffset, uint length, bool forReading)
        {
            lock (_buslinkObjectLock)
            {
                Dictionary<IComposable, RegisteredRange> relevantRanges = forReading ? _rangesForRead : _rangesForWrite;

                // remove ranges which are no longer owned
                foreach (IComposable key in relevantRanges.Keys.ToList())
                {
                    // An entry survives only while its composable appears among the
                    // ParentComponents values; the composable being registered is added after this
                    // pass, so it is kept even if it is not a parent yet.
                    if (!ParentComponents.ContainsValue(key))
                    {
                        relevantRanges.Remove(key);
                    }
                }


                // Registering again replaces the earlier offset and length instead of adding a
                // second range.
                if (!relevantRanges.ContainsKey(comp))
                {
                    relevantRanges.Add(comp, new RegisteredRange());
                }

                RegisteredRange rangeEntry = relevantRanges[comp];
                rangeEntry.Offset = startOffset;
                rangeEntry.Length = length;
                rangeEntry.Comp = comp;

                // Before initialization ranges are only stored; once initialized, every
                // registration is validated immediately, and a bad one throws after it has already
                // been stored.
                if (IsInitialized)
                {
                    CheckRegisteredComposables(forReading);
                }
            }
        }

        /// <summary>
        /// Guards both range tables and every driver read and write; CheckRegisteredComposables
        /// takes it again while RegisterForDataExchangeInternal holds it, which Monitor's
        /// reentrancy allows.
        /// </summary>
        private readonly object _buslinkObjectLock = new object();

        protected static string StateSubkey = "State";
        protected static string ConnStateSubkey = "ConnState";
        protected static string ECatStateSubkey = "ECatState";
        protected static string AdsAddressSubkey = "AdsAddress";

        /// <summary>
        /// Keyed by composable instance, so each composable has at most one read range and one
        /// write range.
        /// </summary>
        private Dictionary<IComposable, RegisteredRange> _rangesForRead = new Dictionary<IComposable, RegisteredRange>();
        private Dictionary<IComposable, RegisteredRange> _rangesForWrite = new Dictionary<IComposable, RegisteredRange>();
        /// <summary>
        /// Default reports success with both outputs Undefined, which the clamp's
        /// PostSubcomponentsInit treats as no type information and skips its type check; a derived
        /// driver can override it.
        /// </summary>
        public virtual bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection)
        {
            clampDirection = BusDirection.Undefined;
            clampType = BusChannelType.Undefined;
            return true;
        }

        #endregion

        protected void CheckRegisteredComposables(bool forReading)
        {
            lock (_buslinkObjectLock)
            {
                Dictionary<IComposable, RegisteredRange> relevantRanges = forReading ? _rangesForRead : _rangesForWrite;

                // don't need to check anything if nothing is registered
                if (relevantRanges.Count == 0)
                {
                    return;
                }


                // Goes through GetAvailableChannels, which fills the list first if it is not yet
                // filled.
                IBuslinkObjectAttributes relevantObject = GetAvailableChannels().FirstOrDefault(clamp => clamp.ObjectType == BusChannelType && clamp.Direction == (forReading ? BusDirection.In : BusDirection.Out));

                // No channel of this coupler's type in the needed direction means no registration
                // can be served.
                if (relevantObject == null)
                {
                    throw new ComposableException(UniqueID, (forReading ? "Input" : "Output") + "s are not available", Name);
                }

                RegisteredRange[] registeredRangeEntries = relevantRanges.Values.ToArray();


                // sort registration table, by offsets
                uint[] offsets = new uint[registeredRangeEntries.Length];
                for (int i = 0; i < registeredRangeEntries.Length; i++)
                {
                    offsets[i] = registeredRangeEntries[i].Offset;
                }
                // Array.Sort with a key array reorders the entries in step with their offsets,
                // ascending.
                Array.Sort(offsets, registeredRangeEntries);

                // Index of the highest-offset entry; the early return above guarantees at least
                // one entry.
                int count = registeredRangeEntries.Length - 1;

                uint max = relevantObject.ByteSize;

                // Only the last range is compared with ByteSize: if it fits, any earlier range
                // that ran past ByteSize would also run past the last start and fail the overlap
                // test. Example: with ByteSize 8, a range at 6 of length 4 ends at 10 and throws.
                if (registeredRangeEntries[count].Offset + registeredRangeEntries[count].Length > max)
                {
                    throw new ComposableException(UniqueID, "Range for " + registeredRangeEntries[count].Comp.Name + " not supported", Name);
                }

                for (int i = 1; i < registeredRangeEntries.Length; i++)
                {
                    // Each range must end at or before the next one starts; e.g. (0,4) then (4,2)
                    // passes, while (0,4) then (3,2) overlaps. Two ranges at the same offset
                    // overlap unless the first has length 0.
                    if (registeredRangeEntries[i - 1].Offset + registeredRangeEntries[i - 1].Length > registeredRangeEntries[i].Offset)
                    {
                        throw new ComposableException(UniqueID, "Overlapping ranges for " + registeredRangeEntries[i - 1].Comp.Name + " and " + registeredRangeEntries[i].Comp.Name, Name);
                    }
                }
            }
        }
    }
}
