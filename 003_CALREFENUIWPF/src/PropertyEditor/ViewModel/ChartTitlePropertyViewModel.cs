/*
 * Edits a ChartTitle value, made of a mode plus custom text. A change from the mode selector or
 * from CustomTitle builds a new ChartTitle and stores it as Value. OnUpdate copies the stored
 * title back into the text field and the selector and sets IsCustomMode.
 */
using System;

using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class ChartTitlePropertyViewModel : MultiModePropertyViewModel<ChartTitleMode>
	{
		public ChartTitle ChartTitle
		{
			get => (ChartTitle)Value;
			set => Value = value;
		}

		private string _customTitle = default!;

		public string CustomTitle
		{
			get => _customTitle; set
			{
				if (value == _customTitle)
					return;

				_customTitle = value;
				OnPropertyChanged(nameof(CustomTitle));

				// The whole value is replaced with the current mode and new text. If no mode is
				// selected, default(ChartTitleMode) is used.
				ChartTitle = new ChartTitle(Mode.SelectedValue ?? default, CustomTitle);
			}
		}

		private bool _isCustomMode;

		public bool IsCustomMode
		{
			get => _isCustomMode; set
			{
				if (value == _isCustomMode)
					return;

				_isCustomMode = value;
				OnPropertyChanged(nameof(IsCustomMode));
			}
		}

		public ChartTitlePropertyViewModel(IProperty model)
			: base(model, shouldReacSubModelChanges: true)
		{
			InitMode(ChartTitle.ChartTitleMode);
			SetModeDetails<ChartTitlePropertyViewModel>(ChartTitleMode.Custom, new ChartTitleModeCustomDetailsViewModel());
		}

		protected override void OnModeSelectedValueChanged(object sender, EventArgs e)
		{
			ChartTitle = new ChartTitle(Mode.SelectedValue ?? default, CustomTitle);
		}

		protected override void OnUpdate()
		{
			// Writes the field directly rather than through the setter, so loading the text does
			// not build and store a new ChartTitle.
			if (_customTitle != ChartTitle.CustomTitle)
			{
				_customTitle = ChartTitle.CustomTitle;
				OnPropertyChanged(nameof(CustomTitle));
			}

			Mode.SelectedValue = ChartTitle.ChartTitleMode;
			// IsCustomMode is recomputed on every update.
			IsCustomMode = ChartTitle.ChartTitleMode == ChartTitleMode.Custom;
		}

		protected override void OnValueChanged()
		{
			OnPropertyChanged(nameof(ChartTitle));
		}
	}
}
