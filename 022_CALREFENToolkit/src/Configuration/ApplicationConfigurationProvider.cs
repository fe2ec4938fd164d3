/*
 * Reads and writes the configuration of a tree of composable components rooted at the application
 * controller, with one lock per instance. A read takes the root's section and adds the section of
 * every configurable child component beneath it. A write hands the whole tree to the root. It then
 * walks the nested sections recursively, finds the component whose UniqueID equals each section's
 * SourceID, applies that section to it, and fires a change event. Saving only fires an event topic
 * for subscribers to act on.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Configuration
{
    // Abfragen und setzen der Konfigurationseigenschaften der Toolkit-Komponenten
    internal class ApplicationConfigurationProvider : IApplicationConfigurationProvider
    {
        /// <summary>
        /// Reads, writes and save requests made through this instance run one at a time, so a read
        /// does not interleave with a write on the same instance.
        /// </summary>
        private readonly object _syncRoot = new object();

        protected IApplicationController ApplicationController;

        public static IEventManager EventManager => ServiceLocator.Get<IEventManager>();

        public ApplicationConfigurationProvider(IApplicationController applicationController)
        {
            ApplicationController = applicationController ?? throw new ArgumentNullException(nameof(applicationController));
        }

        public ConfigurationSection GetApplicationConfiguration()
        {
            lock (_syncRoot)
            {
                IComposable rootComponent = ApplicationController;
                // The application controller must also implement IConfigurable, or this cast
                // throws InvalidCastException. If the root section is null, the method returns
                // null and no child is queried.
                var rootConfigSection = ((IConfigurable)ApplicationController).GetConfigurationProperties();
                if (rootConfigSection == null) return null;
                foreach (var component in rootComponent.GetAllChildComponents().OfType<IConfigurable>())
                {
                    try
                    {
                        var configSection = component.GetConfigurationProperties();

                        // A child section with the same SectionName as the root is left out. Every
                        // other section is added directly under the root, one level down, however
                        // deep its component sits in the tree.
                        if (configSection != null && configSection.SectionName != rootConfigSection.SectionName)
                            rootConfigSection.ConfigurationSections.Add(configSection);
                    }
                    catch (Exception e)
                    {
                        // A failing component is logged and skipped, so the remaining components
                        // still add their sections.
                        Logger.Error($"Could not get configuration properties for {component}: " + e.Message);
                    }
                }
                return rootConfigSection;
            }
        }

        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            lock (_syncRoot)
            {
                var configurable = (IConfigurable)ApplicationController;
                configurable.SetConfigurationProperties(configuration);

                SetConfigurationSections(configurable, configuration.ConfigurationSections);

                // Fired inside the lock, only after every nested section has been applied.
                EventManager.Fire("topic://ApplicationController/ApplicationConfigurationChanged", this, new ApplicationConfigurationChangedEventArgs(configuration));
            }
        }

        static private void SetConfigurationSections(IConfigurable configurable, System.Collections.Generic.IEnumerable<ConfigurationSection> configurations)
        {
            foreach (var config in configurations)
            {
                var childConfigurable = GetConfigurableBySection(configurable, config);

                childConfigurable?.SetConfigurationProperties(config);

                // The recursion passes the root again, not the matched child, so deeper sections
                // are also searched from the top of the component tree. A section with no matching
                // component is skipped.
                SetConfigurationSections(configurable, config.ConfigurationSections);
            }
        }

        static private IConfigurable GetConfigurableBySection(IConfigurable configurable,
            ConfigurationSection configurationSection)
        {
            // find configurable for this section
            if (ConfigMatchesConfigurable(configurable, configurationSection))
                return configurable;

            // The search checks direct children first, then goes depth-first into each child. This
            // query is lazy, so the loop below enumerates it again. Example: root R has children A
            // and B, and A has child A1. A section for A1 checks R, then A and B, then recurses
            // into A, where A1 matches.
            var childConfigurables = ((IComposable)configurable).GetChildComponents().OfType<IConfigurable>().Select(configurableChild => configurableChild);

            var childConfigurable = childConfigurables.Where(child => ConfigMatchesConfigurable(child, configurationSection)).FirstOrDefault();

            if (childConfigurable == null)
            {
                foreach (var child in childConfigurables)
                {
                    var newChildConfigurable = GetConfigurableBySection(child, configurationSection);
                    if (newChildConfigurable != null)
                        return newChildConfigurable;
                }
            }
            return childConfigurable;
        }

        static private bool ConfigMatchesConfigurable(IConfigurable configurable, ConfigurationSection configurationSection)
        {
            // Matching is by identity, not by SectionName: the component's UniqueID must equal the
            // section's SourceID.
            return ((IComposable)configurable).UniqueID.Equals(configurationSection.SourceID);
        }

        public void SaveApplicationConfiguration()
        {
            lock (_syncRoot)
            {
                // Only raises the save topic; the writing itself is done by the handlers
                // subscribed to it.
                ServiceLocator.Get<IEventManager>().Fire(
                    "topic://ApplicationController/SaveSystemConfiguration", this,
                    EventArgs.Empty);
            }
        }
    }
}
