/*
 * Describes one start trigger: its name, start trigger type, the edge to react to and an optional
 * mask of trigger bits. The typed Equals compares all five properties.
 */
namespace CALREFEN.Common.Data
{
    using System;

    [Serializable]
    public sealed class TriggerInfo : IEquatable<TriggerInfo>
    {
        public TriggerInfo()
        {
        }

        /// <summary>
        /// TriggerOnChange is not a constructor parameter, so it keeps its default until it is set
        /// separately.
        /// </summary>
        public TriggerInfo(string name, ProcessControllerStartTriggerType startTriggerType, bool hasTriggerBits, WordBitMask triggerBits)
        {
            this.Name = name;
            this.StartTriggerType = startTriggerType;
            this.HasTriggerBits = hasTriggerBits;
            this.TriggerBits = triggerBits;
        }

        public ProcessControllerStartTriggerType StartTriggerType { get; set; }

        public TriggerEdge TriggerOnChange { get; set; }

        public string Name { get; set; }

        public WordBitMask TriggerBits { get; set; }

        public bool HasTriggerBits { get; set; }

        /// <summary>
        /// Null gives false. Names are compared as ordinal strings, so two null names count as
        /// equal. The bit masks are compared with WordBitMask's == operator.
        /// </summary>
        public bool Equals(TriggerInfo r)
        {
            if (r == null)
                return false;

            return this.Name == r.Name &&
                   this.StartTriggerType == r.StartTriggerType &&
                   this.TriggerBits == r.TriggerBits &&
                   this.HasTriggerBits == r.HasTriggerBits &&
                   this.TriggerOnChange == r.TriggerOnChange;
        }
    }
}
