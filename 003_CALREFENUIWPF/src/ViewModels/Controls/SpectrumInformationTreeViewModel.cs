/*
 * Turns a SpectrumInformation object into a tree of rows by reflection. CreateItems reads an
 * object's public properties in name order and labels each row by property name; CreateItem(name,
 * value) picks the row shape by value type, recursing into CreateItems for nested information
 * objects and into itself for list elements. A property whose value is null or an empty list gives
 * no row.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class SpectrumInformationTreeViewModel : TreeViewModelBase<SpectrumInformationTreeViewModel, SpectrumInformationTreeItemViewModel>
{
	public SpectrumInformationTreeViewModel(SpectrumInformation info)
	{
		// A null info yields an empty tree.
		Items = new UIObservableCollection<SpectrumInformationTreeItemViewModel>(CreateItems(info));
	}

	private IEnumerable<SpectrumInformationTreeItemViewModel> CreateItems(object obj)
	{
		if (obj == null)
		{
			yield break;
		}

		// Sorting by name makes the row order independent of the order in which reflection returns
		// properties.
		foreach (var child in obj.GetType()
		                        .GetProperties()
		                        .OrderBy(x => x.Name)
		                        .Select(property => CreateItem(obj, property))
		                        .Where(x => x != null))
		{
			yield return child;
		}
	}

	private SpectrumInformationTreeItemViewModel CreateItem(object obj, System.Reflection.PropertyInfo property)
	{
		var name = property.Name.LocalizeInvariant();

		return CreateItem(new LazyLocalizationString(name), property.GetValue(obj));
	}

	private SpectrumInformationTreeItemViewModel CreateItem(LazyLocalizationString name, object value)
	{
		// Shows the double extremes as the words double.MinValue and double.MaxValue instead of
		// long numbers; other values pass through unchanged.
		object NicedValue(object val)
		{
			switch (val)
			{
				case double d:
				{
					if (d == double.MinValue)
					{
						return "double.MinValue";
					}

					if (d == double.MaxValue)
					{
						return "double.MaxValue";
					}

					return val;
				}

				default:
				{
					return val;
				}
			}
		}

		switch (value)
		{
			case null:
			{
				return null;
			}

			// Checked before the general IList case; each property becomes a row labeled [1], [2]
			// and so on, and child rows that come back null are left out.
			case List<Property> propertyList:
			{
				if (!propertyList.Any())
				{
					return null;
				}

				return new SpectrumInformationTreeItemViewModel(name, null) {SubItems = new UIObservableCollection<SpectrumInformationTreeItemViewModel>(propertyList.Select((x, i) => CreateItem((LazyLocalizationString) new LocalizableText(false, "[{0}]", new object[] {i + 1}), x)).Where(x => x != null))};
			}

			case IBaseInformation _:
			{
				return new SpectrumInformationTreeItemViewModel(name, null) {SubItems = new UIObservableCollection<SpectrumInformationTreeItemViewModel>(CreateItems(value))};
			}

			case KeyedSpectralStatusFlagCollection keyedStatusFlags:
			{
				if (!keyedStatusFlags.Any())
				{
					return null;
				}

				return new SpectrumInformationTreeItemViewModel(name, null)
				       {
					       SubItems = new UIObservableCollection<SpectrumInformationTreeItemViewModel>(keyedStatusFlags.Select(x => CreateItem((LazyLocalizationString) x.Key.ToLocalizableText(), new LocalizableText(false, "{0}", new object[] {x.Value}))))
				       };
			}

			// Numeric arrays stay on one row with their elements joined by ';', so an int[] of 3
			// and 7 shows as 3;7.
			case uint[] _:
			case uint?[] _:
			case int[] _:
			case double[] _:
			{
				return new SpectrumInformationTreeItemViewModel(name, (LazyLocalizationString) ((System.Collections.IEnumerable) value).OfType<object>().Select(NicedValue).JoinToLocalizableText(";"));
			}

			// A Property holding a non-null string shows as "name : value"; other Property values
			// fall to later cases.
			case Property prop when prop.Type == typeof(string) && prop.Value != null:
			{
				return new SpectrumInformationTreeItemViewModel(name, (LazyLocalizationString) new LocalizableText(false, "{0} : {1}", new object[] {prop.Name, prop.Value}));
			}

			// Null elements are skipped but keep their number, so a list of a, null, b yields rows
			// [1] and [3].
			case System.Collections.IList list:
			{
				if (list.Count == 0)
				{
					return null;
				}

				UIObservableCollection<SpectrumInformationTreeItemViewModel> vms = new();

				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] != null)
					{
						vms.Add(CreateItem((LazyLocalizationString) new LocalizableText(false, "[{0}]", new object[] {i + 1}), list[i]));
					}
				}

				return new SpectrumInformationTreeItemViewModel(name, null) {SubItems = vms};
			}

			default:
			{
				return new SpectrumInformationTreeItemViewModel(name, (LazyLocalizationString) new LocalizableText(false, "{0}", new object[] {NicedValue(value)}));
			}
		}
	}
}
