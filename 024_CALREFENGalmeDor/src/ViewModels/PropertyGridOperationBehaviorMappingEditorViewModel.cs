/*
 * Offers an OperationBehaviourMapping property as a flat set of editable rows in a nested property
 * grid, and buffers edits until OK. BehaviorDescriptor acts as a custom type descriptor whose
 * properties are BehaviorPropertyDescriptor rows. There is one row per spectrum source behaviour
 * (DoMeasure), per multiplexer behaviour (Channel) and per lamp behaviour (MeasuringBeamOpen), for
 * multiplexers and lamps found among the root's child components. Each row keeps its own copy of
 * the value, and GetValue and SetValue touch only that copy. OkCommand writes every row back into
 * its mapping entry through reflection and notifies the descriptor. CancelCommand reloads every
 * row from its entry, discarding edits.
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
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using Action = System.Action;
using TypeConverter = System.ComponentModel.TypeConverter;

namespace CALREFEN.GalmeDor.ViewModels;

public partial class PropertyGridOperationBehaviorMappingEditorViewModel : PropertyGridEditorViewModel
{
    #region PropertyProvider

    private BehaviorDescriptor _propertyProvider;

    public BehaviorDescriptor PropertyProvider
    {
        // Built on first read and reused afterwards, so the rows describe the mapping as it was at
        // that moment.
        get => _propertyProvider ??=
            new BehaviorDescriptor(Descriptor);
    }

    public partial class BehaviorPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Rows cannot be reset; ResetValue throws NotSupportedException.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Ignores the component and returns the buffered value; the mapping entry is untouched
        /// until SubmitChanges.
        /// </summary>
        public override object GetValue(object component)
        {
            return _value;
        }

        public override void ResetValue(object component)
        {
            throw new NotSupportedException("ResetValue");
        }

        public override void SetValue(object component, object value)
        {
            _value = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Reported as the owning type so the grid groups the rows as members of the mapping.
        /// </summary>
        public override Type ComponentType => typeof(OperationBehaviourMapping);

        public override bool IsReadOnly => false;

        public override Type PropertyType => _property.PropertyType;

        public override string Category => _category;

        public override string DisplayName => _displayName;

        public object Source { get; private set; }

        public void UpdateFromSource()
        {
            // Overwrites the buffer with the entry's current value through reflection, discarding
            // any pending edit.
            _value = _property.GetValue(Source, null);
        }

        public void SubmitChanges()
        {
            // Writes the buffered value into the entry; this is the only place a row changes the
            // mapping.
            _property.SetValue(Source, _value, null);
        }

        private readonly string _category;
        private readonly string _displayName;
        private readonly PropertyInfo _property;
        private object _value;

        /// <summary>
        /// One row for the given property of a mapping entry, starting with the entry's current
        /// value.
        /// </summary>
        public BehaviorPropertyDescriptor(string category, string displayName, object source, PropertyInfo property)
            : base(category + "." + displayName, null)
        {
            _category = category;
            _displayName = displayName;
            _property = property;
            Source = source;
            UpdateFromSource();
        }
    }

    public class BehaviorDescriptor : ICustomTypeDescriptor
    {
        private readonly PropertyDescriptorCollection _properties;

        public BehaviorDescriptor(ObservableComposablePropertyDescriptor descriptor)
        {
            // The descriptor's current mapping object, whose setting lists are edited in place on
            // submit.
            var operationBehaviourMapping = (OperationBehaviourMapping)descriptor.GetValue(null);
            var root = descriptor.Provider.Composable.Composable;
            // Each PropertyInfo is looked up by name once and shared by every row of that kind.
            var lampStateProperty =
                typeof(OperationBehaviourMapping.OperationBehaviourLampSetting.LampSetting).GetProperty(
                    "MeasuringBeamOpen");
            var channelProperty =
                typeof(OperationBehaviourMapping.OperationBehaviourMultiplexerSetting.MultiplexerSetting).GetProperty(
                    "Channel");
            var spectrumSourceProperty =
                typeof(OperationBehaviourMapping.OperationBehaviourSpectrumSourceSetting.SpectrumSourceSetting).GetProperty(
                    "DoMeasure");

            var properties = new List<PropertyDescriptor>();

            // Spectrum source rows use one localized category label for all entries.
            properties.AddRange(
                operationBehaviourMapping.SpectrumSourceSettings.Behaviour.Select(behavior =>
                    new BehaviorPropertyDescriptor((string)"OperationBehaviourMappingDialog.ExecuteMeasurementPropertyLabel"
                            .ToLocalizableText(), behavior.OperationBehaviour.GetDescription(), behavior,
                        spectrumSourceProperty)));

            foreach (var setting in operationBehaviourMapping.MultiplexerSettings)
            {
                // A setting whose child lookup gives null or something that is not a multiplexer
                // control produces no rows.
                var multiplexer = root.GetChildComponents()[setting.MultiplexerGuid] as ISpectralMultiplexerControl;
                if (multiplexer != null)
                {
                    // Called on the setting before its Behaviour list is read into rows.
                    setting.CheckDefaultBehaviours(multiplexer);
                    properties.AddRange(
                        setting.Behaviour.Select(behavior =>
                            new BehaviorPropertyDescriptor(
                                (string)new LocalizableText("OperationBehaviourMappingDialog.MultiplexerPropertyLabel",
                                    multiplexer.Name), behavior.OperationBehaviour.GetDescription(), behavior,
                                channelProperty)));
                }
            }

            foreach (var setting in operationBehaviourMapping.LampSettings)
            {
                // A lamp entry produces rows only when a child component is found for its Guid.
                var lamp = root.GetChildComponents()[setting.LampGuid];
                if (lamp != null)
                {
                    setting.CheckDefaultBehaviours(false);
                    properties.AddRange(
                        setting.Behaviour.Select(behavior =>
                            new BehaviorPropertyDescriptor(
                                (string)new LocalizableText("OperationBehaviourMappingDialog.LampPropertyLabel",
                                    lamp.Name), behavior.OperationBehaviour.GetDescription(), behavior,
                                lampStateProperty)));
                }
            }

            // The row set is fixed here, ordered spectrum source, multiplexer, then lamp rows.
            _properties = new PropertyDescriptorCollection(properties.ToArray());
        }

        /// <summary>
        /// Apart from the class name and the property list, every descriptor query returns null.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return null;
        }

        public string GetClassName()
        {
            return typeof(OperationBehaviourMapping).Name;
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
            // The filtered overload returns the same list as the parameterless one.
            return _properties;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Safe cast because only BehaviorPropertyDescriptor rows are ever added.
            return ((BehaviorPropertyDescriptor)pd).Source;
        }

        public void UpdateFromSource()
        {
            foreach (BehaviorPropertyDescriptor item in _properties)
                item.UpdateFromSource();
        }

        public void SubmitChanges()
        {
            foreach (BehaviorPropertyDescriptor item in _properties)
                item.SubmitChanges();
        }
    }

    #endregion

    #region Commands

    public ICommand OkCommand { get; private set; }

    private void Ok(object parameter)
    {
        // The mapping is changed in place, so NotifyValueChanged is what lets listeners see the
        // new entries.
        PropertyProvider.SubmitChanges();

        Descriptor.NotifyValueChanged();
    }

    public ICommand CancelCommand { get; private set; }

    private void Cancel(object parameter)
    {
        // Reloads every row from its entry; nothing is written to the mapping.
        PropertyProvider.UpdateFromSource();
    }

    #endregion

    #region Construction

    public PropertyGridOperationBehaviorMappingEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
        : base(descriptor)
    {
        OkCommand = new RelayCommand(Ok);
        CancelCommand = new RelayCommand(Cancel);
    }

    #endregion
}
