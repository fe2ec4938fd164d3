/*
 * Pairs a titled list of reference spectra with a chart that shows whichever entries are selected.
 * Each item subscribes to its list's selection change, collects the selected entries' spectra that
 * are results, and passes them to the chart; a single selection also overrides the chart's
 * information tree. The list holds a back-reference to its item, which calculation entries use to
 * reach the dialog host and to refresh the chart.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Entity;
using CALREFEN.Common.UI;
using CALREFEN.Drawing;
using CALREFEN.Interface;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.CalibrationAlgorithm;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.Math.Calculation.Source;
using CALREFEN.Math.Calculation.ValueObject;
using CALREFEN.Platform.Windows.UserInterface;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Navigation;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Popup;
using CALREFEN.UI.WPF.ViewModels.Result;
using System;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory;

public class CategorizedSpectraListItemViewModel : ListItemViewModelBase<CategorizedSpectraListViewModel, CategorizedSpectraListItemViewModel>
{
	public CategorizedSpectraListItemViewModel(LazyLocalizationString header, ReferenceSpectrumListViewModel spectra, MessageDialogHostViewModel dialogHost, Popup.PopupHostViewModel popupHost)
	{
		this.Header = header;
		this.Spectra = spectra;
		this.DialogHost = dialogHost;
		// Parent is set before subscribing so that entries in the list can call back into this
		// item for its dialog host and selection handler.
		this.Spectra.Parent = this;
		this.Spectra.SelectedItemsChanged += ReferenceSpectra_SelectedItemsChanged;
		// When the user interface runs in-process, the theme is built from only the first three
		// entries; otherwise all entries are used.
		this.SpectrumChart = new SpectrumChartViewModelExt
		{
			AutoTitleEnabled = false,
			ShowSpectrumType = false,
			ShowSpectrumInformation = true,
			PopupHost = popupHost,
			Theme = global::CALREFEN.UI.WPF.Theming.ThemeManager2.CreateIndividualTheme(
				$"{nameof(ResultView.ResultViewItemSpectrumViewModel)}",
				global::CALREFEN.Platform.Windows.Toolkit.Product.ViewItemSettingReflector
				  .GetThemeEntries(typeof(Toolkit.Product.SpectrumViewItemSettings))
				  .Take(Toolkit.UserInterface.IsInProcess ? 3 : int.MaxValue))
		};
	}

	public LazyLocalizationString Header
	{get;}

	public ReferenceSpectrumListViewModel Spectra
	{get;}

	public MessageDialogHostViewModel DialogHost
	{get;}

	public SpectrumChartViewModelExt SpectrumChart
	{get;}

	/// <summary>
	/// Internal so calculation entries can call it with null arguments after recomputing; neither
	/// argument is read here.
	/// </summary>
	internal void ReferenceSpectra_SelectedItemsChanged(object sender, EventArgs e)
	{
		var selectedSpectra = this.Spectra.SelectedItems.ToList();

		var spectrumResults = selectedSpectra
		  .Select(x => x.Spectrum)
		  .OfType<IResult>()
		  .ToList();

		// An empty selection gives the chart null rather than an empty list.
		this.SpectrumChart.CurrentSpectraSource = spectrumResults.Any() ? spectrumResults : null;

		// The information tree is overridden only for exactly one selected entry; zero or several
		// clear the override.
		this.SpectrumChart.OverrideSpectrumInformationTree = selectedSpectra.Count is 1 ? selectedSpectra[0].Info : null;
	}
}

public class CategorizedSpectraListViewModel : ListViewModelBase<CategorizedSpectraListViewModel, CategorizedSpectraListItemViewModel>
{
	public CategorizedSpectraListViewModel()
	{
	}
}
