/*
 * Mirrors the spectra of each measurement unit in the configuration tree as line graphs in the
 * pane's spectrum chart. Rebuild recreates every graph and binding from each unit's last scan.
 * UpdateForItem only swaps point lists, and falls back to Rebuild when the number of spectra
 * changes. Weak events on the tree's items and on each unit's LastData drive both paths, and a new
 * selected spectrum triggers a highlighting rebuild. Point updates that arrive while updates are
 * disabled are deferred and replayed when updates are enabled again.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.ValueTypes;
using CALREFEN.Units;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels.Result;
using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.ViewModels;

public class SpectraAdapter : IWeakEventListener
{
	/// <summary>
	/// Key is the measurement unit tree item, value is a list containing one line graph per SpectralArgument in the MeasurementUnit.LastData
	/// </summary>
	private readonly Dictionary<MeasurementConfigurationTreeItemViewModel, List<LineGraphViewModel>> _displayed = [];
	private readonly List<PropertyBinding> _bindings = [];

	private class UnselectedColorConverter : IValueConverter
	{
		public static readonly UnselectedColorConverter Instance = new();

		/// <summary>
		/// Fades unselected spectra by cutting alpha to a tenth with integer division, e.g. 255
		/// becomes 25 and 9 becomes 0; Color is a struct, so the source color is untouched.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Color c = (Color)value;
			c.A /= 10;
			return c;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
	}

	/// <summary>
	/// Set when UpdateForItem skipped a point refresh because updates were disabled.
	/// </summary>
	private bool _wasGraphUpdateDelayed;
	private bool _isGraphUpdateEnabled = true;
	public bool IsGraphUpdateEnabled
	{
		get => _isGraphUpdateEnabled;
		set
		{
			if (value == _isGraphUpdateEnabled)
			{
				return;
			}

			_isGraphUpdateEnabled = value;
			// Catches up only on online, enabled unit items; their UpdateForItem refreshes
			// points or rebuilds when the spectrum count changed.
			if (_isGraphUpdateEnabled && _wasGraphUpdateDelayed)
			{
				foreach (MeasurementConfigurationTreeItemViewModel item in _measurementPane.MeasurementConfigurationTree.Items
					.Where(i => i.IsOnline && i.IsEnabled && i.Composable.Composable is IMeasurementUnit).ToArray())
				{
					UpdateForItem(item);
				}
			}
			_wasGraphUpdateDelayed = false;
		}
	}

	PropertyBinding _isGraphUpdateEnabledBinding;
	private readonly MeasurementPaneViewModel _measurementPane;
	private readonly PropertyChangedReactor<MeasurementResultListSpectrumViewModel> _selectedSpectrumChangedReactor;
	public SpectraAdapter(MeasurementPaneViewModel measurementPane)
	{
		_measurementPane = measurementPane;
		// Weak event managers keep the pane's collections from holding this adapter alive; their
		// events arrive in ReceiveWeakEvent.
		CollectionChangedEventManager.AddListener(_measurementPane.MeasurementConfigurationTree.Items, this);
		// Source is the pane's IsSelected and target is IsGraphUpdateEnabled, one-way, so point
		// refreshes are held back while the pane is not selected.
		_isGraphUpdateEnabledBinding = new(measurementPane, nameof(MeasurementPaneViewModel.IsSelected), this, nameof(IsGraphUpdateEnabled), System.Windows.Data.BindingMode.OneWay, null);
		// A selection change only alters which graph is highlighted and on top, so it rebuilds
		// without touching the LastData subscriptions.
		_selectedSpectrumChangedReactor = new(measurementPane.MeasurementResultList,
			nameof(measurementPane.MeasurementResultList.SelectedSpectrum),
			(_, _, _) => 
		{
			Rebuild(false);
		});
		Rebuild();
	}

	/// <summary>
	/// With registerListener true, the old keys' LastData subscriptions are removed and the new
	/// ones are added; false leaves subscriptions as they are.
	/// </summary>
	public void Rebuild(bool registerListener = true)
	{
		// Locking on the pane serializes Rebuild with UpdateForItem; the lock is reentrant, so
		// UpdateForItem can call Rebuild while holding it.
		lock (_measurementPane)
		{
			if (registerListener)
			{
				foreach (MeasurementConfigurationTreeItemViewModel item in _displayed.Keys)
				{
					PropertyChangedEventManager.RemoveListener(item.Composable.AsMeasurementUnit, this, nameof(ObservableMeasurementUnit.LastData));
				}
			}

			// Cleared before the null check, so a pane with no result list or tree keeps no graphs
			// here, while its Graphs property is left as it was.
			_displayed.Clear();
			_bindings.Clear();
			if (_measurementPane.MeasurementResultList == null || _measurementPane.MeasurementConfigurationTree == null)
			{
				return;
			}
			int selectedIndex = -1;
			MeasurementResultListSpectrumViewModel selectedSpectrum = _measurementPane.MeasurementResultList.SelectedSpectrum;
			ObservableCollection<GraphViewModel> graphs = new();

			foreach (MeasurementConfigurationTreeItemViewModel item in _measurementPane.MeasurementConfigurationTree.Items)
			{
				if (item.Composable.Composable is IMeasurementUnit)
				{
					ChannelScan latestScan = item.Composable.AsMeasurementUnit.LastData;
					// A unit with no scan yet still gets an entry with an empty list, so
					// UpdateForItem finds it and rebuilds once data arrives.
					List<ISpectralArgument> spectra = latestScan is null ? [] : [.. latestScan.OfType<SpectralChannelData>().Select(cd => cd.Data)];
					List<LineGraphViewModel> spectralGraphs = [];
					int k = 0;

					// Create a graph for each spectral data argument of the scan
					foreach (ISpectralArgument seg in spectra)
					{
						LineGraphViewModel spectralGraph = new()
						{
							Points = ConvertToSpecPoints(seg),
							ShowItemToolTips = false
						};
						graphs.Add(spectralGraph);
						spectralGraphs.Add(spectralGraph);

						// Add bindings as appropriate
						_bindings.Add(new(item, ("Composable.Name"), spectralGraph, ("Description"), System.Windows.Data.BindingMode.OneWay, null));
						_bindings.Add(new(item, (nameof(MeasurementConfigurationTreeItemViewModel.Color)), spectralGraph, nameof(LineGraphViewModel.StrokeColor),
							System.Windows.Data.BindingMode.OneWay, null));
						_bindings.Add(new(item, (nameof(MeasurementConfigurationTreeItemViewModel.IsDisplayed)), spectralGraph, nameof(LineGraphViewModel.IsVisible),
							System.Windows.Data.BindingMode.OneWay, null));
						if (selectedSpectrum is not null)
						{
							// k counts spectra within this unit to match the selected spectrum's
							// Index, and the selection must refer to this very composable
							// instance.
							if (ReferenceEquals(selectedSpectrum.Composable, item.Composable) && selectedSpectrum.Index == k)
							{
								// This is the selected spectrum, need to remember its graph to move it to the end at the end to make sure its drawn on top
								selectedIndex = graphs.Count -1;
							
								// The selected spectrum keeps its full color
								_bindings.Add(new(item, (nameof(MeasurementConfigurationTreeItemViewModel.Color)), spectralGraph, nameof(LineGraphViewModel.StrokeColor),
									System.Windows.Data.BindingMode.OneWay, null));
							}
							else
							{
								_bindings.Add(new(item, (nameof(MeasurementConfigurationTreeItemViewModel.Color)), spectralGraph, nameof(LineGraphViewModel.StrokeColor),
									System.Windows.Data.BindingMode.OneWay, UnselectedColorConverter.Instance));
							}
						}
						else
						{
							_bindings.Add(new(item, (nameof(MeasurementConfigurationTreeItemViewModel.Color)), spectralGraph, nameof(LineGraphViewModel.StrokeColor),
								System.Windows.Data.BindingMode.OneWay, null));
						}

						k++;
					}
					_displayed.Add(item, spectralGraphs);
					if (registerListener)
					{
						PropertyChangedEventManager.AddListener(item.Composable.AsMeasurementUnit, this, nameof(ObservableMeasurementUnit.LastData));
					}
				}
			}
			// E.g. with graphs a, b, c and b selected, Move(1, 2) gives a, c, b.
			if (selectedIndex >= 0)
			{
				graphs.Move(selectedIndex, graphs.Count - 1);
			}
			_measurementPane.Spectra.Graphs = graphs;
			_wasGraphUpdateDelayed = false;
		}
	}

	public void UpdateForItem(MeasurementConfigurationTreeItemViewModel item)
	{
		lock (_measurementPane)
		{
			List<ISpectralArgument> updatedSpectra = [];
			if (item.Composable.AsMeasurementChannel is not null)
			{
				if (item.Composable.AsMeasurementChannel.LastData is SpectralChannelData csd)
				{
					updatedSpectra.Add(csd.Data);
				}
			}
			else if (item.Composable.AsMeasurementUnit is not null)
			{
				ChannelScan latestScan = item.Composable.AsMeasurementUnit.LastData;
				if (latestScan is not null)
				{
					updatedSpectra.AddRange([.. latestScan.OfType<SpectralChannelData>().Select(cd => cd.Data)]);
				}
			}

			List<LineGraphViewModel> lines = _displayed[item];
			// A different spectrum count means graphs must be added or removed, so a full rebuild
			// runs even while updates are disabled.
			if (updatedSpectra.Count != lines.Count)
			{
				Rebuild(false);
				return;
			}
			if (IsGraphUpdateEnabled)
			{
				for (int i = 0; i < updatedSpectra.Count; i++)
				{
					// Graphs line up with spectra by position because Rebuild created them in the
					// same scan order.
					lines[i].Points = ConvertToSpecPoints(updatedSpectra[i]);
				}
			}
			else
			{
				_wasGraphUpdateDelayed = true;
			}
		}
	}

	#region IWeakEventListener implementation

	/// <summary>
	/// Always reports the event as handled. A collection change rebuilds and re-subscribes. A
	/// LastData change refreshes the tree item whose composable sent it. Other property names are
	/// ignored.
	/// </summary>
	public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
	{
		if (managerType == typeof(CollectionChangedEventManager))
		{
			// items of the measurement configuration tree changed
			Rebuild();
			return true;
		}

		if (managerType == typeof(PropertyChangedEventManager))
		{
			PropertyChangedEventArgs pce = (PropertyChangedEventArgs)e;
			if (pce.PropertyName == nameof(ObservableMeasurementChannel.LastData))
			{
				ObservableComposable composable = sender is ObservableMeasurementChannel ? ((ObservableMeasurementChannel)sender).Composable : ((ObservableMeasurementUnit)sender).Composable;
				UpdateForItem(_measurementPane.MeasurementConfigurationTree.Items.First(i => i.Composable == composable));
			}
			return true;
		}
		return true;
	}

	#endregion

	/// <summary>
	/// Spectrum values use the chart's own conversion. Any other spectral argument is plotted from
	/// its first data row against the sample index, e.g. a row 0.5, 0.7 gives points (0, 0.5) and
	/// (1, 0.7).
	/// </summary>
	private static ObservableCollection<PointViewModel> ConvertToSpecPoints(ISpectralArgument spectralArgument)
	{
		if (spectralArgument is Spectrum spec)
		{
			return SpectrumChartViewModel.ConvertToPoints(spec);
		}

		ObservableCollection<PointViewModel> points = [];
		int i = 0;
		foreach (double y in spectralArgument.Data[0])
		{
			points.Add(new(i, y));
			i++;
		}
		return points;
	}
}
