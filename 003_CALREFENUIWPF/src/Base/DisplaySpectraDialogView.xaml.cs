/*
 * Code-behind for the spectra dialog view; it only loads its XAML through InitializeComponent.
 */
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Views;

namespace CALREFEN.UI.WPF.Base;

public partial class DisplaySpectraDialogView : MessageDialogView
{
	public DisplaySpectraDialogView()
	{
		InitializeComponent();
	}
}
