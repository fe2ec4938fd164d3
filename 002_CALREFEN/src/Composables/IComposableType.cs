/*
 * A composable type description that also gives the .NET Type and creates instances.
 */
using System;
using CALREFEN.Composables.Action;
using CALREFEN.Common.Data;

namespace CALREFEN.Composables
{
    public interface IComposableType : IComposableTypeDescription
    {
        Type Type { get; }
        IComposable Create();
    }
}
