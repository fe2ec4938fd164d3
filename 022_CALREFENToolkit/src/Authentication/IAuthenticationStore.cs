/*
 * Loads, saves and deletes one persisted settings object of reference type TSettings.
 */
namespace CALREFEN.Toolkit.Authentication
{
    public interface IAuthenticationStore<TSettings>
        where TSettings : class
    {
        TSettings Load();
        void Save(TSettings settings);
        void Delete();
    }
}
