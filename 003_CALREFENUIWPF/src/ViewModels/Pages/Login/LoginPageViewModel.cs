/*
 * Drives a login page through three states. It waits in Init until BeforeLogin succeeds, offers
 * user selection in Select, and shows a busy form in Login once authentication succeeds. The host
 * supplies the authentication service and per-service settings through the two setter methods;
 * both are dereferenced during a login, so they must be set first. Choosing a user fills the form
 * and may log in at once, and a successful login saves the last user and remembered hashes through
 * the save callback. Arriving back on the page by GoBack while logged in logs out and returns to
 * Select. UpdateFormVisibility maps the state to the form that is shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.Toolkit.Authentication.Data.v2;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Resources.Icons;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Login
{
	public class LoginPageViewModel : HeaderedPageViewModelBase
	{
		#region Basic/Internal

		/// <summary>
		/// Values for _internalState. The login, shutdown, restart, logoff and back commands are
		/// enabled only in Select.
		/// </summary>
		private abstract class InternalStates
		{
			public const Int32 Init = 0;
			public const Int32 Select = 1;
			public const Int32 Login = 2;
		}

		#endregion

		#region Configuration

		private IAuthenticationService _authenticationService;

		/// <summary>
		/// Replacing the service rebuilds Users at once from that service, and passing null empties
		/// the list.
		/// </summary>
		public void SetAuthenticationService(IAuthenticationService authenticationService)
		{
			_authenticationService = authenticationService;

			Users.Update(_authenticationService, SelectOtherUserCommand);
		}

		private PerServiceLoginSettings _settings;
		private Action<PerServiceLoginSettings> _saveSettingsAction;

		/// <summary>
		/// The popup's open check depends on whether settings exist, so it is requeried here.
		/// AutoLoginEnabled is re-raised because its value is read from the new settings.
		/// </summary>
		public void SetSettings(PerServiceLoginSettings settings, Action<PerServiceLoginSettings> saveSettingsAction)
		{
			_settings = settings;
			_saveSettingsAction = saveSettingsAction;

			SettingsPopupButton.Popup.UpdateCommands();

			OnPropertyChanged(nameof(AutoLoginEnabled));
		}

		#endregion

		#region Login actions

		public MessageDialogHostViewModel DialogHost { get; }

		public Action SetReadyToShow { get; }

		public Func<Boolean> BeforeLogin { get; }

		public Action AfterLogin { get; }

		public Action BeforeLogout { get; }

		#endregion

		#region General

		private LazyLocalizationString _loginPrompt = StringExtensions.ToLocalizableText("LoginPrompt");

		public LazyLocalizationString LoginPrompt
		{
			get => _loginPrompt;
			set
			{
				if (value == _loginPrompt)
				{
					return;
				}

				_loginPrompt = value;
				OnPropertyChanged(nameof(LoginPrompt));
			}
		}

		#endregion

		#region Settings

		public PopupListButtonViewModel SettingsPopupButton { get; }

		/// <summary>
		/// Stored in the per-service settings and read as false while no settings are set. A change
		/// saves the settings at once, closes the settings popup and refreshes which form is shown.
		/// </summary>
		public Boolean AutoLoginEnabled
		{
			get => _settings?.AutoLoginEnabled ?? false;
			set
			{
				if (value == AutoLoginEnabled)
				{
					return;
				}

				if (_settings != null)
				{
					_settings.AutoLoginEnabled = value;
				}

				SettingsPopupButton.Popup.IsVisible = false;

				if (_settings != null)
				{
					_saveSettingsAction.Invoke(_settings);
				}

				OnPropertyChanged();

				UpdateFormVisibility();
			}
		}

		private class SettingsPopup : PopupViewModelBase
		{
			private readonly LoginPageViewModel _parent;

			public SettingsPopup(LoginPageViewModel parent)
			{
				_parent = parent;
			}

			/// <summary>
			/// The settings popup can open only after SetSettings has supplied settings.
			/// </summary>
			protected override bool OpenCanExecute(object parameter)
			{
				return _parent._settings != null;
			}
		}

		#endregion

		#region Shared

		/// <summary>
		/// Called once after BeforeLogin succeeds. It selects the last user who logged in, and logs
		/// in straight away only when a user ended up selected with RememberPassword set.
		/// </summary>
		private void TryAutoLogin()
		{
			if (_settings == null || !AutoLoginEnabled)
			{
				return;
			}

			// The other-user entry has no Model and is appended last, so TakeWhile stops before it
			// and Model.Name is never read on a null Model.
			Users.Items
				.TakeWhile(x => x.Model != null)
				.FirstOrDefault(x => x.Model.Name == _settings.LastUserLoggedIn)
				?.Select();

			if (Users.SelectedItem != null && RememberPassword)
			{
				Login();
			}
		}

		private Boolean _showBusyForm;

		public Boolean ShowBusyForm
		{
			get => _showBusyForm;
			private set
			{
				if (value == _showBusyForm)
				{
					return;
				}

				_showBusyForm = value;
				OnPropertyChanged(nameof(ShowBusyForm));
			}
		}

		#endregion

		#region Login

		public String LoggedInUsername { get; set; }

		private Boolean _isLoggedIn;

		public Boolean IsLoggedIn
		{
			get => _isLoggedIn;
			private set
			{
				if (value == _isLoggedIn)
				{
					return;
				}

				_isLoggedIn = value;
				OnPropertyChanged(nameof(IsLoggedIn));
			}
		}

		#endregion

		#region Select

		private Boolean _showSelectUserForm;

		public Boolean ShowSelectUserForm
		{
			get => _showSelectUserForm;
			private set
			{
				if (value == _showSelectUserForm)
				{
					return;
				}

				_showSelectUserForm = value;
				OnPropertyChanged(nameof(ShowSelectUserForm));
			}
		}

		public UserListViewModel Users { get; } = new UserListViewModel();

		/// <summary>
		/// Resets the form for the new selection, which may be none. An account with no password
		/// hash logs in immediately. Otherwise a remembered hash is used only if one is stored
		/// under this name and the account allows remembering passwords.
		/// </summary>
		private void Users_SelectedItemChanged(Object sender, EventArgs e)
		{
			ClearLoginForm();

			var model = Users.SelectedItem?.Model;
			if (model != null)
			{
				Username = model.Name;

				// Anonymous users can login without a password
				if (model.PasswordHash == null)
				{
					Login();
					return;
				}
				else
				{
					var storedPassword = _settings.RememberedPasswords.Any(x => x.Item1 == Username) && model.CanEnableRememberPassword;

					// A non-empty run of spaces keeps the password box from looking empty. The
					// Password setter clears _useStoredPassword, so the flag must be assigned
					// after Password, as done here.
					Password = storedPassword ? "          " : String.Empty;
					RememberPassword = storedPassword;
					_useStoredPassword = storedPassword;
				}
			}

			UpdateFormVisibility();
		}

		public RelayCommand SelectOtherUserCommand { get; }

		/// <summary>
		/// Switches to the full form, where a name can be typed for an account that is not in the
		/// visible list.
		/// </summary>
		private void SelectOtherUser()
		{
			ClearLoginForm();

			_selectingOtherUser = true;

			UpdateFormVisibility();
		}

		private Boolean _selectingOtherUser;

		#endregion

		#region Login

		/// <summary>
		/// _useStoredPassword is cleared explicitly because the Password setter returns early,
		/// without resetting it, when the password is already empty.
		/// </summary>
		private void ClearLoginForm()
		{
			Username = String.Empty;
			Password = String.Empty;
			RememberPassword = false;
			_useStoredPassword = false;

			Error = null;
		}

		private Boolean _showPasswordOnlyLoginForm;

		public Boolean ShowPasswordOnlyLoginForm
		{
			get => _showPasswordOnlyLoginForm;
			private set
			{
				if (value == _showPasswordOnlyLoginForm)
				{
					return;
				}

				_showPasswordOnlyLoginForm = value;
				OnPropertyChanged();
			}
		}

		private Boolean _showFullLoginForm;

		public Boolean ShowFullLoginForm
		{
			get => _showFullLoginForm;
			private set
			{
				if (value == _showFullLoginForm)
				{
					return;
				}

				_showFullLoginForm = value;
				OnPropertyChanged();
			}
		}

		private String _username;

		public String Username
		{
			get => _username;
			set
			{
				if (value == _username)
				{
					return;
				}

				_username = value;
				OnPropertyChanged();
			}
		}

		private String _password;

		public String Password
		{
			get => _password;
			set
			{
				if (value == _password)
				{
					return;
				}

				_password = value;
				// Any edit to the password means the remembered hash no longer applies.
				_useStoredPassword = false;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True only while the password box still shows the remembered-password spaces. Login then
		/// sends the stored hash instead of hashing Password.
		/// </summary>
		private Boolean _useStoredPassword;

		private LazyLocalizationString _error;

		public LazyLocalizationString Error
		{
			get => _error;
			set
			{
				if (value == _error)
				{
					return;
				}

				_error = value;
				OnPropertyChanged();
			}
		}

		private Boolean _showRememberPasswordSwitch;

		public Boolean ShowRememberPasswordSwitch
		{
			get => _showRememberPasswordSwitch;
			private set
			{
				if (value == _showRememberPasswordSwitch)
				{
					return;
				}

				_showRememberPasswordSwitch = value;
				OnPropertyChanged();
			}
		}

		private Boolean _rememberPassword;

		public Boolean RememberPassword
		{
			get => _rememberPassword;
			set
			{
				if (value == _rememberPassword)
				{
					return;
				}

				_rememberPassword = value;
				OnPropertyChanged();
			}
		}

		public RelayCommand GotoUserSelectionCommand { get; }

		/// <summary>
		/// Returns to the list of visible users by leaving other-user mode and clearing the
		/// selection.
		/// </summary>
		private void GotoUserSelection()
		{
			_selectingOtherUser = false;
			Users.SelectedItem = null;
			UpdateFormVisibility();
		}

		public ICommand LoginCommand { get; }

		/// <summary>
		/// Sends the name and hash to the authentication service and sets Error from the response;
		/// Error is null when the error is NoError. On failure the page stays in Select. On success
		/// the user is handed to UAC commands, the settings are saved, the page moves to Login and
		/// AfterLogin runs.
		/// </summary>
		private void Login()
		{
			var username = Username;
			// The code uses First, not FirstOrDefault, because _useStoredPassword is set to true
			// only after checking that an entry for this name exists.
			var passwordHash = _useStoredPassword
				? _settings.RememberedPasswords.First(x => x.Item1 == username).Item2
				: ComputePasswordHash(Password);

			var response = _authenticationService.Login(username, passwordHash);

			Error = response.Error != AuthenticationError.NoError ? response.Error.ToLocalizableText() : null;

			if (!response.Success)
			{
				IsLoggedIn = false;
				UpdateFormVisibility();
				Logger.Information("Login", $"Login user '{username}' on service '{_settings.ServiceId}' failed with reason '{Error}'");
				return;
			}

			IsLoggedIn = true;
			LoggedInUsername = username;
			UACRelayCommand.AuthenticatedUser = response.AuthenticatedUser;
			Logger.Information("Login", $"User '{username}' logged in on service '{_settings.ServiceId}'");

			// Remember service-specific settings
			_settings.LastUserLoggedIn = username;
			// RememberedPasswords holds (name, hash) tuples. When no entry matches, FirstOrDefault
			// yields a default tuple with a null name, which the null check detects. The old entry
			// is removed so that a new login replaces it rather than adding a duplicate.
			var passwordForUser = _settings.RememberedPasswords.FirstOrDefault(x => x.Item1 == username);
			if (passwordForUser.Item1 != null)
			{
				_settings.RememberedPasswords.Remove(passwordForUser);
			}

			// With RememberPassword unchecked, this user's stored hash is forgotten, because the
			// old entry was already removed above.
			if (RememberPassword)
			{
				_settings.RememberedPasswords.Add((username, passwordHash));
			}

			// Limit number of saved passwords
			if (_settings.RememberedPasswords.Count > 100)
			{
				// Entries are appended, so index 0 is the oldest. Each login removes this user's
				// entry before adding at most one, so a single removal keeps a list that held at
				// most 100 entries from growing.
				_settings.RememberedPasswords.RemoveAt(0);
			}

			_saveSettingsAction?.Invoke(_settings);

			// Entering Login disables the Select-only commands and switches to the busy form.
			_internalState = InternalStates.Login;
			UpdateCommands();
			UpdateFormVisibility();

			// AfterLogin runs on the thread pool and is not awaited, so Login returns before
			// AfterLogin finishes.
			Task.Run(AfterLogin);
		}

		/// <summary>
		/// A null or empty password is sent as a null hash instead of being hashed.
		/// </summary>
		private static String ComputePasswordHash(String password)
		{
			return String.IsNullOrEmpty(password) ? null : AuthenticationHelper.ConvertToHash(password);
		}

		#endregion

		#region Buttons

		private Boolean CanLogin()
		{
			return _internalState == InternalStates.Select;
		}

		public ICommand ShutdownCommand { get; }

		public Action ShutdownAction { get; set; }

		private void Shutdown()
		{
			var dialog = new MessageDialogViewModel(
				MessageDialogStyle.OKCancel,
				KnownGlyphIcon.Ergo_shutdown,
				"WindowsShutdown".Localize(),
				"WindowsShutdownOrCancelDialogMessage".Localize(),
				null,
				new MessageDialogButtonViewModel("OK".Localize(), ShutdownAction, false, false, true),
				new MessageDialogButtonViewModel("Cancel".Localize(), true, true));

			DialogHost.ShowDialog(dialog);
		}

		/// <summary>
		/// Windows shutdown, restart and logoff are offered only in Select, in shell mode, and once
		/// the host has set the matching action. Each of these commands shows a confirmation dialog
		/// whose OK button runs that action.
		/// </summary>
		private Boolean CanShutdown()
		{
			return _internalState == InternalStates.Select && Toolkit.UserInterface.ShellMode && ShutdownAction != null;
		}

		public ICommand RestartCommand { get; }

		public Action RestartAction { get; set; }

		private void Restart()
		{
			var dialog = new MessageDialogViewModel(
				MessageDialogStyle.OKCancel,
				KnownGlyphIcon.Ergo_reload,
				"WindowsRestart".Localize(),
				"WindowsRestartOrCancelDialogMessage".Localize(),
				null,
				new MessageDialogButtonViewModel("OK".Localize(), RestartAction, false, false, true),
				new MessageDialogButtonViewModel("Cancel".Localize(), true, true));

			DialogHost.ShowDialog(dialog);
		}

		private Boolean CanRestart()
		{
			return _internalState == InternalStates.Select && Toolkit.UserInterface.ShellMode && RestartAction != null;
		}

		public ICommand LogoffCommand { get; }

		public Action LogoffAction { get; set; }

		private void Logoff()
		{
			var dialog = new MessageDialogViewModel(
				MessageDialogStyle.OKCancel,
				KnownGlyphIcon.Ergo_logout,
				"WindowsLogoff".Localize(),
				"WindowsLogoffOrCancelDialogMessage".Localize(),
				null,
				new MessageDialogButtonViewModel("OK".Localize(), LogoffAction, false, false, true),
				new MessageDialogButtonViewModel("Cancel".Localize(), true, true));

			DialogHost.ShowDialog(dialog);
		}

		private Boolean CanLogoff()
		{
			return _internalState == InternalStates.Select && Toolkit.UserInterface.ShellMode && LogoffAction != null;
		}

		public RelayCommand GoBackCommand { get; }

		private void GoBack()
		{
			Frame?.RequestGoBack();
		}

		/// <summary>
		/// With no frame, the lifted comparison null &gt; 1 is false, so going back is disabled.
		/// Going back needs at least two pages on the stack.
		/// </summary>
		private Boolean CanGoBack()
		{
			return Frame?.PageStack.Count > 1 && _internalState == InternalStates.Select;
		}

		#endregion

		/// <summary>
		/// The callbacks are stored as given. setReadyToShow is optional and is called only if the
		/// first activation does not log in automatically.
		/// </summary>
		public LoginPageViewModel(MessageDialogHostViewModel dialogHost, Func<Boolean> beforeLogin, Action afterLogin, Action beforeLogout, Action setReadyToShow = null)
		{
			DialogHost = dialogHost;
			BeforeLogin = beforeLogin;
			AfterLogin = afterLogin;
			BeforeLogout = beforeLogout;
			SetReadyToShow = setReadyToShow;

			SettingsPopupButton = new PopupListButtonViewModel(new SettingsPopup(this), "LoginSettings");

			// Selection changes in Users drive the form, so this handler is attached once for the
			// lifetime of the page.
			Users.SelectedItemChanged += Users_SelectedItemChanged;

			SelectOtherUserCommand = new RelayCommand(SelectOtherUser);

			GoBackCommand = new RelayCommand(GoBack, CanGoBack);
			LoginCommand = new RelayCommand(Login, CanLogin);
			GotoUserSelectionCommand = new RelayCommand(GotoUserSelection);
			ShutdownCommand = new RelayCommand(Shutdown, CanShutdown);
			RestartCommand = new RelayCommand(Restart, CanRestart);
			LogoffCommand = new RelayCommand(Logoff, CanLogoff);
		}

		#region Navigation events

		/// <summary>
		/// Runs on every activation. The session is ended only when the page is reached by GoBack
		/// in the Login state, with BeforeLogout running before the service logout. After that the
		/// user list is reloaded and the page returns to user selection.
		/// </summary>
		public override void OnBeforeActivate(FrameNavigationArgs args)
		{
			// Logout on back button
			if (args.NavigationMethod == FrameNavigationMethod.GoBack && _internalState == InternalStates.Login)
			{
				BeforeLogout();

				_authenticationService?.Logout(LoggedInUsername);

				IsLoggedIn = false;
				LoggedInUsername = null;
				UACRelayCommand.AuthenticatedUser = null;

				_internalState = InternalStates.Select;
			}

			Username = String.Empty;
			Password = String.Empty;

			// Reloading here picks up any change in the service's visible users since the last
			// visit.
			Users.Update(_authenticationService, SelectOtherUserCommand);
			Users.SelectedItem = null;
			GotoUserSelection();

			UpdateCommands();
			UpdateFormVisibility();
		}

		/// <summary>
		/// Work is done only on an activation that targets this page while in Init. BeforeLogin
		/// runs on the thread pool, and if it returns false the page stays in Init with the busy
		/// form shown.
		/// </summary>
		public override async void OnAfterActivate(FrameNavigationArgs args)
		{
			if (_internalState == InternalStates.Init && args.TargetPage == this)
			{
				var success = await Task.Run(BeforeLogin);
				if (!success)
				{
					return;
				}

				_internalState = InternalStates.Select;

				TryAutoLogin();

				// If auto-login succeeded, the state is already Login, so SetReadyToShow is
				// skipped.
				if (_internalState == InternalStates.Select)
				{
					SetReadyToShow?.Invoke();
				}

				UpdateCommands();
				UpdateFormVisibility();
			}
		}

		public override void OnDeactivate(FrameNavigationArgs args)
		{
			ClearLoginForm();
		}

		#endregion

		#region Overridden properties

		public override String NavigateToNameKey => "Login";

		#endregion

		#region Public methods

		/// <summary>
		/// OK navigates back to this page. OnBeforeActivate then performs the logout, because the
		/// page is reached by GoBack while in Login.
		/// </summary>
		public void AskForLogout()
		{
			var dialog = new MessageDialogViewModel(
				MessageDialogStyle.OKCancel,
				KnownGlyphIcon.Ergo_logout,
				"Logout".Localize(),
				"Are you sure you want to logout now?".Localize(),
				null,
				new MessageDialogButtonViewModel("OK".Localize(), () =>
				{
					Frame.RequestGoBack(this);
				}, false, false, true),
				new MessageDialogButtonViewModel("Cancel".Localize(), true, true));

			DialogHost.ShowDialog(dialog);
		}

		/// <summary>
		/// Drops the service and settings and returns to Init. If this page is showing, the
		/// deactivate and activate sequence is replayed with GoBack arguments so that BeforeLogin
		/// runs again.
		/// </summary>
		public void ResetToInitial()
		{
			_internalState = InternalStates.Init;
			SetAuthenticationService(null);
			SetSettings(null, null);

			if (Frame?.Content == this)
			{
				var args = new FrameNavigationArgs(FrameNavigationMethod.GoBack, this, this, false);
				OnDeactivate(args);
				OnBeforeActivate(args);
				OnAfterActivate(args);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The busy form wins in Init and Login. Otherwise other-user mode gives the full form, a
		/// selected user gives the password-only form, and the user list shows only when neither
		/// applies. The remember-password switch keeps its previous value while the password-only
		/// form is hidden.
		/// </summary>
		private void UpdateFormVisibility()
		{
			ShowBusyForm = _internalState == InternalStates.Init || _internalState == InternalStates.Login;
			ShowFullLoginForm = !ShowBusyForm && _selectingOtherUser;
			ShowPasswordOnlyLoginForm = !ShowBusyForm && Users.SelectedItem != null;
			if (ShowPasswordOnlyLoginForm)
			{
				ShowRememberPasswordSwitch = Users.SelectedItem?.Model.CanEnableRememberPassword ?? false;
			}

			ShowSelectUserForm = !ShowBusyForm && !ShowFullLoginForm && !ShowPasswordOnlyLoginForm;
		}

		#endregion

		/// <summary>
		/// Starts in Init so the busy form shows until the first OnAfterActivate completes
		/// BeforeLogin.
		/// </summary>
		private Int32 _internalState = InternalStates.Init;
	}
}
