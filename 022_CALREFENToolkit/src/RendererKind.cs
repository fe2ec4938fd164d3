namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Software is declared first, so it is the default value zero.
    /// </summary>
    public enum RendererKind
    {
        Software,
        Hardware
    }
}
