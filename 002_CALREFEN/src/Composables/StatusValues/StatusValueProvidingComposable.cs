using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CALREFEN.Common;

namespace CALREFEN.Composables.StatusValues
{
    /// <summary>
    /// Provides functionalities to track and display status values in a composites.
    /// </summary>
    /// <remarks>
    /// If you want your property to be displayed as status value, do not forget the custom attribute <see cref="StatusValuePropertyAttribute"/>.
    /// The setters must call base.OnStatusValuePropertyChanged([your new value], MethodBase.GetCurrentMethod().Name).
    /// This will automatically update the status value, should it be a public, not readonly status value property.
    /// </remarks>
    public abstract class StatusValueProvidingComposable : ComposableBase
    {
        private readonly Dictionary<StatusValueDescription, StatusValue> _statusValues = new Dictionary<StatusValueDescription, StatusValue>();
        private readonly Dictionary<string, StatusValueDescription> _statusValueProperties = new Dictionary<string, StatusValueDescription>();
        private readonly Dictionary<StatusValueDescription, bool> _outputEnabled = new Dictionary<StatusValueDescription, bool>();
        private readonly object _statusUpdateLock = new object();


        /// <summary>
        /// Creates a new instance and registers all public status value properties implementing <see cref="StatusValuePropertyAttribute"/>.
        /// </summary>
        protected StatusValueProvidingComposable()
        {
            // Runs from the base constructor, before derived constructors, so derived fields are
            // not yet initialised; only attribute metadata and Name are used here.
            RegisterStatusValues();
        }

        private void RegisterStatusValues()
        {
            lock (_statusUpdateLock)
            {
                // get properties with own attribute of the component
                var properties = GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(StatusValuePropertyAttribute)));

                // get own attribute
                foreach (var property in properties)
                {
                    var attribute = property.GetCustomAttribute<StatusValuePropertyAttribute>();
                    if (attribute == null)
                        continue;

                    var description = attribute.ToDescription(Name, property.PropertyType);
                    // Keyed by property name, so these entries are what
                    // OnStatusValuePropertyChanged looks up; a duplicate name throws.
                    _statusValueProperties.Add(property.Name, description);
                    RegisterStatusValueProperty(description);
                }
            }
        }

        /// <summary>
        /// Registers a single value property entry
        /// </summary>
        /// <param name="svd">Description of the status value property</param>
        protected void RegisterStatusValueProperty(StatusValueDescription svd)
        {
            // A second registration of the same description instance throws; a new value starts as
            // null and its output starts disabled.
            _statusValues.Add(svd, new StatusValue(svd, null));
        }

        /// <summary>
        /// Unregisters a registered status value property
        /// </summary>
        /// <param name="svd">Description of the status value property</param>
        protected void UnregisterStatusValueProperty(StatusValueDescription svd)
        {
            _statusValues.Remove(svd);
        }
        /// <summary>
        /// Sets a status value and notifies the display about the new value
        /// </summary>
        /// <param name="description">Description of the status value property</param>
        /// <param name="value">New value</param>
        /// <param name="synchronousNotification">true to update values in a synchronous manner, false to update asynchronously</param>
        protected void SetStatusValue(StatusValueDescription description, object value, bool synchronousNotification = false)
        {
            lock (_statusUpdateLock)
            {
                // Setting an unregistered description is a programming error and throws.
                if (!_statusValues.ContainsKey(description))
                    throw new InvalidOperationException("Status value " + description.Name + " is not registered!");

                var newStatusValue = new StatusValue(description, value);
                _statusValues[description] = newStatusValue;
                // The event is raised while the lock is held, so handlers that call back into this
                // component on another thread can deadlock.
                if (IsStatusValueOutputEnabled(description))
                    InvokeStatusValueChanged(this, newStatusValue, synchronousNotification);
            }
        }

        /// <summary>
        /// Returns the current status values of this status value provider
        /// </summary>
        /// <param name="collectChildComponents">Whether the status values of the child status value providing components should be collected as well.</param>
        /// <returns>StatusValueCollection that consists of a set of strongly typed StatusValues</returns>
        public StatusValueCollection GetStatusValues(bool collectChildComponents = false)
        {
            var childComponents = new List<StatusValueCollection>();
            if (collectChildComponents)
            {
                // Each child is collected without its own children, giving one flat level under
                // this node; Distinct and Except stop duplicates and self-inclusion.
                foreach (var component in FindChildComponentsOfTypeRecursive<StatusValueProvidingComposable>().Distinct().Except(new[] { this }).ToList())
                    childComponents.Add(component.GetStatusValues());
            }
            // Child values are gathered outside this lock so that children's locks are not nested
            // inside it.
            StatusValueCollection result = new StatusValueCollection(UniqueID, Name, childComponents);

            lock (_statusUpdateLock)
            {
                foreach (var statusvalue in _statusValues)
                    result.Add(statusvalue.Value);
            }
            return result;
        }

        /// <summary>
        /// Propagate status value changes from child components up the tree
        /// </summary>
        public void EnableNotificationOfChildComponentStatusValueChanges()
        {
            foreach (var component in CALREFEN.Common.Extensions.ComposableExtensions.FindChildComponentsOfTypeRecursive<StatusValueProvidingComposable>(this).Distinct().Except(new[] { this }).ToList())
            {
                // Removing before adding keeps repeated enable calls from subscribing twice.
                component.StatusValueChangedEvent -= OnChildStatusValueChangedEvent; // make sure to not handle any eventhandler twice
                component.StatusValueChangedEvent += OnChildStatusValueChangedEvent;
            }
        }

        /// <summary>
        /// Disables the forwarding of status value events
        /// </summary>
        public void DisableNotificationOfChildComponentStatusValueChanges()
        {
            foreach (var component in CALREFEN.Common.Extensions.ComposableExtensions.FindChildComponentsOfTypeRecursive<StatusValueProvidingComposable>(this).Distinct().Except(new[] { this }).ToList())
            {
                component.StatusValueChangedEvent -= OnChildStatusValueChangedEvent;
            }
        }

        /// <summary>
        /// Enables status value output for the whole class
        /// </summary>
        /// <param name="propagateToChildComponents">true to enable the output of the child components as well</param>
        public void EnableStatusValueOutput(bool propagateToChildComponents = false)
        {
            // Only attribute-declared status values are switched; values registered by hand
            // through RegisterStatusValueProperty keep their own setting.
            foreach (var statusValueDescription in _statusValueProperties.Values)
                EnableStatusValueOutput(statusValueDescription);

            if (propagateToChildComponents)
            {
                foreach (var component in CALREFEN.Common.Extensions.ComposableExtensions.FindChildComponentsOfTypeRecursive<StatusValueProvidingComposable>(this).Distinct().Except(new[] { this }).ToList())
                {
                    component.EnableStatusValueOutput(false);
                }
            }
        }

        /// <summary>
        /// Enables the output of a single status value property
        /// </summary>
        /// <param name="statusValueDescription">Description of the status value property</param>
        public void EnableStatusValueOutput(StatusValueDescription statusValueDescription)
        {
            lock (_statusUpdateLock)
            {
                // Unknown descriptions are ignored, so output can never be enabled for an
                // unregistered value.
                if (_statusValues.TryGetValue(statusValueDescription, out _))
                    _outputEnabled[statusValueDescription] = true;
            }
        }

        /// <summary>
        /// Disables the output for a single status value property
        /// </summary>
        /// <param name="statusValueDescription">Description of the status value property</param>
        public void DisableStatusValueOutput(StatusValueDescription statusValueDescription)
        {
            lock (_statusUpdateLock)
            {
                if (_statusValues.TryGetValue(statusValueDescription, out _))
                    _outputEnabled[statusValueDescription] = false;
            }
        }

        /// <summary>
        /// Disables the output for the whole class
        /// </summary>
        /// <param name="propagateToChildComponents">true to stop forwarding the status values of the child components as well</param>
        public void DisableStatusValueOutput(bool propagateToChildComponents = false)
        {
            foreach (var statusValueDescription in _statusValueProperties.Values)
                DisableStatusValueOutput(statusValueDescription);

            // Despite the parameter name, this only detaches child forwarding; the children's own
            // output flags stay unchanged.
            if (propagateToChildComponents)
            {
                foreach (var component in CALREFEN.Common.Extensions.ComposableExtensions.FindChildComponentsOfTypeRecursive<StatusValueProvidingComposable>(this).Distinct().Except(new[] { this }).ToList())
                {
                    component.StatusValueChangedEvent -= OnChildStatusValueChangedEvent;
                }
            }
        }

        /// <summary>
        /// Returns whether the status value output is enabled or not
        /// </summary>
        /// <param name="statusValueDescription">Description of the status value property</param>
        /// <returns>true if enabled, false if disabled</returns>
        public bool IsStatusValueOutputEnabled(StatusValueDescription statusValueDescription)
        {
            // This reads without the lock; a missing entry means disabled, which is the default
            // state.
            if (_outputEnabled.TryGetValue(statusValueDescription, out _))
                return _outputEnabled[statusValueDescription];
            return false;
        }

        /// <summary>
        /// Status property update function. Will be called by the property, this mixin is trying to update. Must be called in the setter.
        /// </summary>
        /// <param name="value">New value of the property</param>
        /// <param name="propertyName">The property to update</param>
        protected virtual void OnStatusValuePropertyChanged(object value, [CallerMemberName] string propertyName = null)
        {
            // Null values are dropped, so a status value cannot be reset to null through a
            // property setter.
            if (propertyName == null || value == null)
                return;

            _statusValueProperties.TryGetValue(propertyName, out StatusValueDescription svd);
            // Property notifications are always sent synchronously.
            if (svd != null)
                SetStatusValue(svd, value, true);
        }

        /// <summary>
        /// The original child is passed on as the source, so listeners higher in the tree see the
        /// component where the value came from.
        /// </summary>
        private void OnChildStatusValueChangedEvent(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            InvokeStatusValueChanged(statusValueProvidingComposable, statusValue, synchronousNotification);
        }

        private void InvokeStatusValueChanged(StatusValueProvidingComposable statusValueProvidingComposable, StatusValue statusValue, bool synchronousNotification)
        {
            try
            {
                StatusValueChangedEvent?.Invoke(statusValueProvidingComposable, statusValue, synchronousNotification);
            }
            catch (Exception ex)
            {
                // Handler exceptions are logged and swallowed so that a failing listener cannot
                // break a setter; any remaining handlers of that invocation are skipped.
                Logger.Error(Name, "Error while invoking status value changed event for " + statusValue.Description.Name + ": " + ex.GetWellFormatedExceptionTree());
            }
        }


        /// <summary>
        /// Notifies about new status values
        /// </summary>
        public event StatusValueChanged StatusValueChangedEvent;
    }
}
