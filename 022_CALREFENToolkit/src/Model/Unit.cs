/*
 * Describes one processed unit: its identity (run, id, sub-ids, type, start time, historical flag)
 * and its geometry (length, start position, load layout and offsets). Start is always stored in
 * UTC. Equality compares identity fields and Start, while the hash uses only Type and Id, a subset
 * that keeps equal units hashing alike. Static helpers find the last number in an id string and
 * step it for the next id.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Data.PositioningSystem;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Model
{
    [DataContract]
    public class Unit
    {
        /// <summary>
        /// The pattern matches an unsigned integer or decimal. It is static and settable, so
        /// changing it affects every unit's id helpers.
        /// </summary>
        public static string DefaultNumberFormatRegEx { get; set; } = @"([0-9]\d*(\.\d+)?)";
        public static double DefaultMaximumLength { get; set; } = 10000.0;

        /// <summary>
        /// Example: "Wafer 7" matches "7" and becomes "Wafer 8". "Wafer" has no match and becomes
        /// "Wafer (2)", as does "Lot 1.5", because "1.5" does not parse as an integer.
        /// </summary>
        public static string GetNextId(string id)
        {
            var matches = GetNumberFromIdInternal(id);
            var number = GetNumberFromId(id);
            if (matches == null || !number.HasValue)
            {
                return id + " (2)";
            }

            return id.Remove(matches.Index, matches.Length).Insert(matches.Index, (number + 1).ToString());
        }

        public string GetGlobalId()
        {
            // The "H" or "C" prefix separates historical from current units; Start uses the
            // universal sortable "u" format.
            return $"{(IsHistorical ? "H" : "C")} {RunId} {Start:u} {Id}";
        }

        [DataMember]
        public double AbsoluteLengthMm { get; set; } = DefaultMaximumLength;

        [DataMember]
        public double AbsoluteStartPosition { get; set; }

        private DateTime _start;
        [DataMember]
        public DateTime Start
        {
            get => _start;
            // Unspecified-kind times are treated as local by ToUniversalTime before conversion.
            set => _start = value.ToUniversalTime();
        }

        [DataMember]
        public UnitType Type { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        [XmlIgnore]
        public ConcurrentDictionary<int, string> SubIds { get; set; }

        [DataMember]
        public Guid RunId { get; set; }

        private LoadLayout _loadLayout;
        [DataMember]
        public LoadLayout LoadLayout
        {
            get => _loadLayout;
            set
            {
                _loadLayout = value;
                // A non-null layout replaces AbsoluteLengthMm with its bounds width; assigning
                // null keeps the previous length.
                if (value != null)
                {
                    AbsoluteLengthMm = value.GetBoundsMm().Width;
                }
            }
        }

        /// <summary>
        /// Without DataMember this rotation is not part of the data contract.
        /// </summary>
        public NamedRotation LoadRotation { get; set; }

        [DataMember]
        public double LoadOffset { get; set; }

        [DataMember]
        public double HorizontalLoadOffset { get; set; }

        [DataMember] public DateTime? ResultTimeout { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public bool IsHistorical { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public long SectionNumber { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public ulong FirstCycleIdentifier { get; set; }

        private static int? GetNumberFromId(string id)
        {
            if (!string.IsNullOrWhiteSpace(DefaultNumberFormatRegEx))
            {
                var matches = GetNumberFromIdInternal(id);
                if (matches != null)
                {
                    // Decimal matches such as "2.5", or values beyond int range, fail to parse and
                    // yield null.
                    return int.TryParse(matches.Value, out var number) ? (int?)number : null;
                }
            }
            else
            {
                // With a blank pattern the whole id must parse as an integer.
                return int.TryParse(id, out var number) ? (int?)number : null;
            }

            return null;
        }

        private static Match GetNumberFromIdInternal(string id)
        {
            if (!string.IsNullOrWhiteSpace(DefaultNumberFormatRegEx))
            {
                var matches = Regex.Matches(id, DefaultNumberFormatRegEx);
                if (matches.Count > 0)
                {
                    // The last match is used, so "Lot 3 Unit 12" yields "12".
                    return matches[matches.Count - 1];
                }
            }

            return null;
        }

        public override string ToString()
        {
            return $"{Type.ToString().ToLocalizableText()} - {Id} [{Start.ToLocalTime()}]";
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so an instance of a subclass never equals a Unit.
            return obj.GetType() == typeof(Unit) && Equals((Unit)obj);
        }

        public bool Equals(Unit other)
        {
            // DateTime equality compares ticks only; both sides hold UTC because of the Start
            // setter.
            return EqualsIgnoreStart(other) && Start == other.Start;
        }

        public bool EqualsIgnoreStart(Unit other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return RunId.Equals(other.RunId) && IsHistorical == other.IsHistorical && IdEquals(other.Id) && SubUnitIdEquals(other.SubIds) && Equals(other.Type, Type);
        }

        private bool IdEquals(string otherId)
        {
            // Null, empty and whitespace ids all count as equal; otherwise the comparison is
            // ordinal and case-sensitive.
            if (string.IsNullOrWhiteSpace(otherId) && string.IsNullOrWhiteSpace(Id))
            {
                return true;
            }

            if (otherId != null && Id != null && otherId.Equals(Id))
            {
                return true;
            }

            return false;
        }

        private bool SubUnitIdEquals(ConcurrentDictionary<int, string> otherSubIDs)
        {
            if (otherSubIDs.IsNullOrEmpty() && SubIds.IsNullOrEmpty())
            {
                return true;
            }

            if (otherSubIDs.IsNullOrEmpty() && !SubIds.IsNullOrEmpty())
            {
                return false;
            }

            if (!otherSubIDs.IsNullOrEmpty() && SubIds.IsNullOrEmpty())
            {
                return false;
            }

            if (!otherSubIDs.IsNullOrEmpty() && !SubIds.IsNullOrEmpty())
            {
                // Keys and values are compared as sequences in enumeration order, not as key
                // lookups.
                return SubIds.Keys.SequenceEqual(otherSubIDs.Keys) && SubIds.Values.SequenceEqual(otherSubIDs.Values);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Blank ids hash to 0, matching IdEquals treating them as equal; RunId, SubIds and
            // Start do not contribute.
            return (Type.GetHashCode() * 397) ^ (string.IsNullOrWhiteSpace(Id) ? 0 : Id.GetHashCode());
        }
    }
}
