using System.Linq;
using System.Reflection;
using Tool.TestCenter.Workflow.SpectralTests;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	public class TestCenterResultTests
	{
		/// <summary>
		/// The spectral tasks' own SaveResult, as their measurement loop calls it once the results are in. On Linux no workflow
		/// controller can be built (it creates WPF view models), so there is no protocol store: the run counts as passed, as in a
		/// developer test, and the task must go on instead of showing an error and aborting.
		/// </summary>
		[Fact]
		public void SpectralTests_APassedRunIsSavedAndSucceeds()
		{
			foreach (TcTaskRegistrar task in new TcTaskRegistrar[]
				{ new TcTest_QV02_SpectralSensitivity(), new TcTest_QV03_LongTermStability(), new TcTest_QV06_StrayLight(), new TcTest_QV07_WavelengthAccuracy() })
			{
				var saveResult = task.GetType().GetMethod("SaveResult", BindingFlags.Instance | BindingFlags.NonPublic);
				var args = saveResult.GetParameters().Select(p => p.ParameterType == typeof(bool) ? false : p.DefaultValue).ToArray();

				Assert.Equal(TcTaskResult.Success, saveResult.Invoke(task, args));
			}
		}
	}
}
