/*
 * Declares a node of the composable tree, identified by UniqueID and Name, with a kind,
 * configuration properties, parents keyed by id and ComposableLinks holding its children. Links
 * are added, checked, reordered, replaced or removed by target, and AvailableComposableLinks lists
 * the kinds it may link to. A node is disposable, writes hardware info to an ini section, copies
 * configuration from another composable and lists its actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables.Action;
using CALREFEN.Composables.Data;

namespace CALREFEN.Composables
{
    public interface IComposable : IUnique, IDisposable
    {
        void WriteHardwareInfoToIni(IIniFileWrapper ini, string section);
        IEnumerable<IComposable> AllComposables();
        void Built();
        IComposableCollection<IComposable> GetChildComponents();
        IComposableCollection<IComposable> GetAllChildComponents();

        /// <summary>
        /// Keyed by each parent's UniqueID, so a parent appears at most once.
        /// </summary>
        Dictionary<Guid, IComposable> ParentComponents { get; }
        List<PropertyAttribute> ComposableProperties { get; }
        List<IComposableLink> ComposableLinks { get; }

        Guid UniqueID { get; set; }

        string GenericRootName { get; }
        string Name { get; set; }
        string Description { get; set; }
        ComposableKind ComposableKind { get; }
        string ComposableType { get; }
        string ComposableDisplayName { get; }

        PropertyCollection ConfigurationProperties { get; }
        
        ReadOnlyCollection<ComposableKind> AvailableComposableLinks { get; }
        void InsertConfigurationProperties(ComposableConfiguration composableConfiguration);
        void AddLink(IComposable target, bool ignoreTypeFilter = false);
        bool CanAddLink(IComposable target);
        bool CanAddExisting(IComposable target);
        /// <summary>
        /// With recursive set, a child left with no parents also drops its own children.
        /// </summary>
        void RemoveLink(IComposable target, bool recursive = true);
        bool CanMoveLinkUp(IComposable target);
        bool CanMoveLinkDown(IComposable target);
        void MoveLinkUp(IComposable target);
        void MoveLinkDown(IComposable target);

        void RenameComposite(string name);
        void RenameChildren(string name);
        void ReplaceLink(IComposable oldComposable, IComposable newComposable);

        void ApplyConfigurationFromComposable(IComposable composable, Dictionary<IComposable,IComposable> childReplacements = null);

        string GenericNameAppendix { get; set; }

        IComposable GetChild(Guid childId);

        bool IsParentDeviceEnabled();

        bool RefreshConfigurationProperties();

        string GenerateName(IComposable parent, string nameRoot, int sortNumber);

        List<IComposableAction> GetComposableActions();

        void AdvertiseAndCheck(IComposable composable);

        void CheckPropertiesAndLinks();

        string GetComposablePropertyName(string useSlaveTriggeringName);
    }
}
