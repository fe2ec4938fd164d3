/*
 * Immutable pair of a count and its maximum with value equality, so two instances holding the same
 * numbers compare and hash alike.
 */
namespace CALREFEN.Toolkit.Product
{
    public class MaxableCount
    {
        public int Count { get; private set; }

        public int MaxCount { get; private set; }

        public MaxableCount(int count, int maxCount)
        {
            Count = count;
            MaxCount = maxCount;
        }

        protected bool Equals(MaxableCount other)
        {
            return Count == other.Count && MaxCount == other.MaxCount;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison: a derived instance never equals a plain MaxableCount, even
            // with the same numbers, which keeps Equals symmetric.
            if (obj.GetType() != GetType()) return false;
            return Equals((MaxableCount) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Count 2 and MaxCount 5 give 794 ^ 5 = 799; unchecked lets large counts wrap
                // instead of throwing.
                return (Count * 397) ^ MaxCount;
            }
        }
    }
}
