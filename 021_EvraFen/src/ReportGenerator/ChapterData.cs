/*
 * Holds chapters as identifier and title pairs, and a list that finds them by identifier. Matching
 * uses string.Equals, so it is exact and case-sensitive, and each stored Identifier must be
 * non-null.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace EvraFen.ReportGenerator
{
    public class ChapterData
    {
        public string Identifier { get; set; }
        public string Title { get; set; }

        public ChapterData(string chapter, string title)
        {
            Identifier = chapter;
            Title = title;
        }

        public override string ToString()
        {
            return $"{Identifier} {Title}";
        }
    }

    public class ChapterDataCollection : List<ChapterData>
    {
        /// <summary>
        /// This overload matches on Identifier only, while List.Contains(ChapterData) compares
        /// whole objects.
        /// </summary>
        public bool Contains(string chapter)
        {
            return this.Any(data => data.Identifier.Equals(chapter));
        }

        /// <summary>
        /// Returns null when no chapter matches. If identifiers repeat, the first one added wins.
        /// </summary>
        public ChapterData this[string chapter]
        {
            get
            {
                return this.FirstOrDefault(data => data.Identifier.Equals(chapter));
            }
        }
    }
}
