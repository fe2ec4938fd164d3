/*
 * Popup menu for the signed-in user with logout, password change and a link to user management.
 * Login state lives in the static UACRelayCommand.AuthenticatedUser; Update copies it into
 * Username and IsAuthenticated, and those properties change only when Update runs. Opening is
 * refused with no user, and each opening refreshes command states. A password change goes through
 * a dialog shown in DialogHost and then the authentication service, with any failure reported in
 * an error dialog.
 */
using System;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Pages.Login;
using CALREFEN.UI.WPF.ViewModels.Pages.UserManagement;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class UserMenuViewModel : PopupViewModelBase
{
	public IAuthenticationService AuthenticationService { get; }

	#region Username

	private string _username;

	public string Username
	{
		get { return _username; }
		set
		{
			if (value == _username) return;
			_username = value;
			OnPropertyChanged();
		}
	}

	#endregion //Username

	#region IsAuthenticated

	private bool _isAuthenticated;

	public bool IsAuthenticated
	{
		get { return _isAuthenticated; }
		set
		{
			if (value == _isAuthenticated) return;
			_isAuthenticated = value;
			OnPropertyChanged();

			// Lets command states re-evaluate whenever login state flips.
			UpdateCommands();
		}
	}

	#endregion //IsAuthenticated

	#region DialogHost

	public MessageDialogHostViewModel DialogHost { get; }

	#endregion //DialogHost

	#region Frame

	public FrameViewModel Frame { get; set; }

	#endregion Frame

	#region LoginPage

	public LoginPageViewModel LoginPage { get; }

	#endregion //LoginPage

	#region UserManagementPage

	public UserManagementPageViewModel UserManagementPage { get; set; }

	#endregion UserManagementPage

	protected override bool OnOpen()
	{
		UpdateCommands();

		return base.OnOpen();
	}

	#region Methods

	/// <summary>
	/// With no user, Username becomes null and IsAuthenticated false.
	/// </summary>
	public void Update()
	{
		Username = UACRelayCommand.AuthenticatedUser?.Name;
		IsAuthenticated = UACRelayCommand.AuthenticatedUser != null;
	}

	#endregion //Methods

	public UserMenuViewModel(IAuthenticationService authenticationService, MessageDialogHostViewModel dialogHost, FrameViewModel frame, LoginPageViewModel loginPage, UserManagementPageViewModel userManagementPage, string openUserManagementActionId)
	{
		AuthenticationService = authenticationService;
		DialogHost = dialogHost;
		Frame = frame;
		LoginPage = loginPage;
		UserManagementPage = userManagementPage;

		// Logout is always enabled; password change needs a user allowed to change it; user
		// management needs permission for openUserManagementActionId and a frame not already
		// showing that page.
		LogoutCommand = new RelayCommand(Logout, LogoutCanExecute);
		ChangePasswordCommand = new RelayCommand(OnChangePassword, CanChangePassword);
		GotoUserManagementCommand = new UACRelayCommand(openUserManagementActionId, GotoUserManagement, GotoUserManagementCanExecute);
	}

	protected override bool OpenCanExecute(object parameter)
	{
		return base.OpenCanExecute(parameter) && UACRelayCommand.AuthenticatedUser != null;
	}

	public ICommand LogoutCommand { get; }

	private void Logout()
	{
		IsVisible = false;

		// Hides the menu first, then hands the logout to the login page; with no login page only
		// the hiding happens.
		LoginPage?.AskForLogout();
	}

	private bool LogoutCanExecute()
	{
		return true;
	}

	#region ChangePasswordCommand

	public ICommand ChangePasswordCommand { get; }

	private bool CanChangePassword()
	{
		UserAccount user = UACRelayCommand.AuthenticatedUser;
		// False for a null user as well as for one whose PasswordChangeAllowed is false.
		return user is {PasswordChangeAllowed: true};
	}

	private void OnChangePassword()
	{
		// The menu closes before the dialog opens; the callback receives the old and new password
		// text entered.
		Close();

		ChangePasswordDialogViewModel.Show(DialogHost, (oldPassword, newPassword) =>
		                                               {
			                                               // convert the passwords
			                                               string oldPasswordHash = string.IsNullOrEmpty(oldPassword) ? null : oldPassword.ConvertToHash();
			                                               string newPasswordHash = string.IsNullOrEmpty(newPassword) ? null : newPassword.ConvertToHash();

			                                               // Compared as hashes, with empty input mapped to
			                                               // null, so two empty fields or identical entries
			                                               // send nothing to the service.
			                                               if (oldPasswordHash == newPasswordHash)
			                                               {
				                                               // same password entered
				                                               return;
			                                               }

			                                               IAuthenticationService authenticationService = AuthenticationService;
			                                               if (authenticationService == null)
			                                               {
				                                               // Without a service the change is dropped without a
				                                               // message.
				                                               return;
			                                               }

			                                               try
			                                               {
				                                               // Any exception thrown here is shown as a localized
				                                               // error dialog with a single OK button.
				                                               string username = UACRelayCommand.AuthenticatedUser.Name;
				                                               authenticationService.ChangeUserPassword(username, oldPasswordHash, newPasswordHash);
			                                               }
			                                               catch (Exception ex)
			                                               {
				                                               DialogHost.ShowDialog(MessageDialogStyle.Error, "Change password failed".Localize(), ex.GetLocalizableMessage().ToString(), new[] {new MessageDialogButtonViewModel("OK".Localize(), true, true)});
			                                               }
		                                               });
	}

	#endregion ChangePasswordCommand

	#region GotoUserManagementCommand

	public ICommand GotoUserManagementCommand { get; }

	private void GotoUserManagement()
	{
		IsVisible = false;
		// Navigates the frame to the stored user management page after hiding the menu.
		Frame.RequestNavigate(UserManagementPage, null, true);
	}

	private bool GotoUserManagementCanExecute()
	{
		// Disabled while the frame already shows a user management page.
		return !(Frame.Content is UserManagementPageViewModel);
	}

	#endregion GotoUserManagementCommand
}
