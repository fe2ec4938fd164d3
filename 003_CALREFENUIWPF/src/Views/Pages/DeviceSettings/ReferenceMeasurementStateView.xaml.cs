/*
 * Code-behind for a view that loads its XAML content and exposes one boolean dependency property,
 * SimpleDisplay.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class ReferenceMeasurementStateView
  {

    /// <summary>
    /// Defaults to false, so the view shows its non-simple form unless a parent sets it.
    /// </summary>
    public static readonly DependencyProperty SimpleDisplayProperty = DependencyProperty.Register(
      nameof(SimpleDisplay),
      typeof(bool),
      typeof(ReferenceMeasurementStateView),
      new PropertyMetadata(false));

    public bool SimpleDisplay
    {
      get => (bool)GetValue(SimpleDisplayProperty);
      set => SetValue(SimpleDisplayProperty, value);
    }


    public ReferenceMeasurementStateView()
    {
      InitializeComponent();
    }
  }
