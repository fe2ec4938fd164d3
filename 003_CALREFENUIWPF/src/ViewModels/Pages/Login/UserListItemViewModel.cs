/*
 * Wraps one user account for the login list. Update stores the account and shows its name, or a
 * localized anonymous name when the account has none. Clicking selects the item by default; the
 * other-user entry replaces this with its own command.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Login
{
	public class UserListItemViewModel : ListItemViewModelBase<UserListViewModel, UserListItemViewModel>
	{
		public UserAccount Model { get; private set; }

		private LazyLocalizationString _name;

		public LazyLocalizationString Name
		{
			get => _name;
			set
			{
				if (value == _name)
				{
					return;
				}

				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		public RelayCommand LeftClickCommand { get; set; }

		public void Update(UserAccount model)
		{
			Model = model;
			Name = new LazyLocalizationString(model.Name ?? (string)"AnonymousUserName".ToLocalizableText());
		}

		public UserListItemViewModel()
		{
			LeftClickCommand = new RelayCommand(Select);
		}
	}
}
