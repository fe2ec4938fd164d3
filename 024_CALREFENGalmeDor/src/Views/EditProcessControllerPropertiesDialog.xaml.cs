/*
 * Code-behind for a properties dialog that loads its XAML layout and overrides window-state
 * handling: on restore it calls the shared helper with no saved data, and on save it does nothing.
 */
using System.Windows;
using CALREFEN.Extension;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.Controls;

namespace CALREFEN.GalmeDor.Views {
    /// <summary>
    /// Interaction logic for EditProcessControllerPropertiesDialog.xaml
    /// </summary>
    public partial class EditProcessControllerPropertiesDialog {
        public EditProcessControllerPropertiesDialog() {
            InitializeComponent();
        }

        protected override void RestoreWindowState() {
            WindowStateData.RestoreWindowOrCenterOnPrimaryScreen(this, null);
        }

        /// <summary>
        /// The body is empty, so closing this dialog writes no window position or size.
        /// </summary>
        protected override void SaveWindowState() {
            
        }
    }
}
