/*
 * Hosts the user list on a headered page and manages its navigation bar and selection. The
 * constructor builds a two-item navigation bar: a home/back icon, then a disabled page label. Each
 * time the page is about to activate, it picks the icon from the source page, refreshes the list
 * from the authentication service and, if nothing is selected, selects the signed-in user's item.
 * Leaving the page clears every item's changes-won't-apply hint.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using System.Linq;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement
{
    public class UserManagementPageViewModel : HeaderedPageViewModelBase
    {
        /// <summary>
        /// Kept as a field so OnBeforeActivate can change its icon on each activation after the bar
        /// is built.
        /// </summary>
        private readonly PageHeaderNavigationBarIconItemViewModel _backIcon;

        //........................................Constructor

            public UserManagementPageViewModel(Toolkit.Authentication.IAuthenticationService authenticationService, MessageDialogHostViewModel dialogHost)
            {
                AuthenticationService = authenticationService;
                DialogHost            = dialogHost;
                // The list receives the same dialog host as the page, so its add-user and error
                // dialogs appear there.
                UserList              = new UserListViewModel(DialogHost);

                _backIcon = new() {IconKey = "HomeIcon"};

                Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>()
                {
                    _backIcon,
                    new PageHeaderNavigationBarItemViewModel() {Label = "UserManagement".ToLocalizableText(), IsEnabled = false}
                };
            }

        //........................................Constructor

        #region Properties

        //.....................................................AuthenticationService (Public Read-Only Property)

            public Toolkit.Authentication.IAuthenticationService AuthenticationService { get; }

        //.....................................................AuthenticationService (Public Read-Only Property)

            public MessageDialogHostViewModel DialogHost { get; }

            public UserListViewModel UserList { get; }

        #endregion

        #region Overrides of PageViewModelBase

        public override void OnBeforeActivate(FrameNavigationArgs args)
        {
            var sourcePage = args.SourcePage as HeaderedPageViewModelBase;

            // In process, the source page's own icon is reused; otherwise a source page gives a
            // back icon. With no source page, both branches give HomeIcon.
            if (Toolkit.UserInterface.IsInProcess)
            {
                _backIcon.IconKey = sourcePage?.IconKey ?? "HomeIcon";
            }
            else
            {
                _backIcon.IconKey = sourcePage != null ? "BackIcon" : "HomeIcon";
            }
            
            // Refreshed before the selection check so the lookup below sees the service's current
            // users.
            UserList.Update(AuthenticationService);

            if (UserList.SelectedItem == null)
            {
                // An existing selection is kept; if no item's name matches the signed-in user, the
                // selection stays null.
                UserList.SelectedItem = UserList.Items.FirstOrDefault(x => x.Model.Name == UACRelayCommand.AuthenticatedUser?.Name);
            }
        }

        public override void OnDeactivate(FrameNavigationArgs args)
        {
            UserList.Items.ForEach(x => x.ShowChangesWontApplyInstantlyHint = false);
        }

        #endregion

        #region Overrides of HeaderedPageViewModelBase

        public override string NavigateToNameKey => "UserManagement";

        #endregion
    }
}
