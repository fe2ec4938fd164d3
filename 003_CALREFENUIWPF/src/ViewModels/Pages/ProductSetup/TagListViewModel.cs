/*
 * Builds the tag filter list for a set of tagged items and filters those items by free text and by
 * selected tags. Update collects tag counts and sorts the tags by a supplied order; every change
 * to SearchText or the tag selection reruns Filter, which sets IsVisible on each item and recounts
 * the tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels.Filter;

#nullable enable

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup {
	public class TagListViewModel : ListViewModelBase<TagListViewModel, TagListItemViewModel>, ILocalizableViewModel {
		private string? _searchText;

		public string? SearchText {
			get => _searchText;
			set {
				if (value == _searchText) return;
				_searchText = value;
				OnPropertyChanged(nameof(SearchText));
				Filter();
			}
		}

		private List<ITaggedItem> _taggedItems = new List<ITaggedItem>();
		private List<string> _tagOrder = new List<string>();
		/// <summary>
		/// Format string turning a tag into its localization key; the default "{0}" uses the tag
		/// itself.
		/// </summary>
		private readonly string _tagBabelKeyFormat;

		public TagListViewModel(string tagBabelKeyFormat = "{0}") {
			_tagBabelKeyFormat = tagBabelKeyFormat;
		}

		public void Update(IEnumerable<ITaggedItem> taggedItems, List<string> tagOrder) {
			_taggedItems = taggedItems.ToList();
			_tagOrder = tagOrder;
			// Group all tags of the items
			var tagGroups = _taggedItems
				.SelectMany(x => x.Tags)
				.ToLookup(x => x)
				.ToList();
			// Drop all tags if every tag appears in all items
			if (tagGroups.All(x => x.Count() == _taggedItems.Count))
				tagGroups = new List<IGrouping<string, string>>();
			Items = new UIObservableCollection<TagListItemViewModel>(tagGroups
				.Select(x => new TagListItemViewModel(x.Key, string.Format(_tagBabelKeyFormat, x.Key).ToLocalizableText(), x.Count())));
			Localize();
		}

		public void Localize() {
			// Tags missing from the order get int.MaxValue and sort after all ordered tags.
			Items?.SortWithoutReset(i => _tagOrder.Contains(i.Tag) ? _tagOrder.IndexOf(i.Tag) : int.MaxValue);
			if (!string.IsNullOrEmpty(SearchText))
				Filter();
		}

		protected override void OnSelectedItemsChanged() {
			Filter();
		}

		private void Filter() {
			var selectedTags = SelectedItems.Select(x => x.Tag).ToList();

			// First, filter items by their searchable text
			List<ITaggedItem> firstFilteredList;
			// Upper-casing both sides with the invariant culture makes the search
			// case-insensitive.
			string? upperCaseSearchText = SearchText?.ToUpperInvariant();
			if (!string.IsNullOrEmpty(upperCaseSearchText)) {
				firstFilteredList = _taggedItems
					.Where(x => x.SearchableText
						.Any(y => y.ToUpperInvariant().Contains(upperCaseSearchText)))
					.ToList();
			}
			else
				firstFilteredList = _taggedItems;

			// Then, filter items by their tags
			var filteredSet = new HashSet<ITaggedItem>(firstFilteredList
				.Where(x => !selectedTags.Any() || selectedTags.All(tag => x.Tags.Contains(tag))));

			// Mark the entire collection as visible or not based on the filtered set
			_taggedItems.ForEach(x => x.IsVisible = filteredSet.Contains(x));

			// Finally, update the counts of the tags
			var collectionSetTags = firstFilteredList.SelectMany(x => x.Tags).ToLookup(x => x);
			foreach (var tag in Items!)
				tag.Count = collectionSetTags.Contains(tag.Tag) ? collectionSetTags[tag.Tag].Count() : 0;
		}
	}
}
