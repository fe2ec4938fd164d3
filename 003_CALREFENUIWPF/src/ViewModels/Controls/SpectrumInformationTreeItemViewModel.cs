/*
 * One row of the spectrum information tree: a localized name plus either a localized value or, for
 * group rows, a null value with sub-items.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class SpectrumInformationTreeItemViewModel : TreeItemViewModelBase<SpectrumInformationTreeViewModel, SpectrumInformationTreeItemViewModel>
{
	public SpectrumInformationTreeItemViewModel(LazyLocalizationString name, LazyLocalizationString value)
	{
		Name = name;
		Value = value;
	}

	public LazyLocalizationString Name { get; }

	public LazyLocalizationString Value { get; }
}
