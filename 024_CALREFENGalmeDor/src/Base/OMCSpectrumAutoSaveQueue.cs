using CALREFEN.Babel;
using CALREFEN.Toolkit.Services;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.Base;

/// <summary>
/// Spectrum auto save queue that reports save failures to the error log.
/// </summary>
public class OMCSpectrumAutoSaveQueue : SpectrumAutoSaveQueue
{
    #region Protected/Internal Methods

    /// <inheritdoc />
    protected override bool OnError(QueueItem item, out LocalizableText optionalTemporaryUnavailableMessage)
    {
        // Failures are logged only when an exception was captured; an error with no exception is
        // still handled the same way.
        var exception = item.LastException;
        if (exception != null)
        {
            ErrorLogViewModel.Instance.AddError("Spectrum auto save failed.", exception);
        }

        // Returning false with no message reports the save failure as not temporary.
        optionalTemporaryUnavailableMessage = null;
        return false;
    }

    #endregion
    
    #region Public Methods

    /// <summary>
    /// Adds the specified item to the queue.
    /// </summary>
    public void Enqueue(QueueItem item)
    {
        // Items is filled directly, so this method does not wrap the addition in any queue-side
        // checks.
        this.Items.Add(item);
    }

    #endregion
}
