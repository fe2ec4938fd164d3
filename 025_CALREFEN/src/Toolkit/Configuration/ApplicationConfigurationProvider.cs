/*
 * Gathers and distributes the configuration of an application controller and its component tree.
 * Reading collects the controller's own section and adds one section for each configurable
 * descendant as flat children of it. Writing applies the root section to the controller, walks the
 * nested sections and hands each one to the component whose UniqueID equals the section's
 * SourceID, then fires an ApplicationConfigurationChanged event. Saving only fires a
 * SaveSystemConfiguration event for other code to handle. All three public operations take the
 * same per-instance lock, so on one instance a read, write or save never overlaps another.
 */
namespace CALREFEN.Toolkit.Configuration
{
#region Usings

    using CALREFEN.Common;
    using CALREFEN.Common.Logging;
    using CALREFEN.Toolkit;
    using System;
    using System.Linq;

#endregion

    internal class ApplicationConfigurationProvider : IApplicationConfigurationProvider
    {
        protected IApplicationController ApplicationController;
        /// <summary>
        /// Resolved from the ServiceLocator on every access rather than stored.
        /// </summary>
        public static IEventManager EventManager { get { return ServiceLocator.Get<IEventManager>(); } }

        public ApplicationConfigurationProvider(IApplicationController applicationController)
        {
            if (applicationController == null)
                throw new ArgumentNullException("applicationController");
            ApplicationController = applicationController;
        }

        private readonly object _syncRoot = new object();

        public ConfigurationSection GetApplicationConfiguration()
        {
            lock (_syncRoot)
            {
                var configurable = (ApplicationController as CALREFEN.Composables.IComposable);

                // A null root section ends the read at once, and the children are then never
                // queried.
                var applicationConfigurationSection = ((IConfigurable)ApplicationController).GetConfigurationProperties();
                if (applicationConfigurationSection == null)
                    return null;
                // GetAllChildComponents is used here, so sections of descendants at any depth land
                // directly under the root section rather than nested.
                foreach (var configurableItem in configurable.GetAllChildComponents().OfType<IConfigurable>())
                {
                    try
                    {
                        var configurationSection = configurableItem.GetConfigurationProperties();
                        // A child whose section name equals the root's name is left out. A child
                        // that throws is logged and skipped, so the remaining children still
                        // contribute.
                        if (configurationSection != null && configurationSection.SectionName != applicationConfigurationSection.SectionName)
                            applicationConfigurationSection.ConfigurationSections.Add(configurationSection);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(string.Format("Could not get configuration properties for {0}: {1}", configurableItem, ex.Message));
                    }
                }
                return applicationConfigurationSection;
            }
        }

        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            lock (_syncRoot)
            {
                var configurable = (IConfigurable)ApplicationController;

                // The controller receives the whole configuration first; the nested sections are
                // then applied one by one.
                configurable.SetConfigurationProperties(configuration);
                SetConfigurationSections(configurable, configuration.ConfigurationSections);

                EventManager.Fire("topic://ApplicationController/ApplicationConfigurationChanged", this, new ApplicationConfigurationChangedEventArgs(configuration));
            }
        }

        /// <summary>
        /// Recurses depth first through the section tree. Every section, however deeply nested, is
        /// matched against the component tree starting from the root. A section with no matching
        /// component is skipped, but its own nested sections are still processed.
        /// </summary>
        private static void SetConfigurationSections(IConfigurable configurable, System.Collections.Generic.IEnumerable<ConfigurationSection> configurations)
        {
            foreach (var configurationSection in configurations)
            {
                var currentConfigurable = GetConfigurableBySection(configurable, configurationSection);
                if (currentConfigurable != null)
                    currentConfigurable.SetConfigurationProperties(configurationSection);
                SetConfigurationSections(configurable, configurationSection.ConfigurationSections);
            }
        }

        /// <summary>
        /// Depth-first search: returns the given component if its UniqueID equals the section's
        /// SourceID. Otherwise it returns the first matching direct child, then the first match
        /// found below each child in turn, or null if nothing matches.
        /// </summary>
        private static IConfigurable GetConfigurableBySection(IConfigurable configurable, ConfigurationSection configurationSection)
        {
            if (ConfigMatchesConfigurable(configurable, configurationSection))
                return configurable;
            var children = ((CALREFEN.Composables.IComposable)configurable).GetChildComponents().OfType<IConfigurable>().Select(configurableChild => (configurableChild as IConfigurable));
            var currentConfigurable = children.Where(child => ConfigMatchesConfigurable(child, configurationSection)).FirstOrDefault();
            if (currentConfigurable == null)
            {
                //not a direct child but maybe further down below the tree
                foreach (var child in children)
                {
                    var childhasCorrectConfigurable = GetConfigurableBySection(child, configurationSection);
                    if (childhasCorrectConfigurable != null)
                        return childhasCorrectConfigurable;
                }
            }
            return currentConfigurable;
        }

        private static bool ConfigMatchesConfigurable(IConfigurable configurable, ConfigurationSection configurationSection)
        {
            // Components and sections are matched by value with Equals, not by reference.
            return (configurable as CALREFEN.Composables.IComposable).UniqueID.Equals(configurationSection.SourceID);
        }

        public void SaveApplicationConfiguration()
        {
            lock (_syncRoot)
            {
                ServiceLocator.Get<IEventManager>().Fire("topic://ApplicationController/SaveSystemConfiguration", this, System.EventArgs.Empty);
            }
        }
    }
}
