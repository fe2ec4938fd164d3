/*
 * Wraps each IComposable in a single shared ObservableComposable that a WPF view and property grid
 * can bind to. A static map holds weak references from composable to wrapper, so repeated lookups
 * return the same live wrapper while unused wrappers can still be collected. Each wrapper mirrors
 * its composable's name, enabled state and child list, and offers typed views chosen by the
 * interfaces the composable implements. Setters push edits into the composable, and the Sync
 * methods pull its state back after link or configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.Base
{
    #region ObservableComposable

    ///<Summary>
    /// Observes the IComposable interface.  
    /// Provides ConfigurationPropertiesProvider, for use by the property grid
    /// Provides MeasurementParametersProvider, for use by the property grid
    ///</Summary>
    public class ObservableComposable : NotifyPropertyChangedImpl, IDisposable
    {
        bool _isEnabled = true;
        readonly ObservableCollection<ObservableComposable> _childComponents = new ObservableCollection<ObservableComposable>();

        /// <summary>
        /// Shared by all wrappers and locked on itself. Values are weak, so the map alone never
        /// keeps a wrapper alive.
        /// </summary>
        static readonly Dictionary<IComposable, WeakReference> ComposableToObservableComposable =
            new Dictionary<IComposable, WeakReference>();

        string _name;

        /// <summary>
        /// Built lazily by the ConfigurationPropertiesProvider getter and null until then, so every
        /// notify path checks it first; internal so ObservableDigitalChannel can refresh its
        /// bitarraylength row.
        /// </summary>
        internal ObservableComposablePropertyProvider _configurationPropertiesProvider;
        /// <summary>
        /// Reentrancy guard for SyncConfigurationProperties; calls arriving while it runs return at
        /// once.
        /// </summary>
        bool _syncingConfigurationProperties;
        ObservableComposablePropertyProvider _measurementParametersProvider;

        #region Construction

        /// <summary>
        /// Returns null for null. Under the lock, a live weak target is returned as is. A missing
        /// entry or a collected target gets a new wrapper, stored either by retargeting the
        /// existing WeakReference or by adding an entry, so each composable keeps at most one
        /// entry.
        /// </summary>
        public static ObservableComposable GetOrCreate(IComposable composable)
        {
            if (composable == null)
                return null;
            ObservableComposable observableComposable = null;

            lock (ComposableToObservableComposable)
            {
                WeakReference observableComposableRef;
                if (ComposableToObservableComposable.TryGetValue(composable, out observableComposableRef))
                    observableComposable = (ObservableComposable) observableComposableRef.Target;
                if (observableComposable == null)
                {
                    observableComposable = new ObservableComposable(composable);
                    // A non-null reference here means the entry exists but its wrapper was
                    // collected.
                    if (observableComposableRef != null)
                    {
                        observableComposableRef.Target = observableComposable;
                    }
                    else
                    {
                        ComposableToObservableComposable.Add(
                            composable,
                            new WeakReference(observableComposable, false));
                    }
                }
            }

            return observableComposable;
        }

        /// <summary>
        /// Private so that only GetOrCreate builds wrappers and the map stays one-to-one. Children
        /// come last and are fetched through GetOrCreate, so building one wrapper builds the whole
        /// subtree below it.
        /// </summary>
        ObservableComposable(IComposable composable)
        {
            Composable = composable;

            SyncName();
            SyncIsEnabled();

            if (composable is IApplicationController)
                AsApplicationController = new ObservableApplicationController(this);
            if (composable is IEquipment)
                AsEquipment = new ObservableEquipment(this);
            if (composable is IDigitalInputChannel)
                AsDigitalChannel = new ObservableDigitalChannel(this);
            if (composable is INumericalInputChannel)
                AsNumericalChannel = new ObservableNumericalChannel(this);
            // A digital channel reuses its ObservableDigitalChannel, which derives from
            // ObservableMeasurementChannel, so AsDigitalChannel and AsMeasurementChannel are then
            // one object.
            if (composable is IMeasurementChannel)
                AsMeasurementChannel = AsDigitalChannel == null
                                           ? new ObservableMeasurementChannel(this)
                                           : (ObservableMeasurementChannel) AsDigitalChannel;
            if (composable is IPositioningChannel)
                AsPositioningChannel = new ObservablePositioningChannel(this);
            if (composable is IMeasurementUnit)
                AsMeasurementUnit = new ObservableMeasurementUnit(this);
            if (composable is ISystemStatusChannel)
                AsSystemStatusChannel = new ObservableSystemStatusChannel(this);

            SyncChildComponents();
        }

        #endregion Construction

        #region Public Properties

        public IComposable Composable { get; private set; }
        /// <summary>
        /// Setting pushes the value into the composable, refreshes any grid row named Name, and
        /// makes each direct child re-read its own name. Equal values return early, which ends the
        /// push and pull between wrapper and composable.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                Composable.Name = _name;
                NotifyPropertyChanged("Name");
                if (_configurationPropertiesProvider != null)
                    _configurationPropertiesProvider.NotifyValueChangedOnPropertyDescriptor("Name");
                foreach (var child in _childComponents)
                    child.SyncName();
            }
        }
        /// <summary>
        /// The composable renames itself; then every wrapper in the subtree, this one first,
        /// re-reads its name before the grid rows are resynced.
        /// </summary>
        public void RenameComposite(string name)
        {
            Composable.RenameComposite(name);
            foreach (var component in DepthFirstTraversal)
                component.SyncName();
            SyncConfigurationProperties();
        }
        internal void SyncName()
        {
            Name = Composable.Name;
        }

        /// <summary>
        /// The value reaches the composable, the grid row and the children only for IInitializable
        /// composables; otherwise it stays local to the wrapper.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
                var asIInitializable = Composable as IInitializable;
                if (asIInitializable != null)
                {
                    asIInitializable.IsEnabled = value;
                    if (_configurationPropertiesProvider != null)
                        ConfigurationPropertiesProvider.NotifyValueChangedOnPropertyDescriptor("IsEnabled");
                    foreach (var child in _childComponents)
                        child.SyncIsEnabled();
                }
            }
        }
        /// <summary>
        /// A composable that is not IInitializable counts as enabled.
        /// </summary>
        internal void SyncIsEnabled()
        {
            var asIInitializable = Composable as IInitializable;
            IsEnabled = asIInitializable == null ||
                        asIInitializable.IsEnabled;
        }

        public ObservableCollection<ObservableComposable> ChildComponents
        {
            get { return _childComponents; }
        }

        /// <summary>
        /// Lazy pre-order walk: this wrapper first, then each child's subtree in collection order.
        /// </summary>
        public IEnumerable<ObservableComposable> DepthFirstTraversal
        {
            get
            {
                yield return this;
                foreach (var child in ChildComponents)
                foreach (var descendant in child.DepthFirstTraversal)
                    yield return descendant;
            }
        }

        /// <summary>
        /// All five link edits go through ExecuteLinkAction, so the child list and dependent views
        /// are refreshed afterwards.
        /// </summary>
        public void AddLink(ObservableComposable target)
        {
            ExecuteLinkAction(() => Composable.AddLink(target.Composable, false));
        }
        public void RemoveLink(ObservableComposable target)
        {
            ExecuteLinkAction(() => Composable.RemoveLink(target.Composable));
        }
        public void ReplaceLink(ObservableComposable target, ObservableComposable replacement)
        {
            ExecuteLinkAction(() => Composable.ReplaceLink(target.Composable, replacement.Composable));
        }
        public void MoveLinkUp(ObservableComposable target)
        {
            ExecuteLinkAction(() => Composable.MoveLinkUp(target.Composable));
        }
        public void MoveLinkDown(ObservableComposable target)
        {
            ExecuteLinkAction(() => Composable.MoveLinkDown(target.Composable));
        }

        /// <summary>
        /// Snapshots three derived references, runs the action, resyncs direct children, then
        /// notifies only those that changed. The object casts force reference comparison. When a
        /// typed view is null, both snapshots are null and nothing is raised on it.
        /// </summary>
        public void ExecuteLinkAction(Action action)
        {
            var oldIEquipment = AsApplicationController == null ? null : AsApplicationController.Equipment;
            var oldEquipment = AsEquipment == null ? null : AsEquipment.PositioningChannel;
            var oldPath = AsPositioningChannel == null ? null : AsPositioningChannel.LegacyPath;
            action();
            SyncChildComponents();
            var newIEquipment = AsApplicationController == null ? null : AsApplicationController.Equipment;
            var newEquipment = AsEquipment == null ? null : AsEquipment.PositioningChannel;
            var newPath = AsPositioningChannel == null ? null : AsPositioningChannel.LegacyPath;
            if ((object)oldIEquipment != (object)newIEquipment)
                AsApplicationController.NotifyPropertyChanged("Equipment");
            if ((object)oldEquipment != (object)newEquipment)
                AsEquipment.NotifyPropertyChanged("PositioningChannel");
            if ((object)oldPath != (object)newPath)
                AsPositioningChannel.NotifyPropertyChanged("Path");
        }
        /// <summary>
        /// Makes _childComponents match GetChildComponents in membership and order, in place, so
        /// bound views see single changes. The passes are removal, insertion and then moves.
        /// Example: [A,B] against [B,C,A]: C is inserted at 1, giving [A,C,B]; A moves from 0 to 2,
        /// giving [C,B,A]; B moves from 1 to 0, giving [B,C,A].
        /// </summary>
        internal void SyncChildComponents(bool recursive = false)
        {
            var iComposableChildren = Composable.GetChildComponents().ToList();
            foreach (var removed in _childComponents.Where(c => !iComposableChildren.Contains(c.Composable)).ToArray())
                _childComponents.Remove(removed);
            for (var index = 0; index < iComposableChildren.Count; index++)
            {
                if (index < _childComponents.Count)
                {
                    if (_childComponents[index].Composable == iComposableChildren[index])
                        continue;
                    // A wrapper already present elsewhere is left for the move pass rather than
                    // inserted twice.
                    if (_childComponents.Select(c => c.Composable).Contains(iComposableChildren[index]))
                        continue;
                }
                _childComponents.Insert(index, GetOrCreate(iComposableChildren[index]));
            }
            for (var index = 0; index < iComposableChildren.Count; index++)
            {
                if (_childComponents[index].Composable != iComposableChildren[index])
                    _childComponents.Move(index, iComposableChildren.IndexOf(_childComponents[index].Composable));
            }
            // Runs after each child sync so that name, enabled state and grid rows follow the
            // structural change.
            SyncConfigurationProperties();
            if (recursive)
            {
                foreach (var child in _childComponents)
                    child.SyncChildComponents(true);
            }
        }

        /// <summary>
        /// If the composable reports that its property set changed, any existing provider is
        /// resynced first. The provider is created on first access from ComposableProperties.
        /// </summary>
        public ObservableComposablePropertyProvider ConfigurationPropertiesProvider
        {
            get
            {
                if (Composable.RefreshConfigurationProperties())
                    SyncConfigurationProperties();
                return _configurationPropertiesProvider ??
                    (_configurationPropertiesProvider =
                    new ObservableComposablePropertyProvider(this, Composable.ComposableProperties));
            }
        }
        public void ApplyConfigurationFromComposable(ObservableComposable composable)
        {
            Composable.ApplyConfigurationFromComposable(composable.Composable, null);
            SyncChildComponents();
        }

        /// <summary>
        /// Name and enabled state are resynced even without a provider. Grid rows are updated only
        /// once a provider exists, and the guard flag is cleared on both exits.
        /// </summary>
        public void SyncConfigurationProperties()
        {
            if (_syncingConfigurationProperties) return;
            _syncingConfigurationProperties = true;
            SyncName();
            SyncIsEnabled();
            if (_configurationPropertiesProvider == null)
            {
                _syncingConfigurationProperties = false;
                return;
            }
            _configurationPropertiesProvider.Update(Composable.ComposableProperties);
            NotifyPropertyChanged("ConfigurationPropertiesProvider");
            _syncingConfigurationProperties = false;
        }

        /// <summary>
        /// Null unless the composable is IParameterizable; otherwise built once from
        /// MeasurementParameter and cached, with no refresh step.
        /// </summary>
        public ObservableComposablePropertyProvider MeasurementParametersProvider
        {
            get
            {
                if (!(Composable is IParameterizable))
                    return null;
                return _measurementParametersProvider ??
                    (_measurementParametersProvider =
                    new ObservableComposablePropertyProvider(this, ((IParameterizable)Composable).MeasurementParameter));
            }
        }

        #endregion Public Properties

        #region Typed Composable Properties

        public ObservableApplicationController AsApplicationController { get; private set; }
        public ObservableEquipment AsEquipment { get; private set; }
        public ObservableMeasurementChannel AsMeasurementChannel { get; private set; }
        public ObservableMeasurementUnit AsMeasurementUnit { get; private set; }
        public ObservableDigitalChannel AsDigitalChannel { get; private set; }
        public ObservableNumericalChannel AsNumericalChannel { get; private set; }
        public ObservablePositioningChannel AsPositioningChannel { get; private set; }
        public ObservableSystemStatusChannel AsSystemStatusChannel { get; private set; }

        #endregion Typed Composable Properties

        /// <summary>
        /// Removes the map entry when it refers to this wrapper or to a collected one; another live
        /// wrapper keeps its entry.
        /// </summary>
        public void Dispose()
        {
            lock (ComposableToObservableComposable)
            {
                WeakReference wr;
                if (ComposableToObservableComposable.TryGetValue(Composable, out wr))
                {
                    if (wr.Target == null || ReferenceEquals(wr.Target, this))
                        ComposableToObservableComposable.Remove(Composable);
                }
            }
        }
    }

    #endregion ObservableComposable

    internal static class ObservableComposableExtensions
    {
        /// <summary>
        /// parameter must be a string naming a type of the same ComposableKind. The new wrapper
        /// copies the old configuration, then each parent's link is replaced so the new composable
        /// takes the old one's place.
        /// </summary>
        public static ObservableComposable ChangeType(this ObservableComposable composable, object parameter, ViewModels.ComposableUtilities utilities)
        {
            var targetType = (string)parameter;
            var newComposable = ObservableComposable.GetOrCreate(utilities.Builder.GetType(composable.Composable.ComposableKind, targetType).Create());
            newComposable.ApplyConfigurationFromComposable(composable);
            // Parents are copied to an array first, since each ReplaceLink may change
            // ParentComponents while it is being walked.
            foreach (var parent in composable.Composable.ParentComponents.Values.ToArray())
                ObservableComposable.GetOrCreate(parent).ReplaceLink(composable, newComposable);
            return newComposable;
        }

        /// <summary>
        /// Runs only when the nearest application controller's type name contains "PelbeVel";
        /// then each spectral unit gets the matching pelbevel type.
        /// </summary>
        public static void ChangeMeasurementUnitTypeToPelbeVelIfNeccessary(this ObservableComposable composable, ViewModels.ComposableUtilities utilities)
        {
            // The ?. chain compared with != true treats a missing controller like a non-matching
            // one.
            if (composable.Composable
                          .FindParentComponentsOfTypeRecursive<IApplicationController>()
                          .FirstOrDefault()
                          ?.GetType().AssemblyQualifiedName.Contains("PelbeVel") != true)
                return;
            // Distinct removes units that the recursive search found more than once.
            var measurementUnits = composable.Composable.FindChildComponentsOfTypeRecursive<ISpectralMeasurementUnit>().Distinct().ToList();
            foreach (var m in measurementUnits)
            {
                string targetType = null;
                // The two OFR interfaces are checked first. Otherwise the unit parameter decides,
                // testing combined reflection/transmission before transmission-only and
                // reflection-only.
                if (m is Driver.MeasurementUnits.IOfrA10Reflection)
                    targetType = "Garmerio OFR A10 R";
                else if (m is Driver.MeasurementUnits.IOfrA10Transmission)
                    targetType = "Garmerio OFR A10 T";
                else if (m != null)
                {
                    var sup = ((IMeasurementUnit)m).GetUnitParameter().ToSpectralUnitParameter();
                    if (sup.IsReflectionTransmissionUnit())
                        targetType = "Garmerio R/T";
                    else if (sup.IsTransmissionUnit())
                        targetType = "Garmerio T";
                    else if (sup.IsReflectionUnit())
                        targetType = "Garmerio R";
                }
                // A unit that matches no case keeps its type.
                if (targetType == null)
                    continue;
                ChangeType(ObservableComposable.GetOrCreate(m), targetType, utilities);
            }
        }
    }
}
