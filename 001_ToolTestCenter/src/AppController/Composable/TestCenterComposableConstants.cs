/*
 * Holds the name string of the test center application controller.
 */
namespace Tool.TestCenter.AppController.Composable;

public static class TestCenterComposableConstants
{
    public const string TestCenterApplicationControllerName = "TestCenter Application Controller";
}
