/*
 * Holds the per-product layout and selection state of the result views as data-contract types that
 * can be serialized. ViewStates is the root and holds a list of ProductViewState entries. Each of
 * those owns window states (each with its own selection), manual-mode settings and one
 * overrun-mode setting. Every type except ViewStates has a Clone method that copies its own lists
 * and clones nested states, so changes to a copy do not reach the original's collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.ResultView;

namespace CALREFEN.UI.ResultView
{
	/// <summary>
	/// Clone builds a copy whose Windows and ManualModeSettings are new lists of cloned items,
	/// whereas SetFrom takes over the other instance's references.
	/// </summary>
	[DataContract]
	public class ProductViewState : ICloneable<ProductViewState>
	{
		[DataMember]
		public Guid ProductId { get; set; }

		[DataMember]
		public List<WindowViewState> Windows { get; set; }

		[DataMember]
		public string? SelectedDataHistory { get; set; }

		[DataMember]
		public List<ManualModeViewState> ManualModeSettings { get; set; }
		[DataMember]
		public OverrunModeViewState? OverrunModeSettings { get; set; }

		/// <summary>
		/// Starts with empty lists and an empty overrun state so a new instance needs no null
		/// checks. The data contract serializer does not run constructors, so Clone still tests for
		/// null.
		/// </summary>
		public ProductViewState()
		{
			Windows = new List<WindowViewState>();
			ManualModeSettings = new List<ManualModeViewState>();
			OverrunModeSettings = new OverrunModeViewState();
		}

		public ProductViewState Clone() => new()
		{
			ProductId = ProductId,
			Windows = Windows != null
				? new List<WindowViewState>(Windows.Select(x => x.Clone()))
				: null,
			SelectedDataHistory = SelectedDataHistory,
			ManualModeSettings = ManualModeSettings != null
				? new List<ManualModeViewState>(ManualModeSettings.Select(x=>x.Clone()))
				: null,
			OverrunModeSettings = OverrunModeSettings?.Clone()
		};

		object ICloneable.Clone() => Clone();

		/// <summary>
		/// Copies references, not contents: afterwards both instances share the same Windows and
		/// ManualModeSettings lists, so changes made through one are seen through the other. Clone
		/// r first to keep them apart.
		/// </summary>
		public void SetFrom(ProductViewState r)
		{
			ProductId = r.ProductId;
			Windows = r.Windows;
			SelectedDataHistory = r.SelectedDataHistory;
			ManualModeSettings = r.ManualModeSettings;
			OverrunModeSettings = r.OverrunModeSettings;
		}
	}

	
	[DataContract]
	public class PerWindowSelectionState : ICloneable<PerWindowSelectionState>
	{
		[DataMember]
		public DateTime? CursorTime { get; set; }
		[DataMember]
		public List<SlimProductDescription> SelectedProducts { get; set; }
		[DataMember]
		public GlobalMeasurementPointId? SelectedMeasurementPoint { get; set; }
		[DataMember]
		public Guid? SelectedRun { get; set; }

		public PerWindowSelectionState()
		{
			SelectedProducts = new List<SlimProductDescription>();
		}

		/// <summary>
		/// The new SelectedProducts list holds the same SlimProductDescription objects as the
		/// original; only the list itself is separate.
		/// </summary>
		public PerWindowSelectionState Clone() => new()
		{
			CursorTime = CursorTime,
			SelectedProducts = SelectedProducts != null
				? new List<SlimProductDescription>(SelectedProducts)
				: null,
			SelectedMeasurementPoint = SelectedMeasurementPoint,
			SelectedRun = SelectedRun,
		};

		object ICloneable.Clone() => Clone();
	}

	[DataContract]
	public class WindowViewState : ICloneable<WindowViewState>
	{
		[DataMember]
		public string? WindowName { get; set; }
		[DataMember]
		public string? SelectedView { get; set; }
		[DataMember]
		public string? SelectedViewWindow { get; set; }
		[DataMember]
		public PerWindowSelectionState SelectionState { get; set; }

		public WindowViewState()
		{
			SelectionState = new PerWindowSelectionState();
		}

		public WindowViewState Clone() => new()
		{
			WindowName = WindowName,
			SelectedView = SelectedView,
			SelectedViewWindow = SelectedViewWindow,
			SelectionState = SelectionState != null ? SelectionState.Clone() : null
		};

		object ICloneable.Clone() => Clone();
	}

	[DataContract]
	public class ManualModeViewState : ICloneable<ManualModeViewState>
	{
		[DataMember]
		public ViewSetting? ViewSetting { get; set; }
		[DataMember]
		public LengthUnit TraverseLengthUnit { get; set; }
		[DataMember]
		public VelocityUnit TraverseSpeedUnit { get; set; }
		[DataMember]
		public List<String>? DeselectedMeasurementUnits { get; set; }
		[DataMember]
		public Guid SelectedSpectralResult { get; set; }

		[DataMember]
		public Guid SelectedTrendResult { get; set; }
		/// <summary>
		/// New instances show traverse lengths in meters and speeds in km/h until a saved state
		/// sets other units.
		/// </summary>
		public ManualModeViewState()
		{
			TraverseLengthUnit = LengthUnit.Meter;
			TraverseSpeedUnit = VelocityUnit.KilometerPerHour;
		}

		/// <summary>
		/// DeselectedMeasurementUnits is copied into a new list, and a null list stays null rather
		/// than becoming empty.
		/// </summary>
		public ManualModeViewState Clone() => new()
		{
			ViewSetting = ViewSetting?.Clone(),
			TraverseLengthUnit = TraverseLengthUnit,
			TraverseSpeedUnit = TraverseSpeedUnit,
			DeselectedMeasurementUnits = DeselectedMeasurementUnits != null
				? new List<string>(DeselectedMeasurementUnits)
				: null,
			SelectedSpectralResult = SelectedSpectralResult,
			SelectedTrendResult = SelectedTrendResult
		};

		object ICloneable.Clone() => Clone();
	}

	/// <summary>
	/// Has no constructor, so both members start as null. Clone keeps a null SelectedUnit null and
	/// clones it otherwise.
	/// </summary>
	[DataContract]
	public class OverrunModeViewState : ICloneable<OverrunModeViewState>
	{
		[DataMember]
		public TimeRangeSelectorViewItemSearchPopupEntryData? SelectedUnit { get; set; }
		[DataMember]
		public string? Suffix { get; set; }

		public OverrunModeViewState Clone() => new()
		{
			SelectedUnit = SelectedUnit != null ? SelectedUnit.Clone() : null, 
			Suffix = Suffix
		};

		object ICloneable.Clone() => Clone();
	}

	/// <summary>
	/// Root of the saved state: the selected product plus the list of per-product states.
	/// </summary>
	[DataContract]
	public class ViewStates
	{
		[DataMember]
		public ProductDescription? SelectedProduct { get; set; }
		[DataMember]
		public List<ProductViewState> Items { get; set; }

		public ViewStates()
		{
			Items = new List<ProductViewState>();
		}
	}
}
