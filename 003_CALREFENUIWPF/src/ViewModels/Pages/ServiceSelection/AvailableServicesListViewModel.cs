/*
 * Keeps a selectable list of service items in step with a freshly discovered service list, reusing
 * an existing item whenever its model Equals a service. Update first marks every current item for
 * removal, unmarks each one it matches, and adds items for new services. It then makes sure the
 * default service appears even when it was not discovered, drops whatever is still marked, and
 * adds the connected service if no item shows it. Finally it sorts by header and restores the
 * earlier selection. The list's add entry calls the OnManual callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Interfaces;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using Update.UpdateApi;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceSelection
{
    public class AvailableServicesListViewModel : SelectorListViewModelBase<AvailableServicesListViewModel, AvailableServicesListItemViewModel>
    {
        public AvailableServicesListViewModel(MessageDialogHostViewModel dialogHost, Action onManual, bool checkVersionCompatibility = false)
            : base()
        {
            DialogHost = dialogHost;

            OnManual = onManual;
            CheckVersionCompatibility = checkVersionCompatibility;

            // Initialize collection
            Items = new UIObservableCollection<AvailableServicesListItemViewModel>();

            // Built after Items exists so the add entry is bound to a fully set up list.
            AddItemModel = new ServiceListAddCommandItemViewModel(this, AddItemCommand);
        }

        public Action OnManual { get; }

        public bool CheckVersionCompatibility { get; }

        public MessageDialogHostViewModel DialogHost { get; }

        public void Update(IServiceDescription defaultService, IServiceDescription connectedService, List<IServiceDescription> services, int expectedProtocolVersion, VersionInfo expectedVersion)
        {
            var all = new List<IServiceDescription>(services);

            // Taken before any items are removed, so the selection can be found again by model
            // after the rebuild.
            var selectedService = SelectedItem?.Model;
            // A snapshot of the current items; every entry still in it after matching is deleted
            // below.
            var remove = Items.ToList();
            foreach (var service in all)
            {
                var match = Items.FirstOrDefault(x => x.Model.Equals(service));

                if (match != null)
                    remove.Remove(match);
                else
                    Items.Add(match = new AvailableServicesListItemViewModel());

                match.Update(service);
                match.IsDefault = service.Equals(defaultService);
                match.IsConnected = service.Equals(connectedService);
                match.IsMissing = false;
                match.IsInUse = service.IsInUse;

                // Set only when checking is on; otherwise the flag keeps its earlier value, false
                // for new items. Example: protocol version 3 against an expected 4 marks the item
                // incompatible even when the versions match.
                if (CheckVersionCompatibility)
                    match.IncompatibleServiceVersion = service.ProtocolVersion != expectedProtocolVersion || service.Version != expectedVersion;
            }

            // A default service that was not discovered is still shown, flagged missing unless it
            // is the connected one.
            if (defaultService != null && !all.Contains(defaultService))
            {
                var match = Items.FirstOrDefault(x => x.Model.Equals(defaultService));

                if (match != null)
                    remove.Remove(match);
                else
                    Items.Add(match = new AvailableServicesListItemViewModel());

                match.Update(defaultService);
                match.IsDefault = true;
                match.IsConnected = defaultService.Equals(connectedService);
                match.IsMissing = !match.IsConnected;
            }

            foreach (var item in remove)
            {
                Items.Remove(item);
            }

            // Covers a connected service that is neither discovered nor the default, so the active
            // connection always has an item.
            if (connectedService != null)
            {
                if (Items.All(x => !x.IsConnected))
                {
                    var item = new AvailableServicesListItemViewModel();

                    item.Update(connectedService);
                    item.IsConnected = true;
                    item.IsMissing = false;

                    Items.Add(item);
                }
            }

            Items.SortWithoutReset(x => x.Header);
            // Matches on the stored service, so with no earlier selection or no match,
            // nothing is selected.
            SelectedItem = selectedService == null ? null : Items.FirstOrDefault(x => Equals(x.Model, selectedService));
        }

        /// <summary>
        /// The add entry does not add anything itself; it defers to the callback given to the
        /// constructor.
        /// </summary>
        protected override void AddItem()
        {
            OnManual();
        }
    }
}
