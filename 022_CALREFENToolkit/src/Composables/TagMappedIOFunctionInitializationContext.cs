/*
 * Carries the owning configuration to each runtime, plus the process controller found among that
 * configuration's parents, if any. Two contexts compare equal when they hold equal configuration
 * and controller references, and the hash code combines the same two values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Composables
{
    public class TagMappedIOFunctionInitializationContext : IEquatable<TagMappedIOFunctionInitializationContext>
    {
        #region ctor
        public TagMappedIOFunctionInitializationContext(ITagMappedIOConfiguration configuration)
        {
            // SingleOrDefault yields null when no parent is a process controller and throws when
            // there are several.
            ProcessController = ((IComposable)configuration).ParentComponents.Values.OfType<IProcessControllerInternal>().SingleOrDefault();
            Configuration = configuration;
        }
        #endregion

        #region Public Properties

        public IProcessControllerInternal? ProcessController { get; }

        public ITagMappedIOConfiguration Configuration { get; }
        #endregion

        #region IEquatable

        public override bool Equals(object? obj)
        {
            return Equals(obj as TagMappedIOFunctionInitializationContext);
        }

        public bool Equals(TagMappedIOFunctionInitializationContext? other)
        {
            // Both members use the default comparer, so two null controllers compare equal.
            return other != null &&
                   EqualityComparer<IProcessController?>.Default.Equals(ProcessController, other.ProcessController) &&
                   EqualityComparer<ITagMappedIOConfiguration>.Default.Equals(Configuration, other.Configuration);
        }

        public override int GetHashCode()
        {
            var hashCode = 272732377;
            // Each member's hash is folded in order by multiplying the running value and adding
            // the member hash. A null controller contributes 0.
            hashCode = hashCode * -1521134295 + EqualityComparer<IProcessController?>.Default.GetHashCode(ProcessController);
            hashCode = hashCode * -1521134295 + EqualityComparer<ITagMappedIOConfiguration>.Default.GetHashCode(Configuration);
            return hashCode;
        }

        public static bool operator ==(TagMappedIOFunctionInitializationContext? left, TagMappedIOFunctionInitializationContext? right)
        {
            // The default comparer handles nulls, so two null operands are equal and one null
            // operand is not.
            return EqualityComparer<TagMappedIOFunctionInitializationContext?>.Default.Equals(left, right);
        }

        public static bool operator !=(TagMappedIOFunctionInitializationContext? left, TagMappedIOFunctionInitializationContext? right)
        {
            return !(left == right);
        }
        #endregion
    }
}
