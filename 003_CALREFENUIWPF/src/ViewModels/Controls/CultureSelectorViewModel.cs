/*
 * Holds the selected culture, restores it from and saves it to a settings object found by
 * reflection, and offers the available cultures as a popup list. Choosing an entry goes back
 * through the CurrentCulture setter. The setter hides the popup, saves the culture name, calls
 * CultureUpdateHelper.ChangeTo and then the optional callback. The last constructed instance is
 * exposed statically.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.LocalizationHelper;
using CALREFEN.UI.WPF.Base;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class CultureSelectorViewModel : PopupViewModelBase
{
	private readonly Action<CultureInfo>? _onChangeAction;
	private CultureInfo _currentCulture = default!;
	private readonly ApplicationSettingsBase? _applicationSettings;

	public static CultureSelectorViewModel? Instance { get; private set; }

	public PopupListViewModel<CultureInfo>? Cultures { get; private set; }

	public CultureInfo? CurrentCulture
	{
		get => _currentCulture;
		set
		{
			// The popup is hidden on every assignment, even one that leaves the culture unchanged.
			IsVisible = false;
			if (Equals(value, _currentCulture) || (value?.Equals(_currentCulture) == true))
				return;
			_currentCulture = value!;
			OnPropertyChanged(nameof(CurrentCulture));

			if (_applicationSettings is not null)
			{
				_applicationSettings["Culture"] = _currentCulture?.Name;
				_applicationSettings.Save();
			}

			// Assigning null stores null in the settings but still passes en-US to ChangeTo and
			// the callback.
			var culture = _currentCulture ?? CultureInfo.CreateSpecificCulture("en-US");
			CultureUpdateHelper.ChangeTo(culture);
			_onChangeAction?.Invoke(culture);
		}
	}

	public CultureSelectorViewModel(string? availableCulturesDefiningBabelFileName = null,
		Action<CultureInfo>? onChangeAction = null)
	{
		Instance = this;

		_onChangeAction = onChangeAction;

		var assembly = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly());
		if (_applicationSettings is null)
		{
			// Looks for a type named Settings whose direct base is ApplicationSettingsBase and
			// reads its static Default property; without one, the culture is neither restored nor
			// saved.
			var applicationSettingsType = assembly.GetTypes().FirstOrDefault(x => x.Name == "Settings" && x.BaseType == typeof(ApplicationSettingsBase));
            if (applicationSettingsType is not null)
			{
				_applicationSettings = applicationSettingsType.GetProperty("Default")!.GetValue(null) as ApplicationSettingsBase;
			}
			else
			{
				Logger.Warning("CultureSelector", "No Settings class found ... cannot read or write selected culture.");
			}
        }
        
		// This runs before Cultures exists. The field starts unset, so this first assignment
		// always passes the equality check and therefore saves, changes culture and invokes the
		// callback during construction.
		CurrentCulture = _applicationSettings != null 
			? CultureInfo.CreateSpecificCulture(_applicationSettings["Culture"]?.ToString() ?? "en-US")
			: CultureInfo.CreateSpecificCulture("en-US");

		List<CultureInfo> cultures;

		if (!string.IsNullOrEmpty(availableCulturesDefiningBabelFileName))
        {
            cultures = Babel.Babel.GetCulturesInBabelFile(availableCulturesDefiningBabelFileName!).ToList();
        }
        else
        {
            // Without a file name, only en-US and de-DE are offered.
            cultures = new List<CultureInfo>();
            cultures.Add(CultureInfo.CreateSpecificCulture("en-US"));
            cultures.Add(CultureInfo.CreateSpecificCulture("de-DE"));
        }

        Cultures = new PopupListViewModel<CultureInfo>(cultures, OnCulturesUpdateItem, PopupListSortOrder.LocalizedHeader);
		// No entry is selected if the restored culture is not offered. The handler is attached
		// afterwards, so this selection does not go back into the setter.
		Cultures.SelectedItem = Cultures.Items.FirstOrDefault(x => x.Model.Equals(CurrentCulture));
		Cultures.SelectedItemChanged += OnCulturesSelectedItemChanged;

		CultureUpdateHelper.RegisterBabelRefreshHotkey();
	}

	#region Program flow helpers

	private static void OnCulturesUpdateItem(PopupListItemViewModel<CultureInfo> item)
	{
		item.Header = item.Model.IetfLanguageTag.ToLocalizableText();
	}

	private void OnCulturesSelectedItemChanged(object sender, EventArgs e)
	{
		CurrentCulture = Cultures?.SelectedItem?.Model;
	}

	#endregion
}
