/*
 * Identifies which backend a 2D render surface uses.
 */
namespace Callania.Rendering.Wpf.Base;

public enum RenderSurface2DKind
{
    Gdi = 0x00,
    DirectX10 = 0x01
}
