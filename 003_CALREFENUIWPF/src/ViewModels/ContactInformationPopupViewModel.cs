/*
 * Popup offering two ways of contact. The mail command closes the popup and opens an interactive
 * mail with a localized service name, address and subject on a separate STA thread. OK hides the
 * visual element bound to this popup, then runs the support-request command supplied from outside,
 * if one is set.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Platform.Windows.Io.Mail;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;
using Path = System.IO.Path;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class ContactInformationPopupViewModel : PopupViewModelBase
    {
        #region MailToCommand

        public RelayCommand MailToCommand { get; }

        private void MailTo()
        {
            this.Close();

            // The mail is opened on its own thread, so the UI thread is not blocked while it runs.
            var thread = new Thread(() =>
            {
                SendMail.SendInteractive(
                    "ServiceMailName".Localize(),
                    "ServiceMailAddress".Localize(),
                    "ServiceMailGeneralSubject".Localize(),
                    ""
                    );
            });

            // The apartment state can only be set before Start, so this call has to come first.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }

        #endregion

        #region CreateSupportRequestCommand

        private RelayCommand? _createSupportRequestCommand;

        public RelayCommand? CreateSupportRequestCommand
        {
            get => _createSupportRequestCommand;
            set
            {
                if (value == _createSupportRequestCommand) return;
                _createSupportRequestCommand = value;
                OnPropertyChanged(nameof(CreateSupportRequestCommand));
            }
        }

        #endregion

        public ContactInformationPopupViewModel()
        {
            MailToCommand = new RelayCommand(MailTo);
        }

        protected override void OnOk()
        {
            // Depth-first search of the main window's visual tree for the first element whose
            // DataContext is this instance; if none is found, nothing is hidden.
            FrameworkElement? popUpElement =
                Application.Current.MainWindow.EnumerateVisualDescendantsDepthFirst().OfType<FrameworkElement>()
                    .FirstOrDefault(x => x.DataContext == this);

            if (popUpElement != null)
                popUpElement.Visibility = Visibility.Collapsed;

            // No-op when no command was assigned.
            CreateSupportRequestCommand?.Execute(null);
        }
    }
}
