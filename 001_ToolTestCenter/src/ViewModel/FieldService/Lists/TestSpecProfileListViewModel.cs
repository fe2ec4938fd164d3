namespace Tool.TestCenter.ViewModel.FieldService.Lists
{
    using CALREFEN.UI.Base;

    /// <summary>
    ///     Represents a TestSpecProfile list
    /// </summary>
    public class TestSpecProfileListViewModel : ListViewModelBase<TestSpecProfileListViewModel, TestSpecProfileListItemViewModel>
    {
    }
}
