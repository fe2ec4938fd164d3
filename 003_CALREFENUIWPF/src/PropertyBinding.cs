/*
 * Keeps two object properties, each reached by a dotted path, in step without WPF's binding
 * engine. One PropertyChangedReactor watches each path. A change on the source side is converted
 * and written to the target's final property, and a change on the target side is converted back
 * and written to the source, as far as Mode allows. A converter result of UnsetValue or DoNothing
 * skips the write, and the current UI culture stands in when no culture is given.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF
{
	public class PropertyBinding
	{
		private readonly PropertyChangedReactor<object> _sourceReactor;
		private readonly PropertyChangedReactor<object> _targetReactor;

		/// <summary>
		/// A two-way binding between the two paths.
		/// </summary>
		public PropertyBinding(object source, string sourcePath, object target, string targetPath)
			: this(source, sourcePath, target, targetPath, BindingMode.TwoWay)
		{
		}

		public PropertyBinding(object source, string sourcePath, object target, string targetPath, BindingMode mode, IValueConverter converter = null, object converterParameter = null, CultureInfo converterCulture = null)
			: this(source, sourcePath, ThreadedExecutionMode.ExecuteInCurrentThread, target, targetPath, ThreadedExecutionMode.ExecuteInCurrentThread, mode, converter, converterParameter, converterCulture)
		{ }

		public PropertyBinding(object source, string sourcePath, ThreadedExecutionMode updateSourceExecutionMode,
			object target, string targetPath, ThreadedExecutionMode updateTargetExecutionMode, BindingMode mode, IValueConverter converter = null, object converterParameter = null, CultureInfo converterCulture = null)
		{
			// Each handler runs in the execution mode of the side it updates: the source reactor's
			// handler writes the target, so it gets updateTargetExecutionMode, and the target
			// reactor's handler gets updateSourceExecutionMode.
			this._sourceReactor = new PropertyChangedReactor<object>(source, sourcePath, HandleSourceValueChanged, updateTargetExecutionMode);
			this._targetReactor = new PropertyChangedReactor<object>(target, targetPath, HandleTargetValueChanged, updateSourceExecutionMode);

			// Both reactors are created before this check, so a path that cannot be resolved
			// throws ArgumentException before the mode is ever looked at.
			if (mode == BindingMode.Default)
			{
				throw new NotSupportedException("Default-Mode Binding not supported yet.");
			}
			else if (mode == BindingMode.OneTime)
			{
				throw new NotSupportedException("OneTime-Mode Binding not supported yet.");
			}

			this.Mode = mode;
			this.Converter = converter;
			this.ConverterParameter = converterParameter;
			this.ConverterCulture = converterCulture;

			// The initial sync pushes the current value once in the mode's direction, with null as
			// the old value, which the handlers ignore: target to source for OneWayToSource,
			// source to target for OneWay and TwoWay.
			if (this.Mode == BindingMode.OneWayToSource)
			{
				this._targetReactor.CallHandler(null, this._targetReactor.Value);
			}
			else
			{
				this._sourceReactor.CallHandler(null, this._sourceReactor.Value);
			}
		}

		public BindingMode Mode { get; private set; }

		public IValueConverter Converter { get; private set; }

		public Object ConverterParameter { get; private set; }

		public CultureInfo ConverterCulture { get; private set; }

		/// <summary>
		/// Manual source-to-target push that ignores Mode. It does nothing while an object on the
		/// target path is null.
		/// </summary>
		public void UpdateFromSource()
		{
			if (this._targetReactor.ValueSource == null)
				return;

			var value = this._sourceReactor.Value;
			if (this.Converter != null)
			{
				value = this.Converter.Convert(value, this._targetReactor.ValueProperty.PropertyType, this.ConverterParameter, this.ConverterCulture ?? CultureInfo.CurrentUICulture);
			}
			if (value != DependencyProperty.UnsetValue)
			{
				this._targetReactor.ValueProperty.SetValue(this._targetReactor.ValueSource, value, null);
			}
		}

		private void HandleSourceValueChanged(PropertyChangedReactor<object> source, object oldValue, object newValue)
		{
			// A null ValueSource means an intermediate object on the target path is null, so there
			// is no object to write to.
			if ((this._targetReactor.ValueSource == null) || (this.Mode != BindingMode.OneWay && this.Mode != BindingMode.TwoWay))
				return;

			if (this.Converter != null)
			{
				newValue = this.Converter.Convert(newValue, this._targetReactor.ValueProperty.PropertyType, this.ConverterParameter, this.ConverterCulture ?? CultureInfo.CurrentUICulture);
			}
			if (newValue != DependencyProperty.UnsetValue && newValue != Binding.DoNothing)
			{
				this._targetReactor.ValueProperty.SetValue(this._targetReactor.ValueSource, newValue, null);
			}
		}

		private void HandleTargetValueChanged(PropertyChangedReactor<object> target, object oldValue, object newValue)
		{
			// Mirror of the source handler: only OneWayToSource and TwoWay write back, and
			// ConvertBack is asked for the source property's type.
			if ((this._sourceReactor.ValueSource == null) || (this.Mode != BindingMode.OneWayToSource && this.Mode != BindingMode.TwoWay))
				return;

			if (this.Converter != null)
			{
				newValue = this.Converter.ConvertBack(newValue, this._sourceReactor.ValueProperty.PropertyType, this.ConverterParameter, this.ConverterCulture ?? CultureInfo.CurrentUICulture);
			}
			if (newValue != DependencyProperty.UnsetValue && newValue != Binding.DoNothing)
			{
				this._sourceReactor.ValueProperty.SetValue(this._sourceReactor.ValueSource, newValue, null);
			}
		}
	}
}
