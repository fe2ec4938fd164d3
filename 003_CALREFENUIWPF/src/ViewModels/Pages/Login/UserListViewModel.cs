/*
 * Lists the accounts the authentication service marks visible, sorted by display name. Update
 * builds a new collection and swaps it in whole, and the list is empty when no service is given.
 * When hidden accounts exist, an entry without a Model is appended after sorting, so it stays last
 * and runs the select-other-user command.
 */
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Login
{
	public class UserListViewModel : ListViewModelBase<UserListViewModel, UserListItemViewModel>
	{
		public UserListViewModel()
		{
			Items = new UIObservableCollection<UserListItemViewModel>();
		}

		public void Update(IAuthenticationService model, RelayCommand selectOtherUserCommand)
		{
			var items = new UIObservableCollection<UserListItemViewModel>();

			if (model != null)
			{
				var userAccounts = model.GetVisibleUsers();

				foreach (var userAccount in userAccounts)
				{
					items.Add(new UserListItemViewModel());
					items.Last().Update(userAccount);
				}

				items.SortWithoutReset(x => x.Name.ToString());

				if (model.HasInvisibleUsers())
				{
					items.Add(new UserListItemViewModel { Name = "SelectOtherUserLabel".ToLocalizableText(), LeftClickCommand = selectOtherUserCommand });
				}
			}

			Items = items;
		}
	}
}
