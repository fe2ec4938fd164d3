/*
 * Base class for composables: nodes whose child links, properties and actions are discovered by
 * reflection when each instance is constructed. Children are read from the link slots in SortOrder
 * order, and parents are kept in a dictionary keyed by each parent's UniqueID. Static walks go up
 * through parents or down through children and stop at the first object of the requested type on
 * each branch; the device-enable checks build on those walks and take profiled parent devices into
 * account. InsertConfigurationProperties applies stored values through reflection and holds back
 * the UpdateComposableProperties hook until every value has been set. Renaming derives each
 * child's name from the capital letters of its generic root name and numbers siblings only when
 * they share a root.
 */
using CALREFEN.Common;
using CALREFEN.Composables.Action;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Composables
{
	public abstract class ComposableBase : IComposable, IUnique, IDisposable
	{
		/// <summary>
		/// Constant names that match the Property attributes on Name and Description, so code that
		/// looks properties up by name uses the same strings.
		/// </summary>
		internal static class PropertyNames
		{
			internal const string Name = "Name";
			internal const string Description = "Description";
		}

		/// <summary>
		/// A single counter shared by every subclass and bumped once per constructed instance, so
		/// default names are numbered across all types. For example, the first instance of a type
		/// built after two other composables is named with the suffix 3.
		/// </summary>
		private static uint _creationCounter;

		private readonly IComposableType _type;

		private readonly List<PropertyAttribute> _properties;

		private readonly List<IComposableLink> _links;

		private readonly List<IComposableAction> _actions;

		/// <summary>
		/// While true, ComposableProperties returns the raw list without calling the override hook.
		/// Only InsertConfigurationProperties sets it, and only while it is applying values.
		/// </summary>
		private bool _suppressPropertyUpdate;

		/// <summary>
		/// Set by Built(). Subclasses can read it to tell whether construction of the tree has
		/// finished.
		/// </summary>
		protected bool IsBuilt;

        /// <summary>
        /// The order matters here. Reflection uses GetType(), so it sees the concrete subclass, and
        /// each lookup falls back to an empty or Unknown value so that _type, _properties, _links
        /// and _actions are never null. Name is assigned last because GenericRootName reads _type.
        /// Name is virtual, so an override's setter runs before the subclass constructor body does.
        /// </summary>
        protected ComposableBase()
        {
	        // This goes through the UniqueID setter before _links is assigned. GetChildComponents
	        // sees null links and returns an empty collection, so the setter has no children to
	        // rekey.
	        UniqueID = Guid.NewGuid();
            ParentComponents = new Dictionary<Guid, IComposable>(2);
            ConfigurationProperties = new PropertyCollection();
            _type = ComposableReflector.GetComposableType(GetType()) ??
                    new ComposableType(
                        new ComposableTypeDescription(ComposableKind.Unknown, GetType().Name, null, null, false), GetType());
            _properties = PropertyReflector.GetProperties(this) ?? new List<PropertyAttribute>();
            _links = ComposableReflector.GetComposableLinks(this) ??
                     new List<IComposableLink>();
            _actions = ComposableReflector.GetComposableActions(this) ??
                       new List<IComposableAction>();

            // Works on the property list gathered just above, so it has to come after that call.
            PropertyReflector.CreateDefaultProperties(_properties);

            // For example, with a GenericRootName of "Lamp" and a counter that was at 4, the name
            // becomes "Lamp 5".
            Name = GenericRootName + " " + ++_creationCounter;
        }

	    private Guid _uniqueID;
	    public Guid UniqueID
	    {
		    get { return _uniqueID; }
		    // Each child stores its parents under their UniqueID. When the ID changes, every child
		    // entry under the old key is moved to the new key with the same parent object, so
		    // lookups from child to parent keep working. The old key is read before _uniqueID is
		    // overwritten.
		    set
		    {
			    if (_uniqueID == value)
				    return;

			    foreach (var child in GetChildComponents())
			    {
				    if (child.ParentComponents.ContainsKey(_uniqueID))
				    {
					    var parent = child.ParentComponents[_uniqueID];
					    child.ParentComponents.Remove(_uniqueID);
					    child.ParentComponents.Add(value, parent);
				    }
			    }

			    _uniqueID = value;
		    }
	    }

	    [Property(PropertyNames.Name, "Name", "General", "The name of item", SortOrder = 1u)]
	    public virtual string Name { get; set; }

	    [Property(PropertyNames.Description, "Description", "General", "Description_Description", SortOrder = 2u, IsVisible = false)]
        public virtual string Description { get; set; }

		/// <summary>
		/// The base class accepts any target; subclasses override this to restrict it.
		/// </summary>
		public virtual bool CanAddExisting(IComposable target)
	    {
		    return true;
	    }

	    public static bool ServiceMode { get; set; }

        /// <summary>
        /// Builds a new collection on every call by concatenating the composables of each link slot
        /// in ascending SortOrder. A slot that returns null adds nothing.
        /// </summary>
        public IComposableCollection<IComposable> GetChildComponents()
        {
	        var ret = new ComposableCollection();
            if (((IComposable)this).ComposableLinks == null)
                return ret;

            foreach (var link in ((IComposable) this).ComposableLinks.OrderBy(at => at.SortOrder))
            {
                var links = link.GetLinkedComposables();
                if (links != null)
                {
                    foreach (var item in links)
                    {
                        ret.Add(item);
                    }
                }
            }

            return ret;
		}

        /// <summary>
        /// Post-order walk: descendants are added before the node itself, and the Contains check
        /// keeps a node reachable through several parents from being added twice. For example, root
        /// A with children B (which has child D) and C gives D, B, C, A. A child that is not a
        /// ComposableBase is neither descended into nor added.
        /// </summary>
        private void GetAllChildComponents(ComposableCollection list)
        {
            foreach (var item in GetChildComponents())
                (item as ComposableBase)?.GetAllChildComponents(list);

            if(!list.Contains(this))
                list.Add(this);
        }

        public IComposableCollection<IComposable> GetAllChildComponents()
        {
            var ret = new ComposableCollection();
            GetAllChildComponents(ret);
            return ret;
        }

		// returns all children with IsEnabled value = true
        private void GetAllEnabledChildComponents(ComposableCollection list)
        {
            foreach (var item in GetChildComponents().OfType<IInitializable>().Where(x => x.IsEnabled))
                (item as ComposableBase)?.GetAllEnabledChildComponents(list);

            if(!list.Contains(this))
                list.Add(this);
        }
		//returns all children with IsEnabled value = true
        public IComposableCollection<IComposable> GetAllEnabledChildComponents()
        {
            var ret = new ComposableCollection();
			GetAllEnabledChildComponents(ret);
            return ret;
        }

		public Dictionary<Guid, IComposable> ParentComponents { get; }

		/// <summary>
		/// Every read passes the shared _properties list to the hook, so an override can change
		/// visibility or other attributes in place before callers see the list.
		/// </summary>
		public List<PropertyAttribute> ComposableProperties => _suppressPropertyUpdate ? _properties : UpdateComposableProperties(_properties);

        protected virtual List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            return properties;
        }

		/// <summary>
		/// Hook for the incoming configuration values. InsertConfigurationProperties applies
		/// whatever list this returns, so an override can filter, reorder or change values before
		/// they are set.
		/// </summary>
		protected virtual List<ComposableConfigurationProperty> UpdateComposableProperties(List<ComposableConfigurationProperty> properties)
		{
			return properties;
		}

		List<IComposableLink> IComposable.ComposableLinks => _links;

		ComposableKind IComposable.ComposableKind => _type.Kind;

		public string ComposableType => _type.Name;

		string IComposable.ComposableDisplayName => _type.DisplayName;

		/// <summary>
		/// The override receives a copy of _actions, so adding or removing entries there leaves the
		/// stored list unchanged.
		/// </summary>
		List<IComposableAction> IComposable.GetComposableActions()
		{
			return UpdateComposableActions(_actions.ToList());
		}

		protected virtual List<IComposableAction> UpdateComposableActions(List<IComposableAction> actions)
		{
			return actions;
		}

		/// <summary>
		/// One Kind per link slot, in slot order, with duplicates kept. A new list is built on
		/// every read.
		/// </summary>
		ReadOnlyCollection<ComposableKind> IComposable.AvailableComposableLinks
	    {
            get { return new ReadOnlyCollection<ComposableKind>(_links.Select(link => link.Kind).ToList()); }
	    }

	    string IComposable.GenericNameAppendix
	    {
		    get;
		    set;
	    }

        public PropertyCollection ConfigurationProperties { get; private set; }

        /// <summary>
        /// The same post-order, duplicate-free walk as GetAllChildComponents, but it collects into
        /// a plain List.
        /// </summary>
        private void AllComposables(List<IComposable> list)
        {
            foreach (var item in GetChildComponents())
                (item as ComposableBase)?.AllComposables(list);

            if(!list.Contains(this))
                list.Add(this);
        }

        public IEnumerable<IComposable> AllComposables()
        {
            var list = new List<IComposable>();
            AllComposables(list);
            return list;
        }

        /// <summary>
        /// Reflection discovers this as the link slot for composables of kind Unknown.
        /// </summary>
        [ComposableLink(ComposableKind.Unknown)]
        public IComposableCollection<IComposable> Unknown { get; set; }

        public virtual void Built()
        {
            IsBuilt = true;
        }

	    /// <summary>
	    /// Falls back to an empty root when the type has no name. Default names and the
	    /// abbreviations in GenerateName are built from this value.
	    /// </summary>
	    public virtual string GenericRootName => _type.Name ?? "";

        /// <summary>
        /// Works in two phases. First it mirrors the values into ConfigurationProperties: an
        /// existing name is overwritten, even with null, while a new name is added only when its
        /// value is not null. Then it sets each value through reflection with the property hook
        /// suppressed, and runs the hook once afterwards on the full list.
        /// </summary>
        void IComposable.InsertConfigurationProperties(ComposableConfiguration composableConfiguration)
        {
	        if (ConfigurationProperties == null)
		        ConfigurationProperties = new PropertyCollection();
	        if (composableConfiguration == null)
                return;

            foreach (var prop in composableConfiguration.Properties)
            {
	            if (ConfigurationProperties.Contains(prop.Name))
	            {
		            ConfigurationProperties[prop.Name].Value = prop.Value;
	            }
	            else
	            {
		            if(prop.Value != null)
						ConfigurationProperties.Add(new Property(prop.Name, prop.Value));
	            }
            }

			var ret = true;
            _suppressPropertyUpdate = true;

			try
			{
				// The incoming list goes through the overridable hook first, so a subclass decides
				// which values are applied and in what order.
				foreach (var prop in UpdateComposableProperties(composableConfiguration.Properties))
				{
					var applySucceeded = ComposableReflector.SetComposableProperty(this, prop.Name, prop.Value);
					if (ret)
						ret = applySucceeded;
				}

				_suppressPropertyUpdate = false;
				UpdateComposableProperties(_properties);
			}
			finally
			{
				// Resets the flag even when a property setter throws, so later reads of
				// ComposableProperties call the hook again.
				_suppressPropertyUpdate = false;
			}
        }

        public virtual bool RefreshConfigurationProperties()
        {
	        return false;
        }

        /// <summary>
        /// Acts on the first property with a matching name. It returns true only when the
        /// visibility actually changed, and false when the name is missing or the property is
        /// already in the requested state.
        /// </summary>
        public static bool ShowConfigurationProperty(List<PropertyAttribute> props, string name, bool show)
        {
            foreach (var prop in props)
            {
                if (prop.Name == name)
                {
					if(prop.IsVisible == show)
						return false;
					prop.IsVisible = show;
					return true;
                }
            }

			return false;
        }

		/// <summary>
		/// Returns false when no property has that name, because FirstOrDefault of a bool sequence
		/// yields false.
		/// </summary>
		public static bool IsConfigurationPropertyVisible(List<PropertyAttribute> props, string name)
		{
			return props.Where(prop => prop.Name == name).Select(prop => prop.IsVisible).FirstOrDefault();
		}

        /// <summary>
        /// Sets the visibility, display name and description of the first match, and does nothing
        /// when the name is missing.
        /// </summary>
        protected static void ShowConfigurationProperty(List<PropertyAttribute> props, string name, bool show, string displayName, string description)
        {
            foreach (var prop in props)
            {
                if (prop.Name == name)
                {
                    prop.IsVisible = show;
                    prop.DisplayName = displayName;
                    prop.Description = description;
                    return;
                }
            }
        }

        /// <summary>
        /// Links the target first, then refreshes the configuration properties, then notifies this
        /// node and then the target, so both hooks see the new link in place.
        /// </summary>
        public void AddLink(IComposable target, bool ignoreTypeFilter = false)
        {
            ComposableReflector.AddLink(this, target, ignoreTypeFilter);
			RefreshConfigurationProperties();
            OnChildAdded(target);
            (target as ComposableBase)?.OnParentAdded(this);
        }

        /// <summary>
        /// True when any link slot accepts the target's ComposableKind.
        /// </summary>
        public virtual bool CanAddLink(IComposable target)
        {
			return ((IComposable) this).ComposableLinks.Any(attr => attr.Kind == target.ComposableKind);
        }

        protected virtual void OnChildAdded(IComposable child)
        {
        }

        protected virtual void OnParentAdded(IComposable parent)
        {
        }

        /// <summary>
        /// Mirrors AddLink: it unlinks, refreshes, then calls this node's hook followed by the
        /// target's. The recursive flag is handed straight to the reflector.
        /// </summary>
        public void RemoveLink(IComposable target, bool recursive = true)
        {
	        ComposableReflector.RemoveLink(this, target, recursive);
			RefreshConfigurationProperties();
            OnChildRemoved(target);
            (target as ComposableBase)?.OnParentRemoved(this);
        }

        protected virtual void OnChildRemoved(IComposable child)
        {
        }

        protected virtual void OnParentRemoved(IComposable parent)
        {
        }

        bool IComposable.CanMoveLinkUp(IComposable target)
        {
            return ComposableReflector.CanMoveLinkUp(this, target);
        }

        bool IComposable.CanMoveLinkDown(IComposable target)
        {
            return ComposableReflector.CanMoveLinkDown(this, target);
        }

        void IComposable.MoveLinkUp(IComposable target)
        {
            ComposableReflector.MoveLinkUp(this, target);
			RefreshConfigurationProperties();
            OnChildMoved(target);
        }

        void IComposable.MoveLinkDown(IComposable target)
        {
            ComposableReflector.MoveLinkDown(this, target);
			RefreshConfigurationProperties();
			OnChildMoved(target);
        }

        protected virtual void OnChildMoved(IComposable child)
        {
        }

        /// <summary>
        /// Renames this node, then renames its descendants level by level with the same name root.
        /// </summary>
        public virtual void RenameComposite(string name)
		{
			Name = name;

            RenameChildren(name);
        }

        /// <summary>
        /// The first pass counts how many items share each GenericRootName. The second pass numbers
        /// an item only when its root occurs more than once, starting at 1 for each root. For
        /// example, items with roots Lamp, Lamp and Mux named under "X" become "L X 1", "L X 2" and
        /// "M X". Each item then renames its own children with the same root. The items are copied
        /// to an array so the sequence is read only once.
        /// </summary>
        public void RenameChildren(IComposable parent, string name, IEnumerable<IComposable> items)
        {
			var array = items.ToArray();
            var originalGenericNames = new Dictionary<string, int>();
            foreach (var item in array)
            {
                var originalGenericName = item.GenericRootName;
                if (!originalGenericNames.ContainsKey(originalGenericName))
                    originalGenericNames.Add(originalGenericName, 1);
                else
                    originalGenericNames[originalGenericName]++;
            }

            var genericNames = new Dictionary<string, int>();
            foreach (var item in array)
            {
                var genericName = item.GenericRootName;
                if (!genericNames.ContainsKey(genericName))
                    genericNames.Add(genericName, 1);

                item.Name = item.GenerateName(parent, name, originalGenericNames[genericName] == 1 ? 0 : genericNames[genericName]++);
            }

			foreach (var item in array)
			{
				item.RenameChildren(name);
			}
        }

        public void RenameChildren(string name)
        {
            RenameChildren(this, name, GetChildComponents());
        }

        public void ReplaceLink(IComposable oldComposable, IComposable newComposable)
        {
            ComposableReflector.ReplaceLink(this, oldComposable, newComposable);
			RefreshConfigurationProperties();
        }

        public virtual void ApplyConfigurationFromComposable(IComposable composable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            ComposableReflector.ApplyConfigurationFromComposable(this, composable, childReplacements);
			RefreshConfigurationProperties();
        }

        /// <summary>
        /// A composable is never checked against itself, so walking a list that contains this node
        /// does not flag it as a duplicate.
        /// </summary>
        void IComposable.AdvertiseAndCheck(IComposable composable)
        {
            if(this == composable)
                return;

            AdvertiseAndCheckInternal(composable);
        }

        /// <summary>
        /// Throws only when both objects are connections, neither is an IDevice, their
        /// ConnectionType and DeviceAddress are equal, and both sit under an enabled parent device.
        /// Every other combination passes silently.
        /// </summary>
        protected virtual void AdvertiseAndCheckInternal(IComposable composable)
        {
            if(this is IConnection con)
            {
                if(composable is IConnection con2)
                {
                    if (!(con is IDevice) && !(con2 is IDevice) && con.ConnectionType == con2.ConnectionType 
                        && con.DeviceAddress == con2.DeviceAddress && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                    {
                        throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same device address '" + con.DeviceAddress+"'", Name, composable.Name);
                    }
                }
            }
        }

        protected IComposable GetRootComposable()
        {
            return ComposableReflector.GetRootComposable(this);
        }

        public IComposable GetChild(Guid childId)
        {
			return this.SearchChildren(childId);
        }

        /// <summary>
        /// Finds the nearest Type2Find parents of each source, keeps only the enabled ones, and
        /// returns the first survivor only if it is the same object for both sources. The filter is
        /// chosen by the type of each list's first element: spectrometer devices are checked
        /// through their profile, while anything else needs both an enabled parent device and its
        /// own IsEnabled.
        /// </summary>
        public static Type2Find GetSharedEnabledParentObjectOfType<Type2Find>(IComposable src1, IComposable src2)  where Type2Find : class, IComposable, IInitializable
        {
            var list1 = new List<Type2Find>();
            GetConnectedParentObjectsOfType<Type2Find, Type2Find>(src1, list1);
            var list2 = new List<Type2Find>();
            GetConnectedParentObjectsOfType<Type2Find, Type2Find>(src2, list2);
            if (list1.Count == 0 || list2.Count == 0)
                return null;

	        var list1Filtered = list1[0] is ISpectrometerDevice 
		        ? list1.Where(x => IsDeviceEnabled(x as ISpectrometerDevice)).ToList() 
		        : list1.Where(x => x.IsParentDeviceEnabled() && (x as IInitializable).IsEnabled).ToList();
            var dev = list1Filtered.FirstOrDefault();
            if (dev == null)
                return null;

	        var list2Filtered = list2[0] is ISpectrometerDevice 
		        ? list2.Where(x => IsDeviceEnabled(x as ISpectrometerDevice)).ToList() 
		        : list2.Where(x => x.IsParentDeviceEnabled() && (x as IInitializable).IsEnabled).ToList();

            var dev2 = list2Filtered.FirstOrDefault();
            if (dev2 == null)
                return null;

            if(dev == dev2)
                return dev;

            return null;
        }

		/// <summary>
		/// Walks up through ParentComponents. A match is collected and not walked past, while a
		/// non-match is climbed further. The abort check also covers the starting object, so
		/// calling this with Type4Abort equal to Type2Find on a Type2Find object collects nothing.
		/// </summary>
		public static void GetConnectedParentObjectsOfType<Type2Find, Type4Abort>(object toCheck, List<Type2Find> listObj)
			where Type2Find : class
			where Type4Abort : class
		{
            if (!(toCheck is IComposable composable))
                return;
            if (toCheck is Type4Abort)
                return;

            foreach (var par in composable.ParentComponents)
			{
				if (par.Value is Type2Find obj)
				{
					if (!listObj.Contains(obj))
						listObj.Add(obj);
				}
				else
				{
					GetConnectedParentObjectsOfType<Type2Find, Type4Abort>(par.Value, listObj);
				}
			}
        }

		/// <summary>
		/// Collects the parents of type Type2Find; the walk stops at each match.
		/// </summary>
		public static void GetConnectedParentObjectsOfType<Type2Find>(object toCheck, List<Type2Find> listObj)
			where Type2Find : class
		{
			GetConnectedParentObjectsOfType<Type2Find, Type2Find>(toCheck, listObj);
		}

        /// <summary>
        /// Iterates over a copy so that removing from devices is allowed during the loop. A device
        /// is dropped when its first ProfiledDevice parent names a different ActiveProfile than the
        /// device's DisplayName. A device with no ProfiledDevice parent is kept.
        /// </summary>
        public static void RemoveNonActiveProfiles(List<ISpectrometerDevice> devices)
        {
            foreach (var spectrometerDevice in devices.ToList())
            {
                var profile = spectrometerDevice.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();

                if (profile != null)
                {
                    if (spectrometerDevice.DisplayName != profile.ActiveProfile)
                    {
                        devices.Remove(spectrometerDevice);
                    }
                }
            }
        }

        /// <summary>
        /// The downward counterpart of the parent walk: it goes through GetChildComponents,
        /// collects matches without descending into them, and stops at Type4Abort.
        /// </summary>
        public static void GetConnectedChildObjectsOfType<Type2Find, Type4Abort>(object toCheck, List<Type2Find> listObj)
	        where Type2Find : class
	        where Type4Abort : class
        {
            if (!(toCheck is IComposable composable))
                return;
            if (toCheck is Type4Abort)
                return;

            foreach (var par in composable.GetChildComponents())
            {
                if (par is Type2Find obj)
                {
                    if (!listObj.Contains(obj))
                        listObj.Add(obj);
                }
                else
                {
                    GetConnectedChildObjectsOfType<Type2Find, Type4Abort>(par, listObj);
                }
            }
        }

		/// <summary>
		/// Collects the children of type Type2Find; the walk stops at each match.
		/// </summary>
		public static void GetConnectedChildObjectsOfType<Type2Find>(object toCheck, List<Type2Find> listObj)
			where Type2Find : class
		{
			GetConnectedChildObjectsOfType<Type2Find, Type2Find>(toCheck, listObj);
		}

		/// <summary>
		/// True when the nearest Type2Find descendants of the two composables have at least one
		/// object in common.
		/// </summary>
		public static bool HasSharedChildObjectsOfType<Type2Find>(IComposable arg1, IComposable arg2) where Type2Find : class 
        {
            var muxs = new List<Type2Find>();
            GetConnectedChildObjectsOfType<Type2Find, Type2Find>(arg1, muxs);
            var muxs2 = new List<Type2Find>();
            GetConnectedChildObjectsOfType<Type2Find, Type2Find>(arg2, muxs2);

            return muxs.Count > 0 && muxs2.Count > 0 && muxs.Any(mux => muxs2.Contains(mux));
        }

		/// <summary>
		/// Compares arg1's nearest Type2Find descendants with each composable in turn and returns
		/// as soon as one of them shares an object.
		/// </summary>
		public static bool HasSharedChildObjectsOfType<Type2Find>(IComposable arg1, IEnumerable<IComposable> arg)
			where Type2Find : class
		{
			var muxs = new List<Type2Find>();
			GetConnectedChildObjectsOfType<Type2Find, Type2Find>(arg1, muxs);

			foreach (var comp in arg)
			{
				var muxs2 = new List<Type2Find>();
				GetConnectedChildObjectsOfType<Type2Find, Type2Find>(comp, muxs2);

				if (muxs.Count > 0 && muxs2.Count > 0 && muxs.Any(mux => muxs2.Contains(mux)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// With no parent spectrometer device the result is true. For each parent device, its own
		/// spectrometer-device parents count as profiles. If that device has none, the method
		/// returns at once with whether any parent device is enabled. Otherwise it returns true
		/// when an enabled profile has this device as its ActiveProfileDevice. Because a device is
		/// its own abort type, calling this on a device itself returns true.
		/// </summary>
		public bool IsParentDeviceEnabled()
		{
			var parentDevices = new List<ISpectrometerDevice>();
			GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, parentDevices);
			if (parentDevices.Count == 0)
				return true;

			foreach (var dev in parentDevices)
			{
				var profiled = dev.ParentComponents.Select(par => par.Value).OfType<ISpectrometerDevice>().ToList();
				if (profiled.FirstOrDefault() == null)
				{
					//No Profiled Device
					//its easy the composable is connected to at least one nonprofiled device
					return parentDevices.Any(nonprofiled => nonprofiled.IsEnabled);
				}

				if (profiled.Any(profiledDev => profiledDev.IsEnabled && dev == profiledDev.ActiveProfileDevice))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Applies the same rule to a single device: a device without profile parents uses its own
		/// IsEnabled, while a profiled device counts only while an enabled profile has it active. A
		/// null device counts as disabled.
		/// </summary>
		private static bool IsDeviceEnabled(ISpectrometerDevice dev)
		{
			if (dev == null)
				return false;

			var profiled = dev.ParentComponents.Select(par => par.Value).OfType<ISpectrometerDevice>().ToList();
			if (profiled.FirstOrDefault() == null)
			{
				//No Profiled Device
				//its easy the composable is connected to this nonprofiled device
				return dev.IsEnabled;
			}

			return profiled.Any(profiledDev => profiledDev.IsEnabled && dev == profiledDev.ActiveProfileDevice);
		}

		/// <summary>
		/// True when there is no parent device at all.
		/// </summary>
		public bool IsTopParentDeviceEnabled()
		{
			var dev = GetTopParentDevice();
			return dev?.IsEnabled ?? true;
		}

		/// <summary>
		/// Prefers the nearest ProfiledDevice parents over plain spectrometer devices. In both
		/// cases it returns the first one found in the order of parent traversal.
		/// </summary>
		public ISpectrometerDevice GetTopParentDevice()
		{
			var parentProfiledDevices = new List<ProfiledDevice>();
			GetConnectedParentObjectsOfType<ProfiledDevice, ProfiledDevice>(this, parentProfiledDevices);
			if (parentProfiledDevices.Count > 0)
				return parentProfiledDevices.First();

			var parentDevices = new List<ISpectrometerDevice>();
			GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, parentDevices);
			return parentDevices.FirstOrDefault();
		}

		/// <summary>
		/// Only the first nearest TT parent decides the result. With no TT parent the result is
		/// true.
		/// </summary>
		public bool IsParentEnabled<TT>() where TT : class, IInitializable
		{
			var parent = new List<TT>();
			GetConnectedParentObjectsOfType<TT, TT>(this, parent);
			if (parent.Count == 0)
				return true;

			return parent[0].IsEnabled;
		}

		/// <summary>
		/// Finds this composable and all its parents, recursively, that are of type T.
		/// </summary>
		public IEnumerable<T> FindParentComponentsOfTypeRecursive<T>() where T : class
		{
			return ComposableExtensions.FindParentComponentsOfTypeRecursive<T>(this);
		}

		/// <summary>
		/// Finds this composable and all its children, recursively (depth first), that are of type T.
		/// </summary>
		public IEnumerable<T> FindChildComponentsOfTypeRecursive<T>() where T : class
		{
			return ComposableExtensions.FindChildComponentsOfTypeRecursive<T>(this);
		}

		public void CheckPropertiesAndLinks()
        {
            ComposableReflector.CheckComposableProperties(this);
            ComposableReflector.CheckComposableLinks(this);
        }

        /// <summary>
        /// Maps a CLR property name to the Name given in its PropertyAttribute, for example
        /// "Description" to PropertyNames.Description. Returns null when no such property exists or
        /// it has no attribute.
        /// </summary>
        public string GetComposablePropertyName(string propertyName)
        {
            foreach (var prop in GetType().GetProperties())
            {
                if (prop.Name == propertyName)
                {
                    return prop.GetCustomAttributes(true).OfType<PropertyAttribute>().FirstOrDefault()?.Name;
                }
            }

            return null;
        }

		protected virtual void ReleaseUnmanagedResources()
		{
		}

		/// <summary>
		/// Both the Dispose path and the finalizer path call ReleaseUnmanagedResources. The base
		/// class does not use the disposing flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
            ReleaseUnmanagedResources();
		}

		public void Dispose()
		{
			Dispose(true);
			// Disposal has already run, so the finalizer is skipped and cleanup does not run a
			// second time.
			GC.SuppressFinalize(this);
		}

		~ComposableBase()
		{
			Dispose(false);
		}

		public override string ToString()
		{
            // The output has the form "[Kind.TypeName] Name".
            return $"[{((IComposable)this).ComposableKind}.{((IComposable)this).ComposableType}] {Name}";
        }

        public virtual void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
        }

        /// <summary>
        /// Keeps the current visibility and changes only the read-only flag. A null property is
        /// ignored.
        /// </summary>
        protected static void ChangeConfigurationProperty(PropertyAttribute propertyName, bool isReadOnly)
        {
			ChangeConfigurationProperty(propertyName, isReadOnly, propertyName?.IsVisible ?? true);
        }

        protected static void ChangeConfigurationProperty(PropertyAttribute propertyName, bool isReadOnly, bool isVisible)
        {
			if (propertyName == null) return;
			propertyName.IsReadonly = isReadOnly;
	        propertyName.IsVisible = isVisible;
        }

		/// <summary>
		/// The abbreviation is made of the ASCII capitals in GenericRootName, so
		/// "SpectrometerDevice" gives "SD". A sortNumber of 0 or less yields "SD Root", and 2
		/// yields "SD Root 2". Any appendix is added directly to the end with no separator.
		/// </summary>
		public virtual string GenerateName(IComposable parent, string nameRoot, int sortNumber)
	    {
	        var abbreviation = GenericRootName
				.ToCharArray()
				.Where(c => c >= 'A' && c <= 'Z')
				.Aggregate("", (current, c) => current + c);

		    var simpleName = sortNumber <= 0 ? abbreviation + " " + nameRoot : $"{abbreviation} {nameRoot} {sortNumber}";

			var appendix = ((IComposable)this).GenericNameAppendix;
			if (appendix != null)
				simpleName = simpleName + appendix;

		    return simpleName;
	    }

    }
}
