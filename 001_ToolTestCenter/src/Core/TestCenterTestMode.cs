/*
 * Lists the test modes, each tagged with a localization key for its display text.
 */
using CALREFEN.Babel;

namespace Tool.TestCenter.Core
{
    public enum TestCenterTestMode
    {
        [LocalizedDescription("Unknown")]
        Unknown,
        [LocalizedDescription("TestMode_ASS")]
        ASS,
        [LocalizedDescription("TestMode_DEL")]
        DEL,
        [LocalizedDescription("TestMode_FAT")]
        FAT,
        [LocalizedDescription("TestMode_JUST")]
        JUST,
        [LocalizedDescription("TestMode_SAT")]
        SAT,
        [LocalizedDescription("TestMode_SRV")]
        SRV,
        [LocalizedDescription("TestMode_RMA")]
        RMA,
        [LocalizedDescription("TestMode_PAR")]
        PAR,
        [LocalizedDescription("TestMode_TEST")]
        TEST,

        // The workflow controllers name "no mode chosen yet" so.
        [LocalizedDescription("Unknown")]
        None = Unknown,
        /// <summary>
        /// None and Undefined share Unknown's value of 0, so the three compare equal, and turning 0
        /// into text may yield any of the three names.
        /// </summary>
        [LocalizedDescription("Unknown")]
        Undefined = Unknown
    }
}
