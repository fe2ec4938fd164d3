/*
 * A single conversion of a composable tree to simulation runs through one context, created and
 * used by the static ConvertToSimulation. The root's converter may call back into
 * GetOrCreateSimulatedComposable, IsSimulation and ChangeType, which recurse into further
 * converters. All of them share three pieces of state: a map from each original to its converted
 * object, plus caches of composables known to be simulated or not. ChangeType and ReplaceChildren
 * pass that map on, so children can be resolved to their converted objects. Each context instance
 * scans for converter attributes by reflection when it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;

namespace CALREFEN.Driver.Actions
{
    public class ConvertToSimulationContext
    {
        public static ComposableActionResult ConvertToSimulation(IComposable composable)
        {
            var convert = new ConvertToSimulationContext();

            var converted = convert.ConvertToSimulationInternal(composable);

            // This is a reference comparison, so converters that change the object in place cause
            // no relinking. The root's result is neither cached in the map nor given the
            // original's UniqueID.
            if (converted != composable)
            {
                // Replace converted in all parents
                ReplaceInParents(converted, composable);
            }

            // The result reports success whenever this point is reached; exceptions from
            // converters pass straight through.
            return new ComposableActionResult(true);
        }

        public IComposable GetOrCreateSimulatedComposable(IComposable composable)
        {
            // A composable already simulated is its own result. Otherwise it is converted at most
            // once per context and cached, so several parents that share a child get the same
            // replacement.
            if (IsSimulation(composable))
            {
                return composable;
            }

            if (!_composableToConverted.TryGetValue(composable, out var converted))
            {
                converted = ConvertToSimulationInternal(composable);
                // The original's UniqueID is copied onto the replacement. Adding the replacement
                // to the simulated set means a later IsSimulation check on it returns true without
                // asking any converter.
                converted.UniqueID = composable.UniqueID;
                _composableToConverted.Add(composable, converted);
                _simulated.Add(converted);
            }

            return converted;
        }

        public void EnsureSimulatedComposable(IComposable composable)
        {
            // A null composable is ignored, which lets callers pass the result of a search that
            // found nothing.
            if (composable != null)
            {
                GetOrCreateSimulatedComposable(composable);
            }
        }

        public void EnsureSimulatedComposables(params IComposable[] composables)
        {
            composables.ForEach(EnsureSimulatedComposable);
        }

        public void EnsureSimulatedComposables(params IEnumerable<IComposable>[] composables)
        {
            composables.SelectMany(x => x.ToList()).ForEach(EnsureSimulatedComposable);
        }

        public bool IsSimulation(IComposable composable)
        {
            // A null composable counts as simulated, so it never blocks AreSimulation. Each
            // verdict is cached in one of the two sets, so a given composable's converter is asked
            // at most once per context.
            if (composable == null)
            {
                return true;
            }

            if (_simulated.Contains(composable))
            {
                return true;
            }

            if (_notSimulated.Contains(composable))
            {
                return false;
            }

            var result = GetConverter(composable).IsSimulation(composable, this);

            if (result)
            {
                _simulated.Add(composable);
                return true;
            }
            
            _notSimulated.Add(composable);
            return false;
        }

        public bool AreSimulation(params IComposable[] composables)
        {
            // All returns true for no arguments, so an empty set of children counts as simulated.
            return composables.All(IsSimulation);
        }

        public bool AreSimulation(params IEnumerable<IComposable>[] composables)
        {
            return composables.SelectMany(x => x).All(IsSimulation);
        }

        public IComposable ChangeType(IComposable composable, string type)
        {
            // A new instance is created for the same kind but the given type name. Its own
            // UniqueID is saved before the copy and written back afterwards, so the result keeps
            // the id it was created with whatever the copy sets. The original-to-converted map is
            // passed on with the configuration.
            var composableType = _typeProvider.GetType(composable.ComposableKind, type);
            var result = composableType.Create();

            var guid = result.UniqueID;
            result.ApplyConfigurationFromComposable(composable, _composableToConverted);
            result.UniqueID = guid;

            return result;
        }

        public void ReplaceChildren(IComposable composable, IComposable originalComposable)
        {
            ComposableReflector.ReplaceChildren(composable, originalComposable, _composableToConverted);
        }

        public static void ReplaceInParents(IComposable composable, IComposable originalComposable)
        {
            // The parents are copied to an array first, so the loop does not enumerate the parent
            // collection while links are being replaced.
            var composables = originalComposable.ParentComponents.Values.ToArray();

            foreach (var parentComposable in composables)
            {
                parentComposable.ReplaceLink(originalComposable, composable);
            }
        }

        private IComposable ConvertToSimulationInternal(IComposable composable)
        {
            return GetConverter(composable).ConvertToSimulation(composable, this);
        }

        private IComposableToSimulationConverter GetConverter(IComposable composable)
        {
            // Converters are selected as follows. For the kind NumericalInputChannel and type
            // "NAGY SRM-50 PB", the Nagy converter matches by name and wins. A kind with no
            // name-specific match falls back to its single nameless converter. With neither, the
            // default converter is used. Two matches at the same level throw.
            var generic = _converters
                .Where(x => x.attribute.Kind == composable.ComposableKind && (x.attribute.Names == null || !x.attribute.Names.Any()))
                .ToList();

            if (generic.Count > 1)
            {
                throw new InvalidOperationException($"More than one generic converter found for composable of kind: '{composable.ComposableKind}'");
            }

            var specialized = _converters
                .Where(x => x.attribute.Kind == composable.ComposableKind && (x.attribute.Names?.Contains(composable.ComposableType) ?? false))
                .ToList();

            if (specialized.Count > 1)
            {
                throw new InvalidOperationException($"More than one specialized converter found for composable of kind: '{composable.ComposableKind}' and type: '{composable.ComposableType}'");
            }

            if (!specialized.Any())
            {
                if (!generic.Any())
                {
                    return new DefaultComposableToSimulationConverter();
                }

                // A fresh converter instance is created on every lookup, so converters keep no
                // state between calls.
                return (IComposableToSimulationConverter)Activator.CreateInstance(generic[0].type);
            }
            
            return (IComposableToSimulationConverter)Activator.CreateInstance(specialized[0].type);
        }

        /// <summary>
        /// This maps each original composable to its converted object. Converters, ChangeType and
        /// ReplaceChildren all use it to point at replacements.
        /// </summary>
        private readonly Dictionary<IComposable, IComposable> _composableToConverted = new Dictionary<IComposable, IComposable>();
        private readonly HashSet<IComposable> _simulated = new HashSet<IComposable>();
        private readonly HashSet<IComposable> _notSimulated = new HashSet<IComposable>();

        /// <summary>
        /// A class with several converter attributes contributes one entry per attribute, each
        /// paired with the class's type.
        /// </summary>
        private readonly List<(ComposableToSimulationConverterAttribute attribute, Type type)> _converters = ReflectionCache
            .SearchCustomAttribute<ComposableToSimulationConverterAttribute>()
            .SelectMany(x => x.CustomAttributes.OfType<ComposableToSimulationConverterAttribute>().Select(y => (y, x.Type)))
            .ToList();

        private readonly IComposableTypeProvider _typeProvider = new ComposableTypeProvider();
    }
}
