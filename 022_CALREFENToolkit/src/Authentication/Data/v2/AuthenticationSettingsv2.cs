using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Authentication.Data.v2
{
    [XmlRoot("AuthenticationSettings")]
    public class AuthenticationSettings
    {
        public AuthenticationSettings()
        {
        }

        /// <summary>
        /// Gets or sets whether the automatic login is enabled by default.
        /// </summary>
        [XmlAttribute("DefaultIsAutomaticLoginEnabled")]
        public bool DefaultIsAutomaticLoginEnabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the user used for automatic login by default.
        /// </summary>
        [XmlAttribute("DefaultUserForAutomaticLogin")]
        public string DefaultUserForAutomaticLogin { get; set; }


        /// <summary>
        /// Gets or sets a collection of all users and their credentials.
        /// </summary>
        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserAccountToken> UserAccounts { get; set; } = new List<UserAccountToken>();


        /// <summary>
        /// Gets or sets a collection of user actions.
        /// </summary>
        [XmlArray("Actions")]
        [XmlArrayItem("Actions")]
        public List<UserActionToken> UserActions { get; set; } = new List<UserActionToken>();
    }

    public static class LoginSettingsManager
    {
        public const string LoginSettingsFilename = "LoginSettings.xml";
        private const int MaxNumberPerServiceOfSettings = 100;
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(List<PerServiceLoginSettings>));
        private static List<PerServiceLoginSettings> _settings = new List<PerServiceLoginSettings>();


        public static PerServiceLoginSettings LoadOrCreate(string serviceId, IDirectoryRepository repository, IAuthenticationService authenticationService)
        {
            try
            {
                if (repository.ExistsFile(LoginSettingsFilename))
                {
                    using (var stream = repository.Read(LoginSettingsFilename))
                    {
                        _settings = (List<PerServiceLoginSettings>)Serializer.ReadObject(stream);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            var serviceLoginSettings = _settings.FirstOrDefault(x => x.ServiceId == serviceId);
            if (serviceLoginSettings == null)
            {
                serviceLoginSettings = new PerServiceLoginSettings();
                serviceLoginSettings.ServiceId = serviceId;
                serviceLoginSettings.AutoLoginEnabled = authenticationService.GetDefaultIsAutomaticLoginEnabled();
                serviceLoginSettings.LastUserLoggedIn = authenticationService.GetDefaultUserForAutomaticLogin();
            }

            return serviceLoginSettings;
        }

        public static void Save(PerServiceLoginSettings settings, IDirectoryRepository repository)
        {
            var serviceLoginSettings = _settings.FirstOrDefault(x => x.ServiceId == settings.ServiceId);
            _settings.Remove(serviceLoginSettings);
            _settings.Insert(0, settings);

            if (_settings.Count > MaxNumberPerServiceOfSettings)
            {
                _settings.RemoveAt(_settings.Count - 1);
            }

            try
            {
                using (var writer = repository.Write(LoginSettingsFilename))
                {
                    Serializer.WriteObject(writer, _settings);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.UI.ViewModels.Pages.Login")]
    public class PerServiceLoginSettings
    {
        [DataMember]
        public string ServiceId { get; set; }

        [DataMember]
        public bool AutoLoginEnabled { get; set; } = true;

        [DataMember]
        public string LastUserLoggedIn { get; set; } = string.Empty;

        [DataMember]
        public List<(string userName, string password)> RememberedPasswords { get; set; } = new List<(string userName, string password)>();
    }

    [XmlRoot("UserAccountToken")]
    public class UserAccountToken
    {
        /// <summary>
        /// Gets or sets user name of the account.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the hashed value of the password.
        /// </summary>
        [XmlAttribute("PasswordHash")]
        public string PasswordHash { get; set; }

        /// <summary>
        /// Gets or sets whether this account can remember the password to support 
        /// automated login.
        /// </summary>
        [XmlAttribute("CanEnableRememberPassword")]
        public bool CanEnableRememberPassword { get; set; }

        /// <summary>
        /// Gets or sets whether this account is enabled.
        /// A disabled account cannot be logged in.
        /// </summary>
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether this is account is visible to the user.
        /// </summary>
        [XmlAttribute("IsVisible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to delete this account.
        /// </summary>
        [XmlAttribute("DeleteAllowed")]
        public bool DeleteAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to rename this account.
        /// </summary>
        [XmlAttribute("RenameAllowed")]
        public bool RenameAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to change the passowrd of this account.
        /// </summary>
        [XmlAttribute("PasswordChangeAllowed")]
        public bool PasswordChangeAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to change the enbalement of remembering the password of 
        /// this account.
        /// </summary>
        [XmlAttribute("EnableCanRememberPasswordAllowed")]
        public bool EnableCanRememberPasswordAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to enable/disable this account.
        /// </summary>
        [XmlAttribute("DisableAllowed")]
        public bool DisableAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to change the visibility of this account.
        /// </summary>
        [XmlAttribute("ChangeVisibleAllowed")]
        public bool ChangeVisibleAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether is allowed to set this account as the default for automatic login.
        /// </summary>
        [XmlAttribute("SetAsDefaultForAutomaticLoginAllowed")]
        public bool SetAsDefaultForAutomaticLoginAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether it is allowed to change the availability rights of the actions of 
        /// this account.
        /// </summary>
        [XmlAttribute("ChangeActionsAllowed")]
        public bool ChangeActionsAllowed { get; set; }

        /// <summary>
        /// Gets or sets a collection of actions this account has access to.
        /// </summary>
        [XmlArray("ActionIdentifiers")]
        [XmlArrayItem("ActionIdentifier")]
        public List<Guid> ActionIdentifiers { get; set; } = new List<Guid>();
    }

    [XmlRoot("UserActionToken")]
    public class UserActionToken
    {
        /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the action.
        /// </summary>
        [XmlAttribute("UniqueID")]
        public Guid UniqueID { get; set; }
    }
}
