/*
 * Keeps an editable list of user items in step with an authentication service and adds new users
 * through a dialog. Update sets the model and matches items to the service's users by name:
 * matched items are reused and refreshed, new users get new items, and items with no matching user
 * are removed before the list is sorted by header text. AddItem opens the add-user dialog with
 * AddUser as its callback. AddUser creates the user, refreshes the list and selects the new entry.
 * Update must run before AddItem, because the dialog and AddUser use Model.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.Common.UI;
using CALREFEN.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement
{
    public class UserListViewModel : EditableListViewModelBase<UserListViewModel, UserListItemViewModel>
    {
        public Toolkit.Authentication.IAuthenticationService Model { get; private set; }

        //............................................MessageDialogHostViewModel DialogHost (Property)

            public MessageDialogHostViewModel DialogHost { get; }

        //............................................MessageDialogHostViewModel DialogHost (Property)

        public void Update(Toolkit.Authentication.IAuthenticationService model)
        {
            Model = model;

            // Snapshot of the current items; any item still in it after the loop had no matching
            // user and is removed below.
            var itemsToClear = Items.ToList();

            foreach (var user in Model.GetUsers())
            {
                // Items are matched by user name, so an existing item keeps its identity and is
                // only refreshed in place.
                var utem = Items.FirstOrDefault(x => x.Model.Name == user.Name);
                if (utem != null)
                {
                    itemsToClear.Remove(utem);
                }
                else
                {
                    // A new item is appended here and filled by the Update call that follows.
                    Items.Add(utem = new UserListItemViewModel());
                }
                utem.Update(user);
            }

            foreach (var itemToClear in itemsToClear)
            {
                Items.Remove(itemToClear);
            }

            Items.SortWithoutReset(x => x.Header.ToString());
        }

        //............................................Constructor

            public UserListViewModel(MessageDialogHostViewModel dialogHost)
            {
                DialogHost = dialogHost;
                Items = new UIObservableCollection<UserListItemViewModel>();
                MaxNumberOfItems = 100;
            }

        #region Implementation of EditableListViewModelBase Members

        //.....................................................AddItem (Overridden Method)

            protected override void AddItem() =>
                AddUserDialogViewModel.Show(Model, DialogHost, AddUser);

        //.....................................................AddItem (Overridden Method)

        #endregion

        private void AddUser(string name, string password)
        {
            try
            {
                // An empty or null password is stored as a null hash, not as the hash of an empty
                // string.
                var passwordHash = !String.IsNullOrEmpty(password) ? Toolkit.Authentication.AuthenticationHelper.ConvertToHash(password) : null;

                Model.CreateUser(name, passwordHash);
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the method returns, so the list is not
                // refreshed and the selection stays as it was.
                DialogHost.ShowDialog(MessageDialogStyle.OK, "Add user failed".Localize(), ex.GetLocalizableMessage().ToString(), new MessageDialogButtonViewModel("OK".Localize(), true, true));
                return;
            }

            Update(Model);

            // First throws if Update produced no item with this name.
            SelectedItem = Items.First(x => x.Model.Name == name);

            InvokeAddItemExecuted();
        }
    }
}
