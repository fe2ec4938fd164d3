/*
 * Names the collection type of TestCase that TestCaseListViewModel maps into rows.
 */
using CALREFEN.Common.Data;
using Tool.TestCenter.TestCases;

namespace Tool.TestCenter.ViewModel.TestCaseList
{
  public class TestCaseCollection : ComponentCollection<TestCase>
  {
     
  }
}
