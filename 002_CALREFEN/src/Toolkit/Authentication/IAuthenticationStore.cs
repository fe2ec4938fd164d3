namespace CALREFEN.Toolkit.Authentication
{
    /// <summary>
    /// Defines an interface for a store which is an abstraction for any data source.
    /// </summary>
    /// <typeparam name="TSettings"></typeparam>
    public interface IAuthenticationStore<TSettings> where TSettings : class
    {
        /// <summary>
        /// Save settings.
        /// </summary>
        /// <param name="settings">Settings instance to be saved.</param>
        void Save(TSettings settings);

        /// <summary>
        /// Load settings.
        /// </summary>
        /// <returns>The settings.</returns>
        TSettings Load();

        /// <summary>
        /// Deletes the settings.
        /// </summary>
        void Delete();
    }
}
