using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Authentication.Data.v2
{
    /// <summary>
    ///     A manager for per service login settings.
    /// </summary>
    public static class LoginSettingsManager
    {
        /// <summary>
        ///     The filename for the serialized login settings.
        /// </summary>
        public const string LoginSettingsFilename = "LoginSettings.xml";

        /// <summary>
        ///     Maximum number of login setings per CALREFEN service
        /// </summary>
        private const int MaxNumberPerServiceOfSettings = 100;

        /// <summary>
        ///     Data Contract Serializer for PerServiceLoginSettings objects
        /// </summary>
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(List<PerServiceLoginSettings>));

        /// <summary>
        /// One list is shared by all services and written whole by Save. It holds the last loaded
        /// file contents plus any entries saved since.
        /// </summary>
        private static List<PerServiceLoginSettings> _settings = new List<PerServiceLoginSettings>();

        /// <summary>
        ///     Loads or creates the login settings of a service.
        /// </summary>
        /// <param name="serviceId">The service identifier.</param>
        /// <param name="repository">The section directory repository.</param>
        /// <param name="authenticationService">Authentication service providing the default login settings</param>
        /// <returns>The load login setings information.</returns>
        public static PerServiceLoginSettings LoadOrCreate(string serviceId, IDirectoryRepository repository, IAuthenticationService authenticationService)
        {
            // try to load existing login settings
            try
            {
                // With no file present, the list from earlier calls is kept unchanged.
                if (repository.ExistsFile(LoginSettingsFilename))
                {
                    using (var stream = repository.Read(LoginSettingsFilename))
                    {
                        // A successful read replaces the whole cached list with the file contents.
                        _settings = (List<PerServiceLoginSettings>)Serializer.ReadObject(stream);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A read or parse failure is only logged, and lookup continues on the previously
                // cached list.
                Logger.Error(ex);
            }

            var result = _settings.FirstOrDefault(x => x.ServiceId == serviceId);
            if (result == null)
            {
                // A new default entry is not added to the list; it is stored only when Save is
                // called with it.
                result = new PerServiceLoginSettings();
                result.ServiceId = serviceId;
                result.AutoLoginEnabled = authenticationService.GetDefaultIsAutomaticLoginEnabled();
                result.LastUserLoggedIn = authenticationService.GetDefaultUserForAutomaticLogin();
            }
            return result;
        }

        /// <summary>
        ///     Saves the specified settings
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="repository">The section directory repository.</param>
        public static void Save(PerServiceLoginSettings settings, IDirectoryRepository repository)
        {
            // Do not use native xml serializer for "long" text snippets marked with DataContract
            // Serialization, that way it handles null-ed lines in a special way resulting in asymmetric
            // deserialization dataflow
            var existing = _settings.FirstOrDefault(x => x.ServiceId == settings.ServiceId);
            // Remove ignores a missing (null) entry. Reinserting at index 0 keeps the list ordered
            // by most recent save.
            _settings.Remove(existing);
            _settings.Insert(0, settings);
            // Each call adds one entry at most, so dropping the last item keeps the list within
            // 100, evicting the service saved least recently.
            if (_settings.Count > MaxNumberPerServiceOfSettings)
            {
                _settings.RemoveAt(_settings.Count - 1);
            }
            try
            {
                using (var stream = repository.Write(LoginSettingsFilename))
                {
                    Serializer.WriteObject(stream, _settings);
                }
            }

            catch (System.Exception ex)
            {
                // A write failure is only logged; the in-memory list keeps the change, and a later
                // Save writes it again.
                Logger.Error(ex);
            }
        }
    }
}
