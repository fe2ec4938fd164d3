/*
 * Builds a composable, optionally with a given unique id.
 */
using System;

namespace CALREFEN.Composables
{
    public interface IComposableBuilder
    {
        IComposable Build();
        IComposable Build(Guid uniqueID);
    }
}
