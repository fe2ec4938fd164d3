namespace CALREFEN.UI.Base
{
    /// <summary>
    /// View model whose displayed texts are rebuilt by Localize after a language change.
    /// </summary>
    public interface ILocalizableViewModel
    {
        void Localize();
    }
}
