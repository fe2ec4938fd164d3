/*
 * Code-behind for a view that only builds its XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class ProcessControllersPropertiesView 
  {
    public ProcessControllersPropertiesView()
    {
      InitializeComponent();
    }
  }
