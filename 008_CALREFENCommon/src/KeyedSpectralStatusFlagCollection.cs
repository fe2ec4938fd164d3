using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common
{
    /// <summary>
    /// Provides a collection of <see cref="KeyedSpectralStatusFlag"/> objects that
    /// are keyed by a <see cref="SpectralOperationBehavior"/> value.
    /// </summary>
    [Serializable]
    public class KeyedSpectralStatusFlagCollection : KeyedCollection<SpectralOperationBehavior, KeyedSpectralStatusFlag>, ICloneable<KeyedSpectralStatusFlagCollection>
    {
        /// <summary>
        /// Only members declared in this class take this lock; inherited KeyedCollection members do
        /// not. The lock is reentrant, so Clear(flags) can call Clear(key, ...) while holding it.
        /// </summary>
        private object _syncRoot = new object();

        #region ICloneable implementation

        /// <summary>
        /// Gets a copy of the <see cref="KeyedSpectralStatusFlagCollection" />.
        /// </summary>
        /// <returns>deep copy of this instance</returns>
        public KeyedSpectralStatusFlagCollection Clone()
        {
            lock (_syncRoot)
            {
                // Each item is cloned, so the copy shares no KeyedSpectralStatusFlag with this
                // collection and flag changes in one leave the other unchanged.
                var dst = new KeyedSpectralStatusFlagCollection();

                foreach (var spectralStatusFlag in this)
                {
                    dst.Add(spectralStatusFlag.Clone());
                }

                return dst;
            }
        }

        #endregion // ICloneable implementation =============

        #region implementation of ICollection<>

        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element to extract the key from.</param>
        /// <returns>The key for the specified element.</returns>
        protected override SpectralOperationBehavior GetKeyForItem(KeyedSpectralStatusFlag item)
        {
            // KeyedCollection stores this key when an item is inserted; changing an item's Key
            // while it is in the collection leaves key lookups pointing at the old key.
            lock (_syncRoot)
            {
                return item.Key; //ReSharper disable once InconsistentlySynchronizedField
            }
        }

        /// <summary>
        /// Safely copies all elements of a given <see cref="KeyedSpectralStatusFlagCollection" /> to the end of
        /// this collection.
        /// </summary>
        /// <param name="items">See <see cref="KeyedSpectralStatusFlagCollection" />.</param>
        public void Add(KeyedSpectralStatusFlagCollection items)
        {
            lock (_syncRoot)
            {
                // null is ignored rather than rejected.
                if(items == null)
                    return;

                foreach (var item in items)
                {
                    var key = item.Key;
                    // Existing keys get the incoming flags OR-ed in, e.g. 0x1 with 0x4 becomes
                    // 0x5. New keys receive a copy of the incoming item, so the collections share
                    // no item.
                    if (Contains(key))
                        this[key].Value |= item.Value;
                    else
                    {
                        Add(item.Clone());
                    }
                }
            }
        }

        #endregion // implementation of ICollection<>

        /// <summary>
        /// Safely adds a new <see cref="KeyedSpectralStatusFlag" /> value to the end of this collection.
        /// </summary>
        /// <param name="key">behaviour as key for the value to add</param>
        /// <param name="value">Value to add</param>
        public void Add(SpectralOperationBehavior key, SpectralStatusFlags value)
        {
            lock (_syncRoot)
            {
                // Merges instead of throwing; the inherited Add(item) throws ArgumentException for
                // a key already present. An entry added with None stays until a Clear on its key
                // removes it.
                if (Contains(key))
                {
                    this[key].Value |= value;
                }
                else
                {
                    Add(new KeyedSpectralStatusFlag(key) { Value = value });
                }
            }
        }

        /// <summary>
        /// Clears the flags for all behaviours.
        /// </summary>
        /// <param name="flagsToIgnore">The flags to ignore when clearing items (e.g. to keep flags of type 'underranged').</param>
        public void Clear(SpectralStatusFlags flagsToIgnore)
        {
            lock (_syncRoot)
            {
                // None means nothing to keep, so the inherited Clear empties the collection in one
                // step.
                if (flagsToIgnore == SpectralStatusFlags.None)
                {
                    Clear();
                    return;
                }
                
                // Keys are copied with ToList first because Clear(key, ...) may remove entries,
                // which would break enumeration of Items.
                foreach (var key in this.Items.ToList().Select(ooo =>
                 {
                     return ooo.Key;
                 }))
                {
                    // Clears all bits except flagsToIgnore. E.g. ignore 0x4: an entry 0x5 becomes
                    // 0x4 and stays, an entry 0x1 becomes None and is removed.
                    Clear(key, (SpectralStatusFlags)uint.MaxValue, flagsToIgnore);
                }
            }
        }

        /// <summary>
        /// Clears the specified flags for the given behaviour.
        /// </summary>
        /// <param name="key">Behaviour</param>
        /// <param name="value">Flags to clear</param>
        /// <param name="valueToIgnore">The value to ignore when clearing an item (e.g. to keep a flag of type 'underranged').</param>
        public void Clear(SpectralOperationBehavior key, SpectralStatusFlags value, SpectralStatusFlags valueToIgnore = SpectralStatusFlags.None)
        {
            lock (_syncRoot)
            {
                if (Contains(key))
                {
                    // Bits in valueToIgnore are taken out of the mask, so they survive; e.g. value
                    // 0x3, ignore 0x2 gives mask 0x1, and an entry 0x3 becomes 0x2.
                    value = value & ~valueToIgnore;
                    this[key].Value &= ~value;                //Clear
                    // Entries are not left holding None after a Clear; GetFlagsForBehaviour
                    // reports a missing key as None anyway.
                    if (this[key].Value == SpectralStatusFlags.None)
                    {
                        Remove(key);
                    }
                }
            }    
        }

        /// <summary>
        /// Moves flags from one operation behaviour to another. 
        /// </summary>
        /// <param name="keyFrom">Operation behaviour key, which flags should be moved</param>
        /// <param name="keyTo">Operation behaviour to move flags to</param>
        public void MoveFlags(SpectralOperationBehavior keyFrom, SpectralOperationBehavior keyTo)
        {
            lock (_syncRoot)
            {
                // A missing source is a no-op; no empty target entry is created.
                if (!Contains(keyFrom))
                    return;
                if(!Contains(keyTo))
                    Add(new KeyedSpectralStatusFlag(keyTo));
                // Target flags are merged by OR, not replaced; the source entry is then removed.
                this[keyTo].Value |= this[keyFrom].Value;
                Remove(keyFrom);
            }
        }

        /// <summary>
        /// Gets the flags for a given behaviour.
        /// </summary>
        /// <param name="opBeh">Behaviour</param>
        /// <returns>Flags for given behaviour or None if the behaviour is not present</returns>
        public SpectralStatusFlags GetFlagsForBehaviour(SpectralOperationBehavior opBeh)
        {
            lock (_syncRoot)
            {
                return Contains(opBeh) ? this[opBeh].Value : SpectralStatusFlags.None;
            }
        }

        object ICloneable.Clone()
        {
            // Returns the same deep copy as the typed Clone().
            return Clone();
        }

        /// <summary>
        /// Builds a string that reports the properties of the object. This results can be used to check if
        /// the message handling and module behaviour is conform with the metadata information of a worklist
        /// element.
        /// </summary>
        /// <returns>a string containing the information</returns>
        public string BuildValidityInfoLong()
        {
            lock (_syncRoot)
            {
                var sb = new StringBuilder(100);
                // Entries come out in collection order. Behaviours without a code are skipped
                // entirely, so each written entry is exactly 9 characters; e.g. the sample
                // behaviour with flags 0x1A gives "10000001A".
                foreach (var item in this)
                {
                // Format : 9 chars : first character is behaviour, others is the 8-hex digit flag value
                    switch (item.Key)
                    {
                        case SpectralOperationBehavior.SampleMeasurementBehaviour:
                            sb.Append('1');
                            break;
                        case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                            sb.Append('2');
                            break;
                        case SpectralOperationBehavior.DarkMeasurementBehaviour:
                            sb.Append('3');
                            break;
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                            sb.Append('4');
                            break;
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                            sb.Append('5');
                            break;
                        default:
                            continue;
                    }
                    // The int cast with X8 always yields 8 digits, which ParseValidityInfoLong
                    // relies on to split at fixed positions; values above int.MaxValue appear as
                    // their 32-bit pattern.
                    sb.Append(string.Format("{0:X8}", (int)item.Value));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds a string that reports the properties of the object for viewing in a meta data view. This results can be used to check if
        /// the message handling and module behaviour is conform with the metadata information of a worklist
        /// element.
        /// </summary>
        /// <returns>a string containing information required for the metadata view</returns>
        public string BuildValidityInfoMetaDataView()
        {
            lock (_syncRoot)
            {
                var sb = new StringBuilder(100);

                foreach (var item in this)
                {
                    if(sb.Length > 0)
                        sb.Append(", ");
                    // Return format : e.g. "S:01001h", standing for sample behaviour and a validity info flavor
                    switch (item.Key)
                    {
                        case SpectralOperationBehavior.SampleMeasurementBehaviour:
                            sb.Append("S:");
                            break;
                        case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                            sb.Append("Min:");  
                            break;
                        case SpectralOperationBehavior.DarkMeasurementBehaviour:
                            sb.Append("D:");  
                            break;
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                            sb.Append("Max:");  
                            break;
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                            sb.Append("MaxIntern:");  
                            break;
                        default:
                            continue;
                    }
                    // X5 pads to at least 5 digits but never truncates; e.g. 0x1001 gives "01001h"
                    // and 0x123456 gives "123456h".
                    sb.Append(string.Format("{0:X5}h", (int)(item.Value)));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Inverse of BuildValidityInfoLong; s must not be null. Repeated behaviours are OR-merged
        /// through Add, and a record with an unknown code or invalid hex is skipped.
        /// </summary>
        public static KeyedSpectralStatusFlagCollection ParseValidityInfoLong(string s)
        {
            // Format : 9 chars : first character is behaviour, others is the 8-hex digit flag value
            var spp = new KeyedSpectralStatusFlagCollection();
            // Reads whole 9-character records only; e.g. a 20-character string yields records at 0
            // and 9, and the last 2 characters are ignored.
            for (var i = 0; i + 9 <= s.Length; i += 9)
            {
                SpectralOperationBehavior behaviour;
                switch (s[i])
                {
                    case '1':
                        behaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                        break;
                    case '2':
                        behaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                        break;
                    case '3':
                        behaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        break;
                    case '4':
                        behaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                        break;
                    case '5':
                        behaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                        break;
                    default:
                        //Invalid flag, continue parsing next flag
                        continue;
                }
                int flag;
                // HexNumber accepts no 0x prefix; 8 digits such as "FFFFFFFF" parse to -1, the
                // same bit pattern the builder wrote.
                if (int.TryParse(s.Substring(i + 1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flag))
                {
                    spp.Add(behaviour, (SpectralStatusFlags)flag);
                }
            }
            return spp;
        }
    }
}
