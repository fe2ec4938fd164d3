/*
 * Builds the home page's list of navigation tiles from the pages it is given, each tile navigating
 * the frame to its page through a UAC-checked command. An optional service-selection page and
 * login page add their own tiles after the target tiles. The login tile only asks the user to
 * confirm a logout. AddLogoutOrCloseNavigationTarget can later append a further tile that lets the
 * user choose between logging out and closing. The header shows one disabled caption and no
 * navigable entries.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Pages.Login;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Home
{
	public class HomePageViewModel : HeaderedPageViewModelBase
	{
		/// <summary>
		/// Both shorter constructors forward to the full one with null for the pages they omit, and
		/// a null page means its extra tile is not added.
		/// </summary>
		public HomePageViewModel(params HeaderedPageViewModelBase[] targetPages)
			: this(null, null, targetPages)
		{
		}

		public HomePageViewModel(LoginPageViewModel loginPage, params HeaderedPageViewModelBase[] targetPages)
			: this(loginPage, null, targetPages)
		{
		}

		public HomePageViewModel(LoginPageViewModel loginPage, HeaderedPageViewModelBase serviceSelectionPage, params HeaderedPageViewModelBase[] targetPages)
		{
			// Null pages are dropped, so nulls in targetPages are skipped. Each tile takes its
			// icon, header and user action id from its page and passes the page's CanNavigateTo as
			// the enable check. The lambdas capture the page and read Frame only when the command
			// runs.
			NavigationTargets = new NavigationTargetListViewModel { Items = new UIObservableCollection<NavigationTargetListItemViewModel>(targetPages.Where(x => x != null).Select(x => new NavigationTargetListItemViewModel
				{
					IconKey = x.IconKey,
					Header = x.NavigateToNameKey.ToLocalizableText(),
					Command = new UACRelayCommand(x.NavigateToUserActionId, () => Frame.RequestNavigate(x), x.CanNavigateTo)
				})) };

			// Unlike the target tiles, this tile passes no CanNavigateTo check to its command.
			if (serviceSelectionPage != null)
			{
				NavigationTargets.Items.Add(new NavigationTargetListItemViewModel
				{
					IconKey = serviceSelectionPage.IconKey,
					Header = serviceSelectionPage.NavigateToNameKey.ToLocalizableText(),
					Command = new UACRelayCommand(serviceSelectionPage.NavigateToUserActionId, () => Frame.RequestNavigate(serviceSelectionPage))
				});
			}

			if (loginPage != null)
			{
				// This tile reuses the login page's user action id and only opens the confirmation
				// dialog. The actual logout happens when that dialog navigates back to the login
				// page.
				NavigationTargets.Items.Add(new NavigationTargetListItemViewModel
				{
					IconKey = "LogoutIcon",
					Header = "Logout".ToLocalizableText(),
					Command = new UACRelayCommand(loginPage.NavigateToUserActionId, loginPage.AskForLogout)
				});
			}

			Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>
			{
				new PageHeaderNavigationBarItemViewModel
				{
					Label = StringExtensions.ToLocalizableText("HomeScreenCaption"),
					IsEnabled = false,
					IsSeparatorVisible = false
				}
			};
		}

		#region Overridden properties

		public override string NavigateToNameKey => "Home";

		#endregion

		public NavigationTargetListViewModel NavigationTargets { get; }

		private ImageSource _brandImage;

		public ImageSource BrandImage
		{
			get => _brandImage;
			set
			{
				if (value == _brandImage)
				{
					return;
				}

				_brandImage = value;
				OnPropertyChanged(nameof(BrandImage));
			}
		}

		public void AddLogoutOrCloseNavigationTarget(MessageDialogHostViewModel dialogHost, Action defaultLogoutAction, Action logoutAction, ICommand closeCommand)
		{
			NavigationTargets.Items.Add(new NavigationTargetListItemViewModel
			{
				IconKey = "LogoutOrCloseIcon",
				Header = "LogoutOrClose".ToLocalizableText(),
				Command = new RelayCommand(() => LogoutOrClose(dialogHost, defaultLogoutAction, logoutAction, closeCommand))
			});
		}

		/// <summary>
		/// When the close command cannot run, the default logout action runs at once without a
		/// dialog. Otherwise the user picks Logout, Close or Cancel.
		/// </summary>
		private static void LogoutOrClose(MessageDialogHostViewModel dialogHost, Action defaultLogoutAction, Action logoutAction, ICommand closeCommand)
		{
			if (!closeCommand.CanExecute(null))
			{
				defaultLogoutAction();
				return;
			}

			var dialog = new MessageDialogViewModel(
				MessageDialogStyle.OKCancel,
				"LogoutOrCloseIcon",
				"LogoutOrCloseDialogCaption".Localize(),
				"LogoutOrCloseDialogMessage".Localize(),
				null,
				new MessageDialogButtonViewModel("Logout".Localize(), logoutAction, false, false, true),
				new MessageDialogButtonViewModel("Close".Localize(), closeCommand, false, false),
				new MessageDialogButtonViewModel("Cancel".Localize(), true, true));

			dialogHost.ShowDialog(dialog);
		}
	}
}
