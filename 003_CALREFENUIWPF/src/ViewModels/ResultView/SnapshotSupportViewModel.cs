/*
 * Stores result snapshots for a product, lets result view items pick one, and builds the snapshot
 * entries of an item's context menu. An item's snapshot is found through the snapshot id kept in
 * its view setting. The id is searched in the product's snapshots and then in the optional
 * anonymous product's snapshots. Creating a snapshot goes through a name dialog whose callback
 * adds the snapshot, trims old unused ones and assigns the new one. The static helpers reach the
 * instance through the item's editor, so without an editor they return early or give false.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Calculation;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class SnapshotSupportViewModel : ViewModelBase
    {
        /// <summary>
        /// Tags every snapshot command in the context menu, so UpdateContextCommands can remove the
        /// previous set before inserting a new one.
        /// </summary>
        public const string SnapshotCommandId = "SnapshotCommand";


        /// <summary>
        /// Command id passed to the authenticated user's CanExecute check in
        /// CanSetOrCreateSnapshot.
        /// </summary>
        public string CanCreateOrSetSnapshotsAuth { get; }
        public MessageDialogHostViewModel DialogHost { get; }
        public SnapshotCollection Snapshots { get; }
        /// <summary>
        /// Null when no anonymous product was given; readers substitute an empty collection or skip
        /// it.
        /// </summary>
        public SnapshotCollection AnonymousProductSnapshots { get; }
        /// <summary>
        /// View settings scanned by TrimSnapshots to find which snapshot ids are still referenced.
        /// </summary>
        public ViewSettingCollection Views { get; }


        /// <summary>
        /// product must not be null, while a null anonymousProduct leaves AnonymousProductSnapshots
        /// null.
        /// </summary>
        public SnapshotSupportViewModel(IProductDefinition product, IProductDefinition anonymousProduct, string canCreateOrSetSnapshotsAuth, MessageDialogHostViewModel dialogHost)
            : this(product.Current.SnapshotsSetting.Snapshots, anonymousProduct?.Current.SnapshotsSetting.Snapshots, product.Current.ViewSetting.ViewSettings, canCreateOrSetSnapshotsAuth, dialogHost)
        {
        }

        public SnapshotSupportViewModel(SnapshotCollection snapshots, SnapshotCollection anonymousProductSnapshots, ViewSettingCollection views, string canCreateOrSetSnapshotsAuth, MessageDialogHostViewModel dialogHost)
        {
            CanCreateOrSetSnapshotsAuth = canCreateOrSetSnapshotsAuth;
            DialogHost = dialogHost;
            Snapshots = snapshots;
            AnonymousProductSnapshots = anonymousProductSnapshots;
            Views = views;
        }

        /// <summary>
        /// Nothing is created until the dialog's callback receives a name. The snapshot is added
        /// first, TrimSnapshots then runs while it is still unreferenced, and only then does
        /// SetSnapshot record its id. Because it has just been stamped as used, it sorts behind
        /// older unused snapshots when trimming.
        /// </summary>
        public void CreateAndSetSnapshot(string suggestedName, DateTime timestamp, object data, ResultViewItemResultViewModelBase itemContent)
        {
            DialogHost.ShowAddNewNameInputDialog(
                MessageDialogCommonSymbol.New,
                "AddNewSnapshotDialogCaption".Localize(),
                "AddNewSnapshotDialogMessage".Localize(),
                name =>
                {
                    Snapshot snapshot = new()
                    {
                        Id = Guid.NewGuid(),
                        DisplayName = name,
                        Timestamp = timestamp,
                        Data = data,
                        LastTimeUsed = CalrefenDateTime.UtcNow
                    };
                    Snapshots.Add(snapshot);
                    TrimSnapshots();
                    SetSnapshot(snapshot, itemContent);
                },
                suggestedName, Array.Empty<string>());
        }

        public void CreateAndSetSnapshot(string suggestedName, IResult result, ResultViewItemResultViewModelBase itemContent)
        {
            // Uses the result's own timestamp and stores the result object itself as the snapshot
            // data.
            CreateAndSetSnapshot(suggestedName, result.TimeStamp, result, itemContent);
        }

        /// <summary>
        /// Returns without any change when the item has no editor or its settings cannot hold a
        /// snapshot id. A null snapshot clears the id. Otherwise the id is stored and LastTimeUsed
        /// is refreshed, which keeps the snapshot late in TrimSnapshots' removal order.
        /// </summary>
        public void SetSnapshot(Snapshot snapshot, ResultViewItemResultViewModelBase itemContent)
        {
            ResultViewEditorViewModel editor = itemContent.Editor;

            if (editor == null)
                return;

            IViewItemSettingWithSnapshot settings = itemContent.Model?.Settings as IViewItemSettingWithSnapshot;

            if (settings == null)
                return;

            if (snapshot == null)
                settings.SnapshotId = null;
            else
            {
                settings.SnapshotId = snapshot.Id;
                snapshot.LastTimeUsed = CalrefenDateTime.UtcNow;
            }

            // The editor is told of the change before the item itself displays the snapshot.
            editor.InvokeConfigurationModified(new ResultViewEditorSnapshotSetEventArgs(itemContent.Model.Id, snapshot));

            itemContent.SetSnapshot(snapshot);
        }

        /// <summary>
        /// Returns null when no id is set or when no stored snapshot carries that id.
        /// </summary>
        public Snapshot GetSnapshotSet(ResultViewItemResultViewModelBase itemContent)
        {
            IViewItemSettingWithSnapshot settings = itemContent.Model?.Settings as IViewItemSettingWithSnapshot;

            return settings?.SnapshotId == null
                ? null
                : Snapshots.Concat(AnonymousProductSnapshots ?? new SnapshotCollection()).FirstOrDefault(x=> x.Id == settings.SnapshotId.Value);
        }

        /// <summary>
        /// Keeps at most 100 unreferenced snapshots. Example: 130 snapshots with 25 distinct ids in
        /// use gives 105 free, so the 5 unreferenced snapshots with the oldest LastTimeUsed are
        /// removed. With 100 or fewer free, nothing is removed, and referenced snapshots are never
        /// removed.
        /// </summary>
        public void TrimSnapshots()
        {
            List<Guid> usedSnapshots = Views
                .SelectMany(x => x.ViewItemSettings)
                .Select(x => x.Settings)
                .OfType<IViewItemSettingWithSnapshot>()
                .Where(x => x.SnapshotId.HasValue)
                .Select(x => x.SnapshotId.Value).Distinct()
                .ToList();

            // Subtracts every distinct referenced id, whether or not that id belongs to Snapshots.
            int freeSnapshotsCount = Snapshots.Count - usedSnapshots.Count;

            if (freeSnapshotsCount > 100)
            {
                // The candidates are copied with ToList so the loop does not enumerate Snapshots
                // while removing from it.
                foreach (Snapshot snapshot in Snapshots.Where(x=>!usedSnapshots.Contains(x.Id))
                             .OrderBy(x=>x.LastTimeUsed).Take(freeSnapshotsCount - 100).ToList())
                {
                    Snapshots.Remove(snapshot);
                }
            }

        }

        /// <summary>
        /// Copies own snapshots and then any anonymous product snapshots into a new list, so the
        /// database item works on a list separate from the stored collections.
        /// </summary>
        public static SpectraDatabaseListItemViewModelBase GetSnapshotSpectraDatabase(ResultViewItemSpectrumViewModel itemContent)
        {
            SnapshotSupportViewModel support = GetSupport(itemContent);

            List<Snapshot> snapshots = new(support.Snapshots);

            if (support.AnonymousProductSnapshots != null)
            {
                foreach (Snapshot snapshot in support.AnonymousProductSnapshots)
                {
                    snapshots.Add(snapshot);
                }
            }

            return new SnapshotSpectraDatabaseListItemViewModel(snapshots, itemContent.EffectiveResultDescriptions);
        }

        public static SnapshotSupportViewModel GetSupport(ResultViewItemResultViewModelBase itemContent)
        {
            return itemContent.Editor?.SnapshotSupport;
        }

        /// <summary>
        /// Reapplies the snapshot referenced by the item's settings, or null when none is set or
        /// found.
        /// </summary>
        public static void RestoreSnapshot(ResultViewItemResultViewModelBase itemContent)
        {
            SnapshotSupportViewModel support = GetSupport(itemContent);

            if (support == null)
                return;

            itemContent.SetSnapshot(support.GetSnapshotSet(itemContent));
        }

        /// <summary>
        /// True only when the item has an editor with snapshot support and an authenticated user
        /// exists whose CanExecute accepts the configured id.
        /// </summary>
        public static bool CanSetOrCreateSnapshot(ResultViewItemResultViewModelBase itemContent)
        {
            SnapshotSupportViewModel support = GetSupport(itemContent);

            if (support == null)
                return false;

            string authId = support.CanCreateOrSetSnapshotsAuth;

            return UACRelayCommand.AuthenticatedUser?.CanExecute(authId) == true;
        }

        /// <summary>
        /// Inserts a block of commands starting at insertionIndex, each taking the next index. The
        /// order is "Create snapshot" if the item allows creating, then "No snapshot", then
        /// snapshot entries only if the item allows setting. Without permission, the old commands
        /// are removed and none are added.
        /// </summary>
        public static void UpdateContextCommands(int insertionIndex, ResultViewItemResultViewModelBase itemContent)
        {
            ContextCommandsPopupViewModel commands = itemContent.ContextCommands;

            // Removal comes first so repeated calls do not stack duplicate entries.
            commands.RemoveItems(x => x.Id == SnapshotCommandId);

            if (!CanSetOrCreateSnapshot(itemContent))
                return;

            SnapshotSupportViewModel snapshotSupport = GetSupport(itemContent);

            if (itemContent.CanCreateSnapshot())
            {
                commands.InsertItem(
                    insertionIndex++,
                    new ContextCommandModel(
                        "Create snapshot".ToLocalizableText(),
                        new RelayCommand(() => itemContent.CreateSnapshot(snapshotSupport)),
                        SnapshotCommandId,
                        iconKey: "SnapshotIcon"));
            }

            Snapshot currentSnapshot = snapshotSupport.GetSnapshotSet(itemContent);

            // Offered whenever permission exists, even if the item cannot set snapshots; its last
            // argument is true when no snapshot is currently set.
            commands.InsertItem(
                insertionIndex++,
                new ContextCommandModel(
                    "No snapshot".ToLocalizableText(),
                    new RelayCommand(() => snapshotSupport.SetSnapshot(null, itemContent)),
                    SnapshotCommandId,
                    currentSnapshot == null));

            if (!itemContent.CanSetSnapshot())
                return;

            // Lists at most the two most recently used compatible own snapshots, followed by the
            // single most recent compatible one from the anonymous product. Example: own snapshots
            // last used at times 5, 9 and 7 give entries 9 and 7.
            List<Snapshot> snapshots = itemContent.GetCompatibleSnapshots(snapshotSupport.Snapshots)
                .OrderByDescending(x => x.LastTimeUsed)
                .Take(2).ToList();

            if (snapshotSupport.AnonymousProductSnapshots != null)
            {
                snapshots.AddRange(itemContent.GetCompatibleSnapshots(snapshotSupport.AnonymousProductSnapshots)
                    .OrderByDescending(x => x.LastTimeUsed)
                    .Take(1));
            }

            // Puts the current snapshot first when it is not among the recent ones, so with the
            // example above a current snapshot at time 5 yields 5, 9, 7.
            if (currentSnapshot!=null && !snapshots.Contains(currentSnapshot))
                snapshots.Insert(0, currentSnapshot);

            foreach (Snapshot snapshot in snapshots)
            {
                // Each command sets its own loop snapshot, since a foreach variable is captured
                // per iteration; the entry equal to the current snapshot gets true as its last
                // argument.
                commands.InsertItem(
                    insertionIndex++,
                    new ContextCommandModel(
                        new LazyLocalizationString(snapshot.DisplayName),
                        new RelayCommand(() => snapshotSupport.SetSnapshot(snapshot, itemContent)),
                        SnapshotCommandId,
                        snapshot == currentSnapshot));
            }

        }
    }
}
