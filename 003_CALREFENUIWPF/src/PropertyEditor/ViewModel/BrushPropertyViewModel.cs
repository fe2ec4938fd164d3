/*
 * Edits a WPF Brush value by splitting it into separately bindable parts: brush type, colour,
 * opacity, gradient points and stops, image layout and stripe colours. Update copies the current
 * brush, or the default when Value is null, into those fields and selectors while _updating is
 * set, so the setters it triggers do not write anything back. Afterwards every field setter, every
 * selector's SelectedValueChanged and every gradient stop change calls UpdateBrush. UpdateBrush
 * builds a fresh brush of the selected type from the fields and assigns it to Brush, which stores
 * it in Value. Both the constructor and OnUpdate run Update.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CALREFEN.Common;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Themes;

using static CALREFEN.Common.Extensions.ObjectExtensions;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class BrushPropertyViewModel : PropertyListMaximizableItemViewModel
	{
		private Color _color = Colors.Black;
		private Uri? _imageUri;
		/// <summary>
		/// With RelativeToBoundingBox units, which the constructor selects, (0,0,1,1) covers the
		/// whole target area, for the viewport as well as the viewbox.
		/// </summary>
		private Rect _viewbox = new Rect(0, 0, 1, 1);
		private Rect _viewport = new Rect(0, 0, 1, 1);
		private double _opacity = 1;
		private Color _proceduralBackgroundColor = Colors.Black;
		private Color _proceduralStripesColor = Colors.DimGray;
		private Point _startPoint;
		/// <summary>
		/// With _startPoint at (0,0), the default linear gradient runs from top to bottom in
		/// relative mapping.
		/// </summary>
		private Point _endPoint = new Point(0, 1);
		private Point _center;
		private Point _origin;
		private double _radiusX = 1;
		private double _radiusY = 1;
		/// <summary>
		/// True only while Update copies a brush into the fields. UpdateBrush returns at once while
		/// it is set, so loading a brush never writes a rebuilt copy back into Value.
		/// </summary>
		private bool _updating;

		/// <summary>
		/// The model's default value when it is a Brush, otherwise null.
		/// </summary>
		public Brush? DefaultBrush => this.Model.DefaultValue is Brush ? (Brush)this.Model.DefaultValue : default;

		/// <summary>
		/// Complete Brush description
		/// </summary>
		public Brush? Brush
		{
			// A null Value means the property shows its default, so reads fall back to
			// DefaultBrush.
			get => this.Value != null ? (Brush)this.Value : this.DefaultBrush;
			set
			{
				// While Value is still null, assigning a brush equal to the default is ignored, so
				// the property stays on its default instead of storing a copy.
				if (this.Value == null && Equals(value, this.DefaultBrush))
					return;
				else
					this.Value = value;
			}
		}

		public string? BrushText
		{
			// Only solid brushes have a text form, Color.ToString as #AARRGGBB. Every other brush
			// shows "..." and no brush shows null.
			get => this.Brush == null ? null : this.Brush is SolidColorBrush ? ((SolidColorBrush)this.Brush).Color.ToString() : "...";
			set
			{
				// Empty text clears the brush. Other text is parsed with ColorConverter, so named
				// colours and hex strings are both accepted.
				if (string.IsNullOrEmpty(value))
					this.Brush = null;
				else
				{
					var color = ColorConverter.ConvertFromString(value);
					if (color != null)
						if (this.Brush is not SolidColorBrush brush || brush.Color != (Color)color)
							this.Brush = new SolidColorBrush((Color)color) { Opacity = this.Opacity};
				}
				// Raised even when nothing was assigned, so the box shows the formatted colour
				// again. For example, typing "Red" over an existing red brush shows "#FFFF0000".
				this.OnPropertyChanged(nameof(this.BrushText));
			}
		}

		public EnumViewModel<BrushType> BrushType { get; private set; }

		public Color Color
		{
			get => this._color; set
			{
				// Like the other field setters, an unchanged value returns without notifying or
				// rebuilding. A new value is stored, announced, and then pushed into a rebuilt
				// brush.
				if (value == this._color)
					return;

				this._color = value;
				this.OnPropertyChanged(nameof(this.Color));
				this.UpdateBrush();
			}
		}

		public Uri? ImageUri
		{
			get => this._imageUri;
			set
			{
				if (value == this._imageUri)
					return;

				this._imageUri = value;
				this.OnPropertyChanged(nameof(this.ImageUri));
				this.UpdateBrush();
			}
		}

		/// <summary>
		/// Used by UpdateBrush for Image brushes. A missing URI gives null, and any exception while
		/// loading the image also gives null, so the brush gets a null ImageSource instead of
		/// failing.
		/// </summary>
		public BitmapFrame? TryCreateBitmapFrame()
		{
			try
			{
				return this.ImageUri != null ? BitmapFrame.Create(this.ImageUri) : null;
			}
			catch
			{
				return null;
			}
		}

		public EnumViewModel<AlignmentX> AlignmentX { get; private set; }

		public EnumViewModel<AlignmentY> AlignmentY { get; private set; }

		public EnumViewModel<Stretch> Stretch { get; private set; }

		public EnumViewModel<TileMode> TileMode { get; private set; }

		public Rect Viewbox
		{
			get => this._viewbox;
			set
			{
				if (value == this._viewbox)
					return;

				this._viewbox = value;
				this.OnPropertyChanged(nameof(this.Viewbox));
				this.UpdateBrush();
			}
		}

		public EnumViewModel<BrushMappingMode> ViewboxUnits { get; private set; }

		public Rect Viewport
		{
			get => this._viewport;
			set
			{
				if (value == this._viewport)
					return;

				this._viewport = value;
				this.OnPropertyChanged(nameof(this.Viewport));
				this.UpdateBrush();
			}
		}

		public EnumViewModel<BrushMappingMode> ViewportUnits { get; private set; }

		public double Opacity
		{
			get => this._opacity; set
			{
				if (value == this._opacity)
					return;

				// Opacity is copied onto every brush type that UpdateBrush builds.
				this._opacity = value;
				this.OnPropertyChanged(nameof(this.Opacity));
				this.UpdateBrush();
			}
		}

		public Color ProceduralBackgroundColor
		{
			get => this._proceduralBackgroundColor;
			set
			{
				if (value == this._proceduralBackgroundColor)
					return;

				this._proceduralBackgroundColor = value;
				this.OnPropertyChanged(nameof(this.ProceduralBackgroundColor));
				this.UpdateBrush();
			}
		}

		public Color ProceduralStripesColor
		{
			get => this._proceduralStripesColor;
			set
			{
				if (value == this._proceduralStripesColor)
					return;

				this._proceduralStripesColor = value;
				this.OnPropertyChanged(nameof(this.ProceduralStripesColor));
				this.UpdateBrush();
			}
		}

		/// <summary>
		/// Seeded in the constructor. ItemChanged on it rebuilds the brush, so editing a stop
		/// updates Value directly.
		/// </summary>
		public GradientStopListViewModel GradientStops { get; private set; }

		public EnumViewModel<ColorInterpolationMode> ColorInterpolationMode { get; private set; }

		public EnumViewModel<BrushMappingMode> MappingMode { get; private set; }

		public EnumViewModel<GradientSpreadMethod> SpreadMethod { get; private set; }

		public Point StartPoint
		{
			get => this._startPoint; set
			{
				if (value == this._startPoint)
					return;

				this._startPoint = value;
				this.OnPropertyChanged(nameof(this.StartPoint));
				this.UpdateBrush();
			}
		}

		public Point EndPoint
		{
			get => this._endPoint; set
			{
				if (value == this._endPoint)
					return;

				this._endPoint = value;
				this.OnPropertyChanged(nameof(this.EndPoint));
				this.UpdateBrush();
			}
		}

		public Point Center
		{
			get => this._center; set
			{
				if (value == this._center)
					return;

				this._center = value;
				this.OnPropertyChanged(nameof(this.Center));
				this.UpdateBrush();
			}
		}

		public Point Origin
		{
			get => this._origin; set
			{
				if (value == this._origin)
					return;

				this._origin = value;
				this.OnPropertyChanged(nameof(this.Origin));
				this.UpdateBrush();
			}
		}

		/// <summary>
		/// RadiusX and RadiusY are used only when the brush type is RadialGradient.
		/// </summary>
		public double RadiusX
		{
			get => this._radiusX; set
			{
				if (value == this._radiusX)
					return;

				this._radiusX = value;
				this.OnPropertyChanged(nameof(this.RadiusX));
				this.UpdateBrush();
			}
		}

		public double RadiusY
		{
			get => this._radiusY; set
			{
				if (value == this._radiusY)
					return;

				this._radiusY = value;
				this.OnPropertyChanged(nameof(this.RadiusY));
				this.UpdateBrush();
			}
		}

		public RelayCommand SelectImageFileCommand { get; private set; }

		private void SelectImageFile()
		{
		}

		/// <summary>
		/// Each selector gets its starting value before its change handler is attached, so these
		/// initial values do not trigger a rebuild.
		/// </summary>
		public BrushPropertyViewModel(IProperty model)
			: base(model)
		{
			// Only required properties get an explicit list; it leaves out None, so the user
			// cannot clear a required brush through this selector.
			this.BrushType = !this.Model.IsOptional
				? new EnumViewModel<BrushType>(new[]
				{
					PropertyEditor.ViewModel.BrushType.Solid,
					PropertyEditor.ViewModel.BrushType.LinearGradient,
					PropertyEditor.ViewModel.BrushType.RadialGradient,
					PropertyEditor.ViewModel.BrushType.Image,
					PropertyEditor.ViewModel.BrushType.Stripes,
				})
				{
					SelectedValue = PropertyEditor.ViewModel.BrushType.Solid,
				}
				: new EnumViewModel<BrushType>()
				{
					SelectedValue = PropertyEditor.ViewModel.BrushType.Solid,
				};
			// The same pattern follows for every selector: any change in selection rebuilds the
			// whole brush through UpdateBrush.
			this.BrushType.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.AlignmentX = new EnumViewModel<AlignmentX>()
			{
				SelectedValue = System.Windows.Media.AlignmentX.Center,
			};
			this.AlignmentX.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.AlignmentY = new EnumViewModel<AlignmentY>()
			{
				SelectedValue = System.Windows.Media.AlignmentY.Center,
			};
			this.AlignmentY.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.Stretch = new EnumViewModel<Stretch>()
			{
				SelectedValue = System.Windows.Media.Stretch.None,
			};
			this.Stretch.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.TileMode = new EnumViewModel<TileMode>()
			{
				SelectedValue = System.Windows.Media.TileMode.None,
			};
			this.TileMode.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.ViewboxUnits = new EnumViewModel<BrushMappingMode>()
			{
				SelectedValue = System.Windows.Media.BrushMappingMode.RelativeToBoundingBox,
			};
			this.ViewboxUnits.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.ViewportUnits = new EnumViewModel<BrushMappingMode>()
			{
				SelectedValue = System.Windows.Media.BrushMappingMode.RelativeToBoundingBox,
			};
			this.ViewportUnits.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.ColorInterpolationMode = new EnumViewModel<ColorInterpolationMode>()
			{
				SelectedValue = System.Windows.Media.ColorInterpolationMode.SRgbLinearInterpolation,
			};
			this.ColorInterpolationMode.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.MappingMode = new EnumViewModel<BrushMappingMode>()
			{
				SelectedValue = System.Windows.Media.BrushMappingMode.RelativeToBoundingBox,
			};
			this.MappingMode.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.SpreadMethod = new EnumViewModel<GradientSpreadMethod>()
			{
				SelectedValue = System.Windows.Media.GradientSpreadMethod.Pad,
			};
			this.SpreadMethod.SelectedValueChanged += (s, e) => this.UpdateBrush();
			this.GradientStops = new GradientStopListViewModel();
			// Seeds two stops, black at 0 and dim gray at 1, so switching a solid brush to a
			// gradient type starts with a visible gradient.
			this.GradientStops.Update(new GradientStopCollection() { new GradientStop(Colors.Black, 0), new GradientStop(Colors.DimGray, 1) }, this.ColorInterpolationMode.SelectedValue ?? default);
			this.GradientStops.ItemChanged += (s, e) => this.UpdateBrush();
			// Runs last, once every selector and the stop list exist, because Update writes into
			// all of them.
			this.Update();
		}

		protected override void OnUpdate()
		{
			this.Update();
		}

		protected override void OnValueChanged()
		{
			// Brush and BrushText are derived from Value, so both are announced after the base
			// notification.
			base.OnValueChanged();
			this.OnPropertyChanged(nameof(this.Brush));
			this.OnPropertyChanged(nameof(this.BrushText));
		}

		private void Update()
		{
			this._updating = true;
			// A brush equal to the default, or a null Value (Brush then returns the default),
			// counts as default.
			this.IsDefault = Equals(this.Brush, this.DefaultBrush);

			// A null brush can only arise here when the model has no default brush; it maps to the
			// None type.
			if (this.Brush == null)
				this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.None;
			else
			{
				// Opacity is shared by all brush types, so it is read before the type-specific
				// branches.
				this.Opacity = this.Brush.Opacity;

				if (this.Brush is SolidColorBrush solidColorBrush)
				{
					this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.Solid;
					this.Color = solidColorBrush.Color;
				}
				else if (this.Brush is GradientBrush gradientBrush)
				{
					this.ColorInterpolationMode.SelectedValue = gradientBrush.ColorInterpolationMode;
					this.MappingMode.SelectedValue = gradientBrush.MappingMode;
					this.SpreadMethod.SelectedValue = gradientBrush.SpreadMethod;
					// The stop list receives the brush's interpolation mode along with its stops.
					this.GradientStops.Update(gradientBrush.GradientStops, gradientBrush.ColorInterpolationMode);
					if (gradientBrush is LinearGradientBrush linearGradientBrush)
					{
						this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.LinearGradient;
						this.StartPoint = linearGradientBrush.StartPoint;
						this.EndPoint = linearGradientBrush.EndPoint;
					}
					else
					{
						// Any gradient brush that is not linear is treated as radial.
						var radialGradientBrush = (RadialGradientBrush)gradientBrush;
						this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.RadialGradient;
						this.Center = radialGradientBrush.Center;
						this.Origin = radialGradientBrush.GradientOrigin;
						this.RadiusX = radialGradientBrush.RadiusX;
						this.RadiusY = radialGradientBrush.RadiusY;
					}
				}
				else
				{
					// Anything that is neither solid nor gradient must be an ImageBrush here,
					// because the cast throws for any other brush kind.
					var imageBrush = (ImageBrush)this.Brush;

					// Stripes are recognised by their image source type, not by any brush setting,
					// so a stripes brush never loads as an Image brush.
					if (imageBrush.ImageSource is BackgroundStripesBitmap proceduralBitmap)
					{
						this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.Stripes;
						this.ProceduralBackgroundColor = proceduralBitmap.BackgroundColor;
						this.ProceduralStripesColor = proceduralBitmap.StripesColor;
					}
					else
					{
						this.BrushType.SelectedValue = PropertyEditor.ViewModel.BrushType.Image;
						// The URI is rebuilt from the decoder's ToString text. A source that is
						// not a BitmapFrame, or one without a decoder, leaves ImageUri null.
						this.ImageUri = imageBrush.ImageSource is BitmapFrame bitmapFrame && bitmapFrame.Decoder is not null ? new Uri(bitmapFrame.Decoder.ToString()!) : null;
						this.AlignmentX.SelectedValue = imageBrush.AlignmentX;
						this.AlignmentY.SelectedValue = imageBrush.AlignmentY;
						this.Stretch.SelectedValue = imageBrush.Stretch;
						this.TileMode.SelectedValue = imageBrush.TileMode;
						this.Viewbox = imageBrush.Viewbox;
						this.ViewboxUnits.SelectedValue = imageBrush.ViewboxUnits;
						this.Viewport = imageBrush.Viewport;
						this.ViewportUnits.SelectedValue = imageBrush.ViewportUnits;
					}
				}
			}

			this._updating = false;
		}

		/// <summary>
		/// Rebuilds the brush from all current fields each time. Fields belonging to other types
		/// are kept, so switching the type back restores their last values.
		/// </summary>
		private void UpdateBrush()
		{
			if (this._updating)
				return;

			// With no selection, default(BrushType) is None, so the brush is cleared.
			switch (this.BrushType.SelectedValue ?? default)
			{
				case PropertyEditor.ViewModel.BrushType.None:
					this.Brush = null;
					break;

				case PropertyEditor.ViewModel.BrushType.Solid:
					this.Brush = new SolidColorBrush(this.Color) { Opacity = this.Opacity };
					break;

				case PropertyEditor.ViewModel.BrushType.LinearGradient:
					{
						// The stops are copied out through ToStopsCollection for each new brush.
						this.Brush = new LinearGradientBrush()
						{
							StartPoint = this.StartPoint,
							EndPoint = this.EndPoint,
							GradientStops = this.GradientStops.ToStopsCollection(),
							ColorInterpolationMode = this.ColorInterpolationMode.SelectedValue ?? default,
							MappingMode = this.MappingMode.SelectedValue ?? default,
							SpreadMethod = this.SpreadMethod.SelectedValue ?? default,
							Opacity = this.Opacity,
						};
					}
					break;

				case PropertyEditor.ViewModel.BrushType.RadialGradient:
					{
						this.Brush = new RadialGradientBrush()
						{
							Center = this.Center,
							GradientOrigin = this.Origin,
							RadiusX = this.RadiusX,
							RadiusY = this.RadiusY,
							GradientStops = this.GradientStops.ToStopsCollection(),
							ColorInterpolationMode = this.ColorInterpolationMode.SelectedValue ?? default,
							MappingMode = this.MappingMode.SelectedValue ?? default,
							SpreadMethod = this.SpreadMethod.SelectedValue ?? default,
							Opacity = this.Opacity,
						};
					}
					break;

				case PropertyEditor.ViewModel.BrushType.Image:
					{
						this.Brush = new ImageBrush()
						{
							ImageSource = this.TryCreateBitmapFrame(),
							AlignmentX = this.AlignmentX.SelectedValue ?? default,
							AlignmentY = this.AlignmentY.SelectedValue ?? default,
							Opacity = this.Opacity,
							Stretch = this.Stretch.SelectedValue ?? default,
							TileMode = this.TileMode.SelectedValue ?? default,
							Viewbox = this.Viewbox,
							ViewboxUnits = this.ViewboxUnits.SelectedValue ?? default,
							Viewport = this.Viewport,
							ViewportUnits = this.ViewportUnits.SelectedValue ?? default,
						};
					}
					break;

				// Stripes ignore the user's layout fields. A 4x4 region of the generated bitmap is
				// drawn into a fixed 4x4 absolute tile, unstretched, and repeated across the area.
				case PropertyEditor.ViewModel.BrushType.Stripes:
					{
						this.Brush = new ImageBrush()
						{
							ImageSource = new BackgroundStripesBitmap()
							{
								BackgroundColor = this.ProceduralBackgroundColor,
								StripesColor = this.ProceduralStripesColor,
							},
							Opacity = this.Opacity,
							Stretch = System.Windows.Media.Stretch.None,
							TileMode = System.Windows.Media.TileMode.Tile,
							Viewbox = new Rect(0, 0, 4, 4),
							ViewboxUnits = BrushMappingMode.Absolute,
							Viewport = new Rect(0, 0, 4, 4),
							ViewportUnits = BrushMappingMode.Absolute,
						};
					}
					break;
			}
		}
	}

	/// <summary>
	/// None is declared first, so default(BrushType) is None, and the "?? default" fallbacks in
	/// UpdateBrush resolve to it.
	/// </summary>
	public enum BrushType
	{
		None,
		Solid,
		LinearGradient,
		RadialGradient,
		Image,
		Stripes,
	}
}
