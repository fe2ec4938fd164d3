/*
 * Lists an action command's states: resetting, reset, preparing, prepared, processing, finished,
 * aborted, plus Undefined.
 */
namespace CALREFEN.Driver
{
    public enum ActionCommandState
    {
        Undefined,
        Resetting,
        Reset,
        Preparing,
        Prepared,
        Processing,
        Finished,
        Aborted
    }
}
