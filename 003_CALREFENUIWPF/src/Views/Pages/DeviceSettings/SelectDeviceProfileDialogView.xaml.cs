/*
 * Code-behind for a dialog view that only loads its XAML content.
 */
using System.Diagnostics.CodeAnalysis;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class SelectDeviceProfileDialogView 
  {
    public SelectDeviceProfileDialogView()
    {
      InitializeComponent();
    }
  }
