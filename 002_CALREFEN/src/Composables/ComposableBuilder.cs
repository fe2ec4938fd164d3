/*
 * Builds a live graph of composables from a configuration store, starting at the root
 * configuration or at a given ID. The type provider resolves each configuration's kind and type
 * name to a factory. The new instance is cached by ID, its referenced children are built
 * recursively and linked, its stored properties are inserted, and Built() runs last. One cache is
 * shared through a whole build, so a configuration referenced from several places becomes one
 * shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Composables.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Composables
{
    public class ComposableBuilder : IComposableBuilder
    {
        private readonly ComposableConfigurationStore _configurationStore;
        private readonly IComposableTypeProvider _typeProvider;
        /// <summary>
        /// When true, unresolved plug-in types and property insertion failures are tolerated
        /// instead of thrown.
        /// </summary>
        private readonly bool _ignoreMissingPlugins;

        public ComposableBuilder(ComposableConfigurationStore configurationStore, bool ignoreMissingPlugins = false)
            : this(configurationStore, new ComposableTypeProvider(), ignoreMissingPlugins)
        {
        }

        public ComposableBuilder(ComposableConfigurationStore configurationStore,
                                 IComposableTypeProvider typeProvider,
                                 bool ignoreMissingPlugins)
        {
            _configurationStore = configurationStore;
            _typeProvider = typeProvider;
            _ignoreMissingPlugins = ignoreMissingPlugins;
        }

        /// <summary>
        /// Returns null when the store has no root configuration; otherwise builds everything
        /// reachable from the root.
        /// </summary>
        public IComposable Build()
        {
            ComposableConfiguration rootComposableConfiguration = _configurationStore.GetRootConfiguration();
            if (rootComposableConfiguration != null)
            {
                return Build(rootComposableConfiguration.UniqueID);
            }
            return null;
        }

        public IComposable Build(Guid uniqueID)
        {
            return Build(uniqueID, new Dictionary<Guid,IComposable>());
        }

        private IComposable Build(Guid uniqueID, IDictionary<Guid, IComposable> composableCache)
        {
            // Returning the cached instance makes a repeated ID resolve to the same object. An
            // instance reached again through a cycle is returned before its own properties are
            // inserted and before Built() runs.
            if (composableCache.ContainsKey(uniqueID))
            {
                return composableCache[uniqueID];
            }

            ComposableConfiguration conf = _configurationStore.ComposableConfigurations.FirstOrDefault(x => x.UniqueID == uniqueID);
            if (conf == null)
            {
                return null;
            }

            IComposableType type = _typeProvider.GetType(conf.ComposableKind, conf.ComposableType);
            if (type == null || type.Kind == ComposableKind.Unknown)
            {
                if (!_ignoreMissingPlugins)
                {
                    throw new MissingComposablePluginException(
                        string.Format("No plug-in available for '{0}' with type '{1}'".Localize(), 
                        conf.LoadedComposableKind, 
                        conf.ComposableType),
                        conf.UniqueID)
                    {
                        ComposableKind = conf.LoadedComposableKind,
                        ComposableType = conf.ComposableType
                    };
                }

                // With plug-ins ignored, a fallback type of kind Unknown is still instantiated as
                // a placeholder, but with no type at all the node is dropped.
                if (type == null)
                {
                    return null;
                }
            }

            IComposable composable = type.Create();
            if (composable == null)
            {
                throw new ComposableBuilderException("Can not create component.".Localize(), conf.UniqueID);
            }
            composable.UniqueID = uniqueID;
            composableCache.Add(composable.UniqueID, composable);

            UnknownComposable unknownComposable = composable as UnknownComposable;
            if (unknownComposable != null)
            {
                // The placeholder keeps the stored kind, type name and whole configuration, so
                // that data is carried along.
                unknownComposable.ComposableKindOriginal = conf.LoadedComposableKind;
                unknownComposable.ComposableType = conf.ComposableType;
                unknownComposable.Configuration = conf;
            }

            // The part is cached before its children are built, so a reference back to it or to an
            // ancestor links the same instance.
            foreach (IComposable child in GetChildren(conf, composableCache))
            {
                // Placeholders accept every child; other composables take a child only when
                // CanAddLink allows it, so rejected references are skipped without error.
                if (composable is UnknownComposable || composable.CanAddLink(child))
                {
                    composable.AddLink(child, true);
                }
            }

            try
            {
                // Properties are inserted only after children are linked; with plug-ins ignored, a
                // failure here is swallowed and the node is still returned.
                composable.InsertConfigurationProperties(conf);
            }
            catch (Exception)
            {
                if (!_ignoreMissingPlugins)
                {
                    throw;
                }
            }

            composable.Built();

            return composable;
        }

        /// <summary>
        /// Collects children from every property holding a reference list, in property order and
        /// then reference order. A list such as [A, B, A] builds A and B once each and skips the
        /// second A; references that build to null are left out.
        /// </summary>
        private ComposableCollection GetChildren(ComposableConfiguration composableConfiguration, IDictionary<Guid, IComposable> composableCache)
        {
            var composables = new ComposableCollection();
            foreach (var composableReference in composableConfiguration.Properties.Select(x => x.Value).OfType<ComposableConfigurationReferences>())
            {
                foreach (var guid in composableReference.References)
                {
                    if (!composables.Contains(guid))
                    {
                        var composable = Build(guid, composableCache);
                        if (composable != null)
                        {
                            composables.Add(composable);
                        }
                    }
                }
            }
            return composables;
        }
    }
}
