/*
 * Window that shows an AdditionalMeasurementWindowViewModel and borrows the main window's icon and
 * title. Its position and size are restored from, and saved back to, a WindowStateData object
 * passed in by the caller. The CustomWindow base calls RestoreWindowState and SaveWindowState.
 * When the window closes, the model is told through OnWindowClosed.
 */
using CALREFEN.Babel;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay;
using CALREFEN.UI.WPF.Controls;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CALREFEN.UI.WPF.Views.Pages.DataDisplay
{
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class AdditionalMeasurementWindow : CustomWindow
  {
    public AdditionalMeasurementWindowViewModel Model { get; private set; }

    /// <summary>
    /// When false, the saved state is ignored on opening and the window is centred, but it is still
    /// written back on save.
    /// </summary>
    private readonly Boolean _restoreOnInit;

    private readonly WindowStateData _restoreState;


    public AdditionalMeasurementWindow(AdditionalMeasurementWindowViewModel model, WindowStateData restoreState, Boolean restoreOnInit = true)
    {
      CloseButtonToolTipText = new LazyLocalizationString("Close measurement window".ToLocalizableText());
      Model = model;
      _restoreState = restoreState;
      _restoreOnInit = restoreOnInit;

      Icon = Application.Current.MainWindow.Icon;
      Title = Application.Current.MainWindow.Title;

      // DataContext is set before InitializeComponent so bindings in the XAML resolve against the
      // model as soon as they are created.
      DataContext = this.Model;


      InitializeComponent();
    }


    protected override void RestoreWindowState()
    {
      // Passing null makes WindowStateData centre the window on the primary screen instead of
      // applying the stored placement.
      WindowStateData.RestoreWindowOrCenterOnPrimaryScreen(this, _restoreOnInit ? _restoreState : null);
    }



    public void SaveWindowStateExplicitly()
    {
      SaveWindowState();
    }

    protected override void SaveWindowState()
    {
      // A null state object means nothing is saved.
      if (_restoreState != null) {
        _restoreState.SetFrom(this);
      }
    }


    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      // The base close handling runs first, then the model is notified; a null Model is skipped.
      Model?.OnWindowClosed();
    }
  }
}
