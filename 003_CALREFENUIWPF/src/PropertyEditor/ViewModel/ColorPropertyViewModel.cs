/*
 * Edits a Color property in which a null Value means the model default is used. Color reads the
 * default while Value is null. OnUpdate marks IsDefault from that null and sets IsOptional for
 * nullable Color types or optional models. Toggling IsDefault either clears Value or stores the
 * colour currently shown.
 */
using System.Windows.Media;

using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class ColorPropertyViewModel : PropertyListExpandableItemViewModel
	{
		#region DefaultColor property

		public Color DefaultColor
		{
			get
			{
				object defaultValue = this.Model.DefaultValue;

				Color defaultColor;

				// A model default that is not a Color yields default(Color).
				if (defaultValue is Color)
				{
					defaultColor = (Color)defaultValue;
				}
				else
					return default(System.Windows.Media.Color);

				return defaultColor;
			}
		}

		#endregion //DefaultColor property

		#region Color property

		public virtual Color Color
		{
			get
			{
				if (this.Model.Type == typeof(System.Windows.Media.Color))
				{
					Color? color = (Color?)this.Value;
					return color == null ? this.DefaultColor : (Color)color;
				}

				Color? color2 = (Color?)this.Value;
				return color2 == null ? this.DefaultColor : (Color)color2;
			}
			set
			{
				// While on the default, choosing the same colour as the default leaves Value null.
				if (this.IsDefault && value == this.DefaultColor)
					return;

				if (this.Model.Type == typeof(System.Windows.Media.Color))
					this.Value = value;
				else
					this.Value = value;
			}
		}

		#endregion //Color property

		#region IsOptional property

		private bool _isOptional;

		public bool IsOptional
		{
			get { return _isOptional; }
			set
			{
				if (value == _isOptional)
					return;

				_isOptional = value;
				OnPropertyChanged("IsOptional");
			}
		}

		#endregion //IsOptional property

		public override object ValueAsShortText => this.Color.ToString();

		public ColorPropertyViewModel(IProperty model)
			: base(model)
		{
		}

		protected override void OnIsDefaultChanged()
		{
			// Turning the default off stores the colour currently shown, which is the default
			// itself, as an explicit value.
			this.Value = this.IsDefault ? null : this.Color;
		}

		protected override void OnUpdate()
		{
			this.IsOptional = this.Model.Type == typeof(System.Windows.Media.Color?) || this.Model.IsOptional;

			// A null Value is what marks the property as default.
			this.IsDefault = this.Value == null;
		}

		protected override void OnValueChanged()
		{
			this.OnPropertyChanged("Color");
		}
	}
}
