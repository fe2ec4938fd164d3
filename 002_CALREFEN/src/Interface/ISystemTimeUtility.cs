/*
 * Sets the system clock to the given DateTime through its only method.
 */
using System;

namespace CALREFEN.Interface
{
    public interface ISystemTimeUtility
    {
        void SetTime(DateTime time);
    }
}
