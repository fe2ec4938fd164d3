/*
 * Both tests reach into non-public parts of the result views through reflection. The first builds
 * one resampled ADT trend point from a value flagged both Invalid and Unsafe, then reads back the
 * marker level it reports. The second fills a multi-select result list with one category and two
 * results and rebuilds its split view. It then toggles selection in the category sub-list and
 * counts the subscribers on that sub-list's private selection-event fields. Finally it checks
 * which results ended up selected.
 */
using System;
using System.Linq;
using System.Reflection;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.Result;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using Xunit;

namespace Robotics.Tests
{
	public class UiResultViewFaultTests
	{
		[Fact]
		public void TrendPointBothInvalidAndUnsafe_KeepsTheInvalidMarker()
		{
			// The ADT trend draws each resampled point's level as an invalid or unsafe marker line.
			var assembly = typeof(AdtTrendChartViewModel).Assembly;
			var elementType = assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+Element", true);
			var resampledType = assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+ResampledElement", true);
			// Enum.ToObject picks whichever member of the nested enum has the underlying value 0.
			var typeRef = Enum.ToObject(assembly.GetType("CALREFEN.UI.WPF.ViewModels.Result.AdtTrendData+ResampledElementType", true), 0);

			// Both flags are set at once, so the test decides which marker wins when the two
			// conflict.
			var element = Activator.CreateInstance(elementType, new DoubleTrendElement { Data = 1.0, ResultFlags = ResultFlags.Invalid | ResultFlags.Unsafe });
			// The arguments are positional, and reflection binds them to the nested type's
			// constructor with a matching signature.
			var point = Activator.CreateInstance(resampledType, element, typeRef, false, 0f, 0);
			resampledType.GetMethod("UpdateInvalidOrUnsafeLevel").Invoke(point, new[] { element });

			Assert.Equal("Invalid", resampledType.GetProperty("InvalidOrUnsafeLevel").GetValue(point).ToString());
		}

		[Fact]
		public void SplitViewSelectionChanges_LeaveOneSelectionHandlerPerCategoryList()
		{
			// The cast on null selects the ResultGraph constructor overload. Multiple mode lets
			// both results stay selected at the same time.
			var list = new ResultListViewModel((CALREFEN.Toolkit.Model.ResultGraph)null) { SelectionMode = ListSelectionMode.Multiple };
			list.Items.Add(new ResultListCategoryItemViewModel("Colour"));
			list.Items.Add(new ResultListResultItemViewModel(new ResultDescription(Guid.NewGuid(), "L", "Lab", "Colour")));
			list.Items.Add(new ResultListResultItemViewModel(new ResultDescription(Guid.NewGuid(), "a", "Lab", "Colour")));
			// Rebuilding after the items are added is what produces the per-category sub-lists
			// read on the next line.
			list.RebuildSplitView();
			// Single() fails the test unless exactly one category list was built.
			var category = (SimpleListBoxViewModel)list.CategoriesList.Items.Single().Value;

			// The toggles select L, select a, then deselect L, so only the second result should
			// stay selected.
			category.Items[0].ToggleSelection();
			category.Items[1].ToggleSelection();
			category.Items[0].ToggleSelection();

			// The fields are looked up on the generic base class because GetField with NonPublic
			// does not return private fields declared in a base type. A null field, meaning no
			// subscribers, counts as 0.
			int Handlers(string name) => ((Delegate)typeof(ListViewModelBase<SimpleListBoxViewModel, SimpleListBoxItemViewModel>)
				.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(category))?.GetInvocationList().Length ?? 0;
			Assert.Equal(1, Handlers("SelectedItemsChanged"));
			Assert.Equal(0, Handlers("SelectedItemChanged"));
			Assert.Equal(new[] { false, true }, list.ResultItems.Select(x => x.IsSelected));
		}
	}
}
