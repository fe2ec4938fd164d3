/*
 * Edits an ExpectedMeasurementPoints value as a mode plus a count, where the Count mode has its
 * own details view model. Changing either the count or the selected mode builds a new value from
 * both. OnUpdate copies the stored value back into Count and Mode with that rebuild switched off.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class ExpectedMeasurementPointsPropertyViewModel : MultiModePropertyViewModel<ExpectedMeasurementPointsMode>
	{
		#region Constructors
		
		public ExpectedMeasurementPointsPropertyViewModel(IProperty model) : base(model, true)
		{
			InitMode(ExpectedMeasurementPoints.Mode);
			this.SetModeDetails(ExpectedMeasurementPointsMode.Count,
				new ExpectedMeasurementPointsModeCountDetailsViewModel());
		}

		#endregion
		
		#region Properties
		
		public ExpectedMeasurementPoints ExpectedMeasurementPoints
		{
			get => (ExpectedMeasurementPoints) Value!;
			set => Value = value;
		}

		private bool _inOnUpdate;
		
		private void UpdateExpectedMeasurementPoints()
		{
			if (_inOnUpdate)
				return;
			// With no mode selected, the enum's default value is used.
			ExpectedMeasurementPoints = new ExpectedMeasurementPoints(Mode.SelectedValue.GetValueOrDefault(), _count);
		}

		private int _count;
		public int Count
		{
			get => _count;
			set
			{
				if (value == _count)
					return;
				_count = value;
				OnPropertyChanged(nameof(Count));
				UpdateExpectedMeasurementPoints();
			}
		}
		
		#endregion
		
		#region Events

		protected override void OnModeSelectedValueChanged(object? sender, EventArgs e)
		{
			UpdateExpectedMeasurementPoints();
		}
		
		#endregion

		#region Property

		protected override void OnUpdate()
		{
			// Count is set before Mode, so without this flag the Count setter would store the new
			// count paired with the old mode.
			_inOnUpdate = true;
			Count = ExpectedMeasurementPoints.Count;
			Mode.SelectedValue = ExpectedMeasurementPoints.Mode;
			_inOnUpdate = false;
		}
		
		protected override void OnValueChanged()
		{
			OnPropertyChanged(nameof(ExpectedMeasurementPoints));
		}

		#endregion
	}
}
