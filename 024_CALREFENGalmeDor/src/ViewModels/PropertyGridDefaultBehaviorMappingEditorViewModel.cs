/*
 * Shows a DefaultBehaviourMapping as a flat list of property-grid rows, one for each behaviour
 * entry. General entries get an IsSupported row, entries of each resolvable multiplexer a Channel
 * row, and entries of each resolvable lamp a MeasuringBeamOpen row. Each row holds a staged copy
 * of its entry's value, so grid edits change only the row. OK writes every row back by reflection
 * and then tells the descriptor its value changed, while Cancel reloads every row from its entry.
 * The rows are built once, on first access to PropertyProvider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Common.Presentation;
using CALREFEN.Driver;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using Telerik.Windows.Controls.PropertyGrid;
using Type = System.Type;
using CALREFEN.Common.UI;
using CALREFEN.GalmeDor.Base;


namespace CALREFEN.GalmeDor.ViewModels
{
    public partial class PropertyGridDefaultBehaviorMappingEditorViewModel : PropertyGridEditorViewModel
    {
        private BehaviorDescriptor _propertyProvider;
        /// <summary>
        /// Built from Descriptor's value at first access and never rebuilt afterwards, so the rows
        /// stay bound to the entry objects present at that moment.
        /// </summary>
        public BehaviorDescriptor PropertyProvider => _propertyProvider ?? (_propertyProvider = new BehaviorDescriptor(Descriptor));

        public ICommand OkCommand
        {
            get; private set;
        }

        private void Ok(object parameter)
        {
            // Writes the rows into the mapping before the change notification, so anything
            // reacting to the notification sees the new values.
            PropertyProvider.SubmitChanges();
            Descriptor.NotifyValueChanged();
        }

        public ICommand CancelCommand
        {
            get; private set;
        }

        private void Cancel(object parameter)
        {
            // Throws away staged edits by copying each entry's current value back into its row.
            PropertyProvider.UpdateFromSource();
        }

        public PropertyGridDefaultBehaviorMappingEditorViewModel(ObservableComposablePropertyDescriptor descriptor) : base(descriptor)
        {
            OkCommand = new RelayCommand(Ok);
            CancelCommand = new RelayCommand(Cancel);
        }

        public partial class BehaviorPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// Static, so it counts across all instances; each new row takes the next number and
            /// gets a distinct name such as "Behavior0", then "Behavior1".
            /// </summary>
            private static int _foo = 0;
            private readonly string _category;
            private readonly string _displayName;
            private readonly PropertyInfo _property;
            /// <summary>
            /// The staged value shown and edited in the grid. It is read from the entry in the
            /// constructor and written back only by SubmitChanges.
            /// </summary>
            private object _value;

            /// <summary>
            /// One row for the given property of a mapping entry; each row gets a unique name and
            /// starts with the entry's current value.
            /// </summary>
            public BehaviorPropertyDescriptor(string category, string displayName, object source, PropertyInfo property)
                : base("Behavior" + _foo++, null)
            {
                _category = category;
                _displayName = displayName;
                _property = property;
                Source = source;
                UpdateFromSource();
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            /// <summary>
            /// Ignores the component argument and returns the staged value, not the entry's live
            /// one.
            /// </summary>
            public override object GetValue(object component)
            {
                return _value;
            }

            public override void ResetValue(object component)
            {
                throw new NotSupportedException("ResetValue");
            }

            /// <summary>
            /// Stages the value only; the underlying entry is left unchanged until SubmitChanges.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                _value = value;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            /// <summary>
            /// Reports DefaultBehaviourMapping as the component type, although the object actually
            /// read and written is Source, a single entry.
            /// </summary>
            public override Type ComponentType => typeof(DefaultBehaviourMapping);

            public override bool IsReadOnly => false;

            public override Type PropertyType => _property.PropertyType;
            public override string Category => _category;
            public override string DisplayName => _displayName;

            public object Source
            {
                get;
                private set;
            }

            public void UpdateFromSource()
            {
                // Calls the getter with no index arguments, so the reflected property must be a
                // non-indexed property of Source's type.
                _value = _property.GetValue(Source, null);
            }

            public void SubmitChanges()
            {
                _property.SetValue(Source, _value, null);
            }
        }

        public class BehaviorDescriptor : ICustomTypeDescriptor
        {
            private readonly PropertyDescriptorCollection _properties;

            public BehaviorDescriptor(ObservableComposablePropertyDescriptor descriptor)
            {
                // The descriptor's value must be a DefaultBehaviourMapping; the cast fails for any
                // other non-null type.
                var o = (DefaultBehaviourMapping)descriptor.GetValue(null);

                var multiplexerBehaviors = o.MultiplexerSettings;
                var lampBehaviors = o.LampSettings;

                var rootComposable = descriptor.Provider.Composable.Composable;

                // These names must match public properties on the nested setting types. Otherwise
                // GetProperty yields null and creating the first row that uses it fails when its
                // value is read.
                var lampStateProperty = typeof(DefaultBehaviourMapping.DefaultBehaviourLampSetting.LampSettingDefault).GetProperty("MeasuringBeamOpen");
                var channelProperty = typeof(DefaultBehaviourMapping.DefaultBehaviourMultiplexerSetting.MultiplexerSettingDefault).GetProperty("Channel");
                var supportProperty = typeof(DefaultBehaviourMapping.DefaultBehaviourGeneralSetting.GeneralSettingDefault).GetProperty("IsSupported");
                
                var props = new List<PropertyDescriptor>();

                // One row per general entry, all under the same localized category, each labelled
                // with the description of its DefaultBehaviour enum value.
                props.AddRange(o.GeneralSettings.Behaviour.Select((behavior) =>
                    new BehaviorPropertyDescriptor(
                        (string)new LocalizableText("DefaultBehaviourMappingDialog.IsSupportedPropertyLabel"),
                        EnumDescriptionReflector.GetDescription(behavior.DefaultBehaviour),
                        behavior, supportProperty)));

                foreach (var mSetting in multiplexerBehaviors)
                {
                    // Settings whose GUID does not resolve to a component implementing
                    // ISpectralMultiplexerControl are skipped and get no rows.
                    var multiplexer = rootComposable.GetAllChildComponents()[mSetting.MultiplexerGuid] as ISpectralMultiplexerControl;

                    if (multiplexer == null) continue;

                    // Runs before Behaviour is enumerated, so the rows match the list as it stands
                    // after this check against the multiplexer.
                    mSetting.CheckDefaultBehaviours(multiplexer);

                    props.AddRange(mSetting.Behaviour.Select((behavior) =>
                        new BehaviorPropertyDescriptor(
                            (string)new LocalizableText("DefaultBehaviourMappingDialog.MultiplexerPropertyLabel", multiplexer.Name),
                            EnumDescriptionReflector.GetDescription(behavior.DefaultBehaviour),
                            behavior, channelProperty)));
                }

                foreach (var lSetting in lampBehaviors)
                {
                    // Unlike the multiplexer branch, any component type is accepted here; only a
                    // null lookup result is skipped.
                    var lamp = rootComposable.GetAllChildComponents()[lSetting.LampGuid];

                    if (lamp == null) continue;

                    lSetting.CheckDefaultBehaviours(false);

                    props.AddRange(lSetting.Behaviour.Select((behavior) => 
                        new BehaviorPropertyDescriptor(
                            (string)new LocalizableText("DefaultBehaviourMappingDialog.LampPropertyLabel", lamp.Name),
                            EnumDescriptionReflector.GetDescription(behavior.DefaultBehaviour), 
                            behavior, lampStateProperty)));
                }

                // Order is general rows first, then multiplexer rows in settings order, then lamp
                // rows in settings order.
                _properties = new PropertyDescriptorCollection(props.ToArray());
            }

            public AttributeCollection GetAttributes()
            {
                // Like the other metadata members below, it returns null: no attributes,
                // converter, editor, default property or events are offered.
                return null;
            }

            public string GetClassName()
            {
                return typeof(DefaultBehaviourMapping).Name;
            }

            public string GetComponentName()
            {
                return GetClassName();
            }

            public TypeConverter GetConverter()
            {
                return null;
            }

            public EventDescriptor GetDefaultEvent()
            {
                return null;
            }

            public PropertyDescriptor GetDefaultProperty()
            {
                return null;
            }

            public object GetEditor(Type editorBaseType)
            {
                return null;
            }

            public EventDescriptorCollection GetEvents()
            {
                return null;
            }

            public EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
                return null;
            }

            public PropertyDescriptorCollection GetProperties()
            {
                return _properties;
            }

            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                // The filtered overload returns the same behaviour rows as the unfiltered one.
                return _properties;
            }

            public object GetPropertyOwner(PropertyDescriptor pd)
            {
                // The cast requires a descriptor from this collection; it hands the grid the entry
                // object behind the row.
                return ((BehaviorPropertyDescriptor)pd).Source;
            }

            public void UpdateFromSource()
            {
                // Applies to every row, including rows the user did not edit.
                foreach(var prop in _properties)
                {
                    ((BehaviorPropertyDescriptor)prop).UpdateFromSource();
                }
            }

            public void SubmitChanges()
            {
                foreach (var prop in _properties)
                {
                    ((BehaviorPropertyDescriptor)prop).SubmitChanges();
                }
            }
        }
    }
}
