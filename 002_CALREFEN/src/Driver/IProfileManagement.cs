/*
 * Lists, activates, resets and deletes named profiles by name. It can also add one from a
 * template, which returns a spectrometer device.
 */
namespace CALREFEN.Driver
{
    public interface IProfileManagement
    {
        string[] GetAvailableProfiles();
        string GetActiveProfile();
        void SetActiveProfile(string profileName);
        void ResetProfile(string profileName);
        void DeleteProfile(string profileName);

        string[] GetProfileTemplates();
        ISpectrometerDevice AddProfileTemplate(string profileTemplateName);
    }
}
