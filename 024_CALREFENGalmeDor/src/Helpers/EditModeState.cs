using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.GalmeDor.Helpers;

/// <summary>
/// Determines the current state of editing.
/// </summary>
public enum EditModeState
{
    /// <summary>
    /// Not in editing mode mode.
    /// </summary>
    None,
    /// <summary>
    /// Currently editing.
    /// </summary>
    InProgress,
    /// <summary>
    /// Editing canceled.
    /// </summary>
    Cancel, // Used to verify that there was a cancel and no unsaved messages should be displayed.
    /// <summary>
    /// After commit flow has completed, editing mode is complete.
    /// </summary>
    Commit
}
