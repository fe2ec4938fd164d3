/*
 * Stores spectral status flags per operation behavior, with one entry per behavior, and converts
 * them to and from a compact hex string. KeyedSpectralStatusFlag pairs a behavior with its flags,
 * and the data contract serializes both as enum names. The collection keys its items by that
 * behavior and merges flags by OR when a key is added again. It removes an entry once all its
 * flags are cleared and clones item by item. BuildValidityInfoLong and ParseValidityInfoLong write
 * and read the same format of 9 characters per entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CALREFEN.Common.Constants;

namespace CALREFEN.Common.Data
{
    [Serializable]
    [DataContract]
    public class KeyedSpectralStatusFlag : ICloneable<KeyedSpectralStatusFlag>, ICloneable
    {
        public KeyedSpectralStatusFlag()
        {
        }

        public KeyedSpectralStatusFlag(SpectralOperationBehavior key)
        {
            Key = key;
        }

        public SpectralOperationBehavior Key { get; set; }

        /// <summary>
        /// Serialized as "Behaviour" using the enum name. The setter parses case-insensitively, and
        /// Enum.Parse throws on an unknown name.
        /// </summary>
        [DataMember(Name = "Behaviour", Order = 0)]
        private string OperationBehaviourString
        {
            get => Enum.GetName(typeof(SpectralOperationBehavior), Key);
            set => Key = (SpectralOperationBehavior) Enum.Parse(typeof(SpectralOperationBehavior), value, true);
        }

        public SpectralStatusFlags Value { get; set; }

        /// <summary>
        /// The flags round-trip as text through ToString and a case-insensitive Enum.Parse.
        /// </summary>
        [DataMember(Name = "StatusFlags", Order = 1)]
        private string StatusFlagMaskString
        {
            get => Value.ToString();
            set => Value = (SpectralStatusFlags) Enum.Parse(typeof(SpectralStatusFlags), value, true);
        }

        /// <summary>
        /// MemberwiseClone is enough because both properties hold enum values, so the copy shares
        /// no state with the original.
        /// </summary>
        public KeyedSpectralStatusFlag Clone()
        {
            return (KeyedSpectralStatusFlag) MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    [Serializable]
    public class KeyedSpectralStatusFlagCollection : KeyedCollection<SpectralOperationBehavior,
        KeyedSpectralStatusFlag>, ICloneable<KeyedSpectralStatusFlagCollection>, ICloneable
    {
        /// <summary>
        /// KeyedCollection looks items up by this key, so the base Add throws on a duplicate key.
        /// The Add overloads below merge instead.
        /// </summary>
        protected override SpectralOperationBehavior GetKeyForItem(KeyedSpectralStatusFlag item)
        {
            return item.Key;
        }

        public KeyedSpectralStatusFlagCollection Clone()
        {
            // Each item is cloned, so flags changed in the copy leave this collection untouched.
            var collection = new KeyedSpectralStatusFlagCollection();
            foreach (var item in this)
            {
                collection.Add(item.Clone());
            }

            return collection;
        }

        /// <summary>
        /// Merges another collection: an existing key ORs the incoming flags in, and a new key adds
        /// a clone of the incoming item.
        /// </summary>
        public void Add(KeyedSpectralStatusFlagCollection items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var statusFlag in items)
            {
                var key = statusFlag.Key;
                if (Contains(key))
                {
                    this[key].Value |= statusFlag.Value;
                    continue;
                }

                // Cloned, so later merges into this entry do not change the item in the source
                // collection.
                Add(statusFlag.Clone());
            }
        }

        public void Add(SpectralOperationBehavior key, SpectralStatusFlags value)
        {
            // Example: Add(Dark, A) followed by Add(Dark, B) leaves one Dark entry holding A|B.
            if (Contains(key))
            {
                this[key].Value |= value;
                return;
            }

            Add(new KeyedSpectralStatusFlag(key) {Value = value});
        }

        /// <summary>
        /// None protects nothing, so all entries are removed. Otherwise each key loses every flag
        /// except those in flagsToIgnore, and keys left with none are removed.
        /// </summary>
        public void Clear(SpectralStatusFlags flagsToIgnore)
        {
            if (flagsToIgnore == SpectralStatusFlags.None)
            {
                Clear();
                return;
            }

            // The keys are copied to a list first, because Clear can remove entries while the loop
            // runs.
            foreach (var key in Items.Select(ooo => ooo.Key).ToList())
            {
                Clear(key, SpectralStatusFlags.All, flagsToIgnore);
            }
        }

        public void Clear(SpectralOperationBehavior key, SpectralStatusFlags value,
            SpectralStatusFlags valueToIgnore = SpectralStatusFlags.None)
        {
            if (Contains(key))
            {
                // Protected flags are taken out of the mask first. Example: with value All and
                // valueToIgnore X, only X survives, and an entry without X is removed.
                value = value & ~valueToIgnore;
                this[key].Value &= ~value;
                if (this[key].Value == SpectralStatusFlags.None)
                {
                    Remove(key);
                }
            }
        }

        /// <summary>
        /// ORs keyFrom's flags into keyTo, creating keyTo with no flags if it is missing, and then
        /// removes keyFrom. Nothing changes when keyFrom is absent.
        /// </summary>
        public void MoveFlags(SpectralOperationBehavior keyFrom, SpectralOperationBehavior keyTo)
        {
            if (!Contains(keyFrom))
            {
                return;
            }

            if (!Contains(keyTo))
            {
                Add(new KeyedSpectralStatusFlag(keyTo));
            }

            this[keyTo].Value |= this[keyFrom].Value;
            Remove(keyFrom);
        }

        public SpectralStatusFlags GetFlagsForBehaviour(SpectralOperationBehavior opBeh)
        {
            if (!Contains(opBeh))
            {
                return SpectralStatusFlags.None;
            }

            return this[opBeh].Value;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Writes each entry as one behavior digit from 1 to 5 followed by its flags as eight
        /// uppercase hex digits of the int value. Behaviors without a digit are left out. Example:
        /// Dark with flags 0x2A gives "30000002A".
        /// </summary>
        public string BuildValidityInfoLong()
        {
            var stringBuilder = new StringBuilder(100);
            foreach (var flag in this)
            {
                switch (flag.Key)
                {
                    case SpectralOperationBehavior.SampleMeasurementBehaviour:
                        stringBuilder.Append("1");
                        break;
                    case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                        stringBuilder.Append("2");
                        break;
                    case SpectralOperationBehavior.DarkMeasurementBehaviour:
                        stringBuilder.Append("3");
                        break;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                        stringBuilder.Append("4");
                        break;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                        stringBuilder.Append("5");
                        break;
                    default:
                        continue;
                }

                stringBuilder.Append(string.Format("{0:X8}", (int) flag.Value));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads 9-character groups. A shorter remainder at the end is ignored, and a group with an
        /// unknown leading digit or bad hex is skipped. Repeated digits merge by OR through Add.
        /// </summary>
        public static KeyedSpectralStatusFlagCollection ParseValidityInfoLong(string s)
        {
            var collection = new KeyedSpectralStatusFlagCollection();

            for (var index = 0; index + 9 <= s.Length; index += 9)
            {
                SpectralOperationBehavior behavior;

                switch (s[index])
                {
                    case '1':
                        behavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
                        break;
                    case '2':
                        behavior = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                        break;
                    case '3':
                        behavior = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        break;
                    case '4':
                        behavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                        break;
                    case '5':
                        behavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                        break;
                    default:
                        continue;
                }

                int flagsAsInt;
                // HexNumber parses up to eight hex digits into an int, so values with the top bit
                // set come back negative, as BuildValidityInfoLong wrote them.
                if (int.TryParse(s.Substring(index + 1, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out flagsAsInt))
                {
                    collection.Add(behavior, (SpectralStatusFlags) flagsAsInt);
                }
            }

            return collection;
        }
    }
}
