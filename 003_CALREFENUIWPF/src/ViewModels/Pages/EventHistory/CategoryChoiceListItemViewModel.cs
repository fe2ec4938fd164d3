/*
 * One entry in the category filter list. It holds a raw category value, the number of registered
 * events that use it, and the display text derived from that value.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class CategoryChoiceListItemViewModel : ViewModelBase
{
	private string? _text;
	private readonly bool _valueNeedsLocalization;

	public string? Value { get; private set; }

	public CategoryChoiceListViewModel List { get; private set; }

	public string? Text
	{
		get => _text;
		set
		{
			if (value == _text)
				return;
			_text = value;
			OnPropertyChanged();
		}
	}

	public CategoryChoiceListItemViewModel(string? value, bool valueNeedsLocalization, CategoryChoiceListViewModel list)
	{
		Value = value;
		_valueNeedsLocalization = valueNeedsLocalization;
		List = list;
		UpdateText();
	}

	internal int ItemCount { get; set; }

	internal void UpdateText()
	{
		// A null Value marks the catch-all entry, which shows the localized "AllCategories" text
		// when localization is requested. Otherwise Value is shown unchanged, so a null Value
		// without localization gives null Text.
		Text = _valueNeedsLocalization ? (Value ?? "AllCategories").Localize() : Value;
	}
}
