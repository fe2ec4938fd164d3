/*
 * Shows a window while buffered spectra in an OMCSpectrumAutoSaveQueue are being saved, and
 * reports how much of the queue has drained. The view model records the queue's item count at
 * creation and uses a PropertyChangedReactor to recompute Progress on every ItemCount change. When
 * the count reaches zero it takes the same path as the cancel command: it stops the queue and
 * closes the window. Open creates the view with this view model as its data context.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Views;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels;


public class ShutDownViewModel : ControlledUpdateFrequencyViewModelBase
{
    #region Factory

    public static void Open(OMCSpectrumAutoSaveQueue omcSpectrumAutoSaveQueue)
    {
        new ShutDownView
        {
            DataContext = new ShutDownViewModel(omcSpectrumAutoSaveQueue),
            ShowActivated = true
        }.Show();
    }

    #endregion

    #region Design Time Properties

    /// <summary>
    /// Design-time sample built with the parameterless constructor, so it has no queue and no
    /// reactor.
    /// </summary>
    public static ShutDownViewModel DesignTimeInstance => new()
    {
        Message = "An important shutdown message...",
        Progress = 0.78
    };

    #endregion

    #region Properties

    #region Message

    private string _message;

    public string Message
    {
        get
        {
            return _message;
        }
        set
        {
            if(value == _message)
            {
                return;
            }

            _message = value;

            // Goes through the base class's frequency-limited notification instead of
            // OnPropertyChanged; Progress does the same.
            OnPropertyChangedFrequencyLimited(nameof(Message));
        }
    }

    #endregion

    #region Progress

    private double _progress;

    public double Progress
    {
        get
        {
            return _progress;
        }
        set
        {
            if(value == _progress)
            {
                return;
            }

            _progress = value;

            OnPropertyChangedFrequencyLimited(nameof(Progress));
        }
    }

    private readonly OMCSpectrumAutoSaveQueue _omcSpectrumAutoSaveQueue;
    private readonly int _initialSpectrumAutoSaveQueueItemCount;
    /// <summary>
    /// Kept in a field though never read again, so the reactor stays referenced for as long as this
    /// view model.
    /// </summary>
    private readonly PropertyChangedReactor<int> _spectrumAutoSaveQueueItemCountChangedReactor;

    private void UpdateProgress()
    {
        // Gives the fraction of the initial items already saved. With 40 items at the start and 10
        // left, (40 - 10) / 40 = 0.75. The cast makes the division floating point; integer
        // division would yield 0 until the end.
        Progress = (double)(_initialSpectrumAutoSaveQueueItemCount - _omcSpectrumAutoSaveQueue.ItemCount) / _initialSpectrumAutoSaveQueueItemCount;
    }

    #endregion


    #region CancelCommand

    public ICommand CancelCommand { get; private set; }

    private void Cancel()
    {
        // Stops the queue first, then closes the window; both the user's cancel and the
        // empty-queue case end here.
        _omcSpectrumAutoSaveQueue.Stop();
        Close();
    }

    #endregion

    #endregion

    #region Constructors

    private ShutDownViewModel()
    {
    }

    private ShutDownViewModel(OMCSpectrumAutoSaveQueue omcSpectrumAutoSaveQueue)
    {
        _omcSpectrumAutoSaveQueue = omcSpectrumAutoSaveQueue;
        // Snapshot taken once; all later progress is measured against this count.
        _initialSpectrumAutoSaveQueueItemCount = omcSpectrumAutoSaveQueue.ItemCount;
        _spectrumAutoSaveQueueItemCountChangedReactor = new PropertyChangedReactor<int>(omcSpectrumAutoSaveQueue, nameof(omcSpectrumAutoSaveQueue.ItemCount), OnSpectrumAutoSaveQueueItemCountChanged);

        Message = "Saving buffered spectra...".Localize();
        CancelCommand = new RelayCommand(Cancel);
    }

    #endregion

    private static void Close()
    {
        // Finds the first open ShutDownView among the application's windows rather than keeping a
        // reference to it.
        var view = System.Windows.Application.Current.Windows.OfType<ShutDownView>().First();
        view.Close();
    }

    private void OnSpectrumAutoSaveQueueItemCountChanged(PropertyChangedReactor<int> reactor, int oldValue, int newValue)
    {
        // An empty queue ends the dialog: Cancel is queued through BeginInvokeInAppThread to run
        // on the app thread, and Progress is not recomputed for this last change.
        if(newValue == 0)
        {
            ThreadingOperations.BeginInvokeInAppThread(Cancel);
        }
        else
        {
            UpdateProgress();
        }
    }
}
