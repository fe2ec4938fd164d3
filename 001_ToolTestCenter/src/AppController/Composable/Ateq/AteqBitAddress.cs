/*
 * Bit addresses for the device's reset, start and FIFO-reset commands, as 16-bit values.
 */
using System;

namespace Tool.TestCenter.AppController.Composable.Ateq;

public enum AteqBitAddress : UInt16
{
    Reset = 0,
    Start = 1,
    FifoReset = 2
}
