namespace CALREFEN.UI.WPF.ResultView
{
    /// <summary>
    /// Result Views must support this.
    /// </summary>
    public interface IIgnoreHomeBoundsChangeSupport
    {
        /// <summary>
        /// Set by a caller that wants the view to leave its home bounds unchanged for now; each
        /// result view implements this so the flag can be set without knowing the concrete view
        /// type.
        /// </summary>
        bool IgnoreHomeBoundsChange { get; set; }
    }
}
