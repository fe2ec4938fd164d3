/*
 * Two test types by device number, each with a display text.
 */
using System.ComponentModel;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public enum AteqTestType : uint
{
    [Description("Pressure leak")] Leakage = 1,
    [Description("Relative pressure")] Relative = 3
}
