using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Callania.Rendering.Wpf;

/// <summary>
/// Prevents 'MS.Internal.MemoryPressure.ProcessAdd: Too much memory pressure' exception in <see cref="BitmapImage"/>.
/// Use only if you have no choice! Do you really need to create so much BitmapImages that would cause GC suppression?
/// </summary>
public static class BitmapImageGcSuppression
{
    /// <summary>
    /// Applies some internal .Net black magic that is allowed only due to 'let it crash ASAP' policy of Microsoft.
    /// </summary>
    public static void Apply()
    {
        // The type and field are looked up by name, so if either is absent the null-conditional
        // calls turn this whole method into a no-op.
        Type? type = typeof(BitmapImage).Assembly.GetType("MS.Internal.MemoryPressure");
        FieldInfo? field = type?.GetField("_totalMemory", BindingFlags.NonPublic | BindingFlags.Static);
        // The static field is written with a null target because it is static. The literal is cast
        // inside unchecked because it does not fit in a signed long.
        field?.SetValue(null, unchecked((long)0xC000000000000000UL));
    }
}
