/*
 * Code-behind for a control that loads its XAML content and exposes one dependency property,
 * ModelCheckResultButtonVisibility, for the XAML to bind to.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Controls;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class DoubleTextBoxView 
  {
    public DoubleTextBoxView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Defaults to Visible, so the button stays shown unless a user of the control sets it to
    /// Hidden or Collapsed.
    /// </summary>
    public static readonly DependencyProperty ModelCheckResultButtonVisibilityProperty
      = DependencyProperty.Register(nameof(ModelCheckResultButtonVisibility), typeof(Visibility), typeof(DoubleTextBoxView), new PropertyMetadata(Visibility.Visible));


    public Visibility ModelCheckResultButtonVisibility
    {
      get => (Visibility) GetValue(ModelCheckResultButtonVisibilityProperty);
      set => SetValue(ModelCheckResultButtonVisibilityProperty, value);
    }
  }
