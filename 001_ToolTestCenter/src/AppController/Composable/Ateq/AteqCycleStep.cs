/*
 * Test cycle step codes 0 to 7; None is 65535, the largest 16-bit value.
 */
using System;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public enum AteqCycleStep : UInt16
{
    Prefill = 0,
    Predump,
    SealedComponentFill,
    SealedComponentStabilization,
    Fill,
    Stabilization,
    Test,
    Dump,
    None = 65535
}
