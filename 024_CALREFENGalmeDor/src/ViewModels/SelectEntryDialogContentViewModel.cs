/*
 * Holds the list content of a selection dialog: it wraps each SelectEntry in a row view model and
 * turns the selected rows into a list passed to callbacks supplied by the caller. One constructor
 * sets up single selection and adapts single-entry callbacks to the list form by taking the first
 * element. The other sets up multi selection and stores the list callbacks as given. OK and the
 * alternative OK each close Dialog, then pass the selected models, in Devices order, to their
 * action, so Dialog has to be assigned before either runs. Rows call UpdateCommands on every
 * selection change so both commands re-query whether they can execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.GalmeDor.ViewModels;

/// <summary>
/// Plain entry shown in the dialog; the same object, with its Data, is what the callbacks receive
/// back.
/// </summary>
public class SelectEntry
{
    public string Name { get; set; }

    public string Description { get; set; }

    public object Data { get; set; }
}

public class SelectEntryDialogContentViewModel : ViewModelBase
{
    #region Properties

    public MessageDialogViewModel Dialog { get; internal set; }

    #region Devices

    public SelectEntryDialogContentDeviceViewModel[] Devices { get; private set; }

    #endregion

    #region OkCommand

    public ICommand OkCommand { get; private set; }

    private void Ok()
    {
        Dialog.Close();
        // The selection is read from the rows' current state at the moment OK runs, after the
        // dialog has been closed.
        _okAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToList());
    }

    private readonly Action<List<SelectEntry>> _okAction;

    /// <summary>
    /// Enabled only when at least one row is selected, and a supplied predicate can still disable
    /// it. With no row selected this returns false without calling the predicate, so the predicate
    /// never sees an empty list.
    /// </summary>
    private bool OkCanExecute()
    {
        if(Devices.Any(x => x.IsSelected))
        {
            if(_okCanExecute is not null)
            {
                return _okCanExecute(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToList());
            }

            // return true if entries are selected and no canExecute function overrides it.
            return true;
        }

        return false;
    }

    private readonly Func<List<SelectEntry>, bool> _okCanExecute;

    #endregion

    #region AlternativeOkCommand

    public ICommand AlternativeOkCommand { get; private set; }

    private void AlternativeOk()
    {
        Dialog.Close();
        _alternativeOkAction(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToList());
    }

    private readonly Action<List<SelectEntry>> _alternativeOkAction;

    /// <summary>
    /// Same rule as OkCanExecute, applied with the alternative predicate.
    /// </summary>
    private bool AlternativeOkCanExecute()
    {
        if(Devices.Any(x => x.IsSelected))
        {
            if(_alternativeOkCanExecute is not null)
            {
                return _alternativeOkCanExecute(Devices.Where(x => x.IsSelected).Select(x => x.Model).ToList());
            }

            // return true if entries are selected and no canExecute function overrides it.
            return true;
        }

        return false;
    }

    private readonly Func<List<SelectEntry>, bool> _alternativeOkCanExecute;

    #endregion

    #region AllowMultiSelection

    public bool AllowMultiSelection { get; private set; }

    #endregion

    #endregion

    #region Constructors

    /// <summary>
    /// Single-selection setup. The row setter keeps at most one row selected here, and the
    /// can-execute methods call through only when some row is selected, so i[0] is the one selected
    /// entry.
    /// </summary>
    public SelectEntryDialogContentViewModel(IEnumerable<SelectEntry> devices, Action<SelectEntry> okAction, Func<SelectEntry, bool> okCanExecute = null, Action<SelectEntry> alternativeOkAction = null, Func<SelectEntry, bool> alternativeOkCanExecute = null)
    {
        // create view models of the entries
        Devices = devices.Select(x => new SelectEntryDialogContentDeviceViewModel(x, this)).ToArray();
        _okAction = i =>
                    {
                        okAction(i[0]);
                    };

        // Predicates that are not given stay null, which the can-execute methods treat as "any
        // selection is enough".
        if(okCanExecute is not null)
        {
            _okCanExecute = i =>
                            {
                                return okCanExecute(i[0]);
                            };
        }

        if(alternativeOkAction is not null)
        {
            _alternativeOkAction = i =>
                                   {
                                       alternativeOkAction(i[0]);
                                   };
        }

        if(alternativeOkCanExecute is not null)
        {
            _alternativeOkCanExecute = i =>
                                       {
                                           return alternativeOkCanExecute(i[0]);
                                       };
        }

        AllowMultiSelection = false;
        OkCommand = new RelayCommand(Ok, OkCanExecute);
        AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
    }

    /// <summary>
    /// Multi-selection setup: callbacks receive every selected entry in Devices order, and optional
    /// callbacks that are not given are stored as null.
    /// </summary>
    public SelectEntryDialogContentViewModel(IEnumerable<SelectEntry> devices, Action<List<SelectEntry>> okAction, Func<List<SelectEntry>, bool> okCanExecute = null, Action<List<SelectEntry>> alternativeOkAction = null, Func<List<SelectEntry>, bool> alternativeOkCanExecute = null)
    {
        // create view models of the entries
        Devices = devices.Select(x => new SelectEntryDialogContentDeviceViewModel(x, this)).ToArray();
        _okAction = okAction;
        _okCanExecute = okCanExecute;
        _alternativeOkAction = alternativeOkAction;
        _alternativeOkCanExecute = alternativeOkCanExecute;

        AllowMultiSelection = true;
        OkCommand = new RelayCommand(Ok, OkCanExecute);
        AlternativeOkCommand = new RelayCommand(AlternativeOk, AlternativeOkCanExecute);
    }

    #endregion
}
