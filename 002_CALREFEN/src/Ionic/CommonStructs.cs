/*
 * Three internal enums: which file time is meant, comparison operators whose symbols are held in
 * Description attributes, and the logical connectives NONE, AND, OR and XOR.
 */
using System.ComponentModel;
namespace Ionic
{
    /// <summary>
    /// Indicates which of the file times is meant.
    /// </summary>
    enum WhichTime
    {
        atime,
        mtime,
        ctime,
    }
    enum ComparisonOperator
    {
        [Description(">")]
        GreaterThan,

        [Description(">=")]
        GreaterThanOrEqualTo,

        [Description("<")]
        LesserThan,

        [Description("<=")]
        LesserThanOrEqualTo,

        [Description("=")]
        EqualTo,

        [Description("!=")]
        NotEqualTo
    }

    enum LogicalConjunction
    {
        NONE,AND, OR, XOR
    }
}
