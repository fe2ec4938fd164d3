/*
 * Unit is a data-contract record for one unit of a run, holding its id, sub-ids, type, UTC start
 * time, load layout and offsets. Static helpers find the last number in an id and build the next
 * id by incrementing it, or by appending " (2)" when no number is found. Equality compares run id,
 * the historical flag, id, sub-ids and type, with Start added by the strict overload. The hash
 * uses only type and id, so it stays consistent with both forms of equality.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Model
{
    [DataContract]
    public class Unit
    {
        /// <summary>
        /// The Start setter converts every assigned value, so this field always holds UTC.
        /// </summary>
        private DateTime _start;
        [DataMember] public double AbsoluteStartPosition { get; set; }
        /// <summary>
        /// This starts at DefaultMaximumLength, and assigning a non-null LoadLayout overwrites it
        /// with the layout's width.
        /// </summary>
        [DataMember] public double AbsoluteLengthMm { get; set; } = DefaultMaximumLength;

        private LoadLayout _loadLayout;

        [DataMember]
        public DateTime Start
        {
            get { return _start; }
            // ToUniversalTime treats a value of kind Unspecified as local time and shifts it,
            // while a Utc value is kept unchanged.
            set { _start = value.ToUniversalTime(); }
        }

        [DataMember] public UnitType Type { get; set; }

        [DataMember] public string Id { get; set; }

        /// <summary>
        /// The data contract serializes this property, but XmlSerializer skips it.
        /// </summary>
        [DataMember]
        [System.Xml.Serialization.XmlIgnore]
        public ConcurrentDictionary<int, string> SubIds { get; set; }

        [DataMember] public Guid RunId { get; set; }

        [DataMember]
        public LoadLayout LoadLayout
        {
            get { return _loadLayout; }
            set
            {
                _loadLayout = value;

                if (value != null)
                {
                    // Setting LoadLayout to null keeps the previous AbsoluteLengthMm.
                    AbsoluteLengthMm = value.GetBoundsMm().Width;
                }
            }
        }

        /// <summary>
        /// This has no DataMember, so the data contract does not serialize it.
        /// </summary>
        public NamedRotation LoadRotation { get; set; }
        [DataMember] public double LoadOffset { get; set; }

        [DataMember] public double HorizontalLoadOffset { get; set; }

        [DataMember] public DateTime? ResultTimeout { get; set; }

        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        public bool IsHistorical { get; set; }

        /// <summary>
        /// The pattern matches an optional minus sign, digits and an optional decimal fraction. If
        /// it is set blank, GetNumberFromId parses the whole id and GetNextId always appends "
        /// (2)".
        /// </summary>
        public static string DefaultNumberFormatRegEx { get; set; } = @"(-?[0-9]\d*(\.\d+)?)";

        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        public long SectionNumber { get; set; }

        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        public ulong FirstCycleIdentifier { get; set; }

        public static double DefaultMaximumLength { get; set; } = 10000;

        #region Id Detection

        /// <summary>
        /// Only the last regex match is parsed. A fractional match such as "1.5" fails int.TryParse
        /// and yields null.
        /// </summary>
        private static int? GetNumberFromId(string id)
        {
            if (!string.IsNullOrWhiteSpace(DefaultNumberFormatRegEx))
            {
                var match = GetNumberFromIdInternal(id);
                if (match != null)
                {
                    if (!int.TryParse(match.Value, out var number))
                        return null;

                    return number;
                }
            }
            else
            {
                if (!int.TryParse(id, out var number))
                    return null;

                return number;
            }

            return null;
        }

        private static Match GetNumberFromIdInternal(string id)
        {
            if (!string.IsNullOrWhiteSpace(DefaultNumberFormatRegEx))
            {
                // A null id makes Regex.Matches throw, so GetNextId needs a non-null id.
                var matches = Regex.Matches(id, DefaultNumberFormatRegEx);
                if (matches.Count > 0)
                    return matches[matches.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Example: "Run 7" matches "7" at index 4 and becomes "Run 8", "Test" becomes "Test (2)",
        /// and "Test (2)" becomes "Test (3)". "A-3" matches "-3" and becomes "A-2".
        /// </summary>
        public static string GetNextId(string id)
        {
            var match = GetNumberFromIdInternal(id);
            var number = GetNumberFromId(id);
            return match == null || !number.HasValue ?
                id + " (2)" :
                id.Remove(match.Index, match.Length)
                    .Insert(match.Index, (number + 1).ToString());
        }

        #endregion

        /// <summary>
        /// Example: a current unit gives "C &lt;RunId&gt; 2020-01-02 03:04:05Z &lt;Id&gt;". Start
        /// is already UTC, which fits the "u" format.
        /// </summary>
        public string GetGlobalId() =>
            $"{(IsHistorical ? "H" : "C")} {RunId} {Start:u} {Id}";

        /// <summary>
        /// Start is shown in local time here but is stored as UTC.
        /// </summary>
        public override string ToString() =>
            $"{Type.ToString().ToLocalizableText()} - {Id} [{Start.ToLocalTime()}]";

        #region Equality

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Only the exact type counts, so an instance of a derived class never equals a Unit.
            if (obj.GetType() != typeof(Unit))
                return false;
            return Equals((Unit)obj);
        }

        /// <summary>
        /// If other is null, EqualsIgnoreStart returns false first, so other.Start is never read.
        /// </summary>
        public bool Equals(Unit other) =>
            EqualsIgnoreStart(other) && Start == other.Start;

        public bool EqualsIgnoreStart(Unit other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            return RunId.Equals(other.RunId)
                   && IsHistorical == other.IsHistorical
                   && IdEquals(other.Id)
                   && SubUnitIdEquals(other.SubIds)
                   && Equals(other.Type, Type);
        }

        private bool IdEquals(string otherId)
        {
            // Null, empty and whitespace ids all count as equal to each other. Any other ids must
            // match exactly under an ordinal comparison.
            if (string.IsNullOrWhiteSpace(otherId) && string.IsNullOrWhiteSpace(Id))
                return true;

            if (otherId != null && Id != null && otherId.Equals(Id))
                return true;

            return false;
        }

        private bool SubUnitIdEquals(ConcurrentDictionary<int, string> otherSubIDs)
        {
            // Null and empty count as the same. Otherwise keys and values are compared as
            // sequences, in the order each dictionary enumerates them.
            if (otherSubIDs.IsNullOrEmpty() && SubIds.IsNullOrEmpty())
                return true;
            if (otherSubIDs.IsNullOrEmpty() && !SubIds.IsNullOrEmpty())
                return false;
            if (!otherSubIDs.IsNullOrEmpty() && SubIds.IsNullOrEmpty())
                return false;
            if (!otherSubIDs.IsNullOrEmpty() &&
                !SubIds.IsNullOrEmpty() &&
                SubIds.Keys.SequenceEqual(otherSubIDs.Keys) &&
                SubIds.Values.SequenceEqual(otherSubIDs.Values))
                return true;
            return false;
        }

        /// <summary>
        /// Every blank id contributes 0, matching IdEquals, so units that are equal under either
        /// Equals overload hash alike.
        /// </summary>
        public override int GetHashCode() =>
            (Type.GetHashCode() * 397) ^ (string.IsNullOrWhiteSpace(Id) ? 0 : Id.GetHashCode());

        #endregion
    }
}
