/*
 * Base class for features: the initialization hooks do nothing, and the class converts its state
 * to and from a FeatureConfiguration. Reading the configuration records the name of the owning
 * process controller, the feature's type name, its enabled flag and its properties. Applying a
 * configuration copies back IsEnabled and the values of writable properties that match by name.
 */
using System.ComponentModel;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Http.Client;
using CALREFEN.Toolkit.Logging;
using CALREFEN.Toolkit.Http;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit
{
    public abstract class FeatureBase : ConfigurableBase, IFeature
    {
        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
        }
        
        protected override ConfigurationSection OnGetConfigurationProperties()
        {
            // First throws InvalidOperationException when no parent component is an
            // IProcessController, so a feature must be placed under a process controller before
            // its configuration is read.
            var controllerName = ParentComponents.Select(x => x.Value).OfType<IProcessController>().First().Name;
            return new FeatureConfiguration(UniqueID, controllerName, Name, (ComposableReflector.GetComposableType(GetType())).Name, Description)
            {
                IsEnabled = IsEnabled,
                Properties = ConfigurationProperties
            };
        }

        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            // A section of any other type is ignored and the feature keeps its current state.
            if (configurationSection is FeatureConfiguration sections)
            {
                IsEnabled = sections.IsEnabled;

                if (sections.Properties != null)
                {
                    foreach (var entry in sections.Properties)
                    {
                        // Properties match by Name, and the first writable match wins; an entry
                        // with an unknown name, or one that maps only to a read-only property, is
                        // skipped, and properties with no entry keep their values.
                        var item = ConfigurationProperties.FirstOrDefault(x => x.Name == entry.Name && !x.IsReadOnly);
                        if (item != null) // skip if the found item is readonly
                        {
                            item.Value = entry.Value;
                        }
                    }
                }
            }
        }
    }
}
