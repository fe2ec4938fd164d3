namespace CALREFEN.Composables
{
    /// <summary>
    /// Whether the components of a composable link may be changed by the user.
    /// </summary>
    public enum ComposableLinkChanging
    {
        Changeable = 0,

        NotChangeable = 1
    }
}
