/*
 * Builds a dialog that lists the given device profiles and preselects the active one. The chosen
 * profile name goes to the callback when Select is pressed or an item is double-clicked. Each
 * selection change re-evaluates the command, which stays disabled until a profile other than the
 * active one is selected.
 */
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;


namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    public class SelectDeviceProfileDialogViewModel : MessageDialogViewModel
    {
        public SelectDeviceProfileDialogViewModel(string[] availableProfiles, string activeProfile, System.Action<string> okAction)
        {
            ActiveProfile = activeProfile;
            Caption = "SelectDeviceProfileDialogCaption".ToLocalizableText();
            Message = "SelectDeviceProfileDialogMessage".ToLocalizableText();

            // The lambda reads Profiles only when it runs, so the command can be created before
            // the list is assigned below.
            OkCommand = new RelayCommand(() => { okAction.Invoke((string)Profiles.SelectedItem.Value); }, CanOk);
            Buttons.Add(new MessageDialogButtonViewModel("Select".Localize(), OkCommand, true) { Dialog = this });
            Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), true, true) { Dialog = this });

            Profiles = new SimpleListBoxViewModel()
            {
                Items = new UIObservableCollection<SimpleListBoxItemViewModel>(availableProfiles.Select(x => new SimpleListBoxItemViewModel() { Header = new LazyLocalizationString(x.ToLocalizableText()), Value = x, LeftDoubleClickCommand = OkCommand }))
            };
            // If no item matches the active profile, nothing is selected. The handler is attached
            // after this line, so the initial selection does not call UpdateCommands.
            Profiles.SelectedItem = Profiles.Items.FirstOrDefault(x => (string)x.Value == activeProfile);
            Profiles.SelectedItemChanged += OnProfilesSelectedItemChanged;
        }

        public string ActiveProfile { get; }
        public RelayCommand OkCommand { get; }
        public SimpleListBoxViewModel Profiles { get; }

        private void OnProfilesSelectedItemChanged(object sender, System.EventArgs e)
        {
            UpdateCommands(OkCommand);
        }

        private bool CanOk()
        {
            return Profiles.SelectedItem != null && (string)Profiles.SelectedItem.Value != ActiveProfile;
        }
    }
}
