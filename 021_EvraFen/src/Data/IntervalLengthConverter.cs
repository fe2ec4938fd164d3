/*
 * Maps interval names to the IntervalLength enum and to German display words, choosing singular or
 * plural by count. IntervalLengthString holds the English names that the switch cases compare
 * against.
 */
using System;

namespace EvraFen.Data
{
    public abstract class IntervalLengthConverter
    {
        public static IntervalLength Parse(string value)
        {
            // The parse is case-sensitive, and a name not in the enum throws.
            return (IntervalLength)Enum.Parse(typeof(IntervalLength), value, false);
        }

        public static string GetGermanIntervalString(string interval, int count)
        {
            // Counts of 1 and -1 take the singular, so ("Month", 1) gives "Monat"; an unknown name
            // falls through to the plural switch.
            if (count == -1 || count == 1)
                switch (interval)
                {
                    case IntervalLengthString.Week:
                        return "Woche";
                    case IntervalLengthString.Month:
                        return "Monat";
                    case IntervalLengthString.Quarter:
                        return "Quartal";
                    case IntervalLengthString.Year:
                        return "Jahr";
                    case IntervalLengthString.Specific:
                        return "Spezifisch";
                }
            switch (interval)
            {
                case IntervalLengthString.Week:
                    return "Wochen";
                case IntervalLengthString.Month:
                    return "Monate";
                case IntervalLengthString.Quarter:
                    return "Quartale";
                case IntervalLengthString.Year:
                    return "Jahre";
                case IntervalLengthString.Specific:
                    return "Spezifisch";
            }
            // Names outside the five constants are returned unchanged.
            return interval;
        }
    }

    public abstract class IntervalLengthString
    {
        public const string Week = "Week";
        public const string Month = "Month";
        public const string Quarter = "Quarter";
        public const string Year = "Year";
        public const string Specific = "Specific";
    }
}
