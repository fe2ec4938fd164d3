/*
 * Base for a configuration composable that owns a set of tag-mapped IO functions and links to one
 * IO interface. Subclasses supply the input and output base paths. These are computed once in
 * PreSubcomponentsInit and later handed to function runtimes through GetBasePath when they build
 * tag names. CreateChildComponents links the functions produced by the subclass, then links a
 * shared or newly created IO interface.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    public abstract class TagMappedIOConfigurationBase:InitializableComposableBase, ITagMappedIOConfiguration, ISubComponentCreator
    {
        #region Fields

        private string[] _inputBasePath = System.Array.Empty<string>();
        private string[] _outputBasePath = System.Array.Empty<string>();
        #endregion

        #region ctor
        protected TagMappedIOConfigurationBase()
        {
            var composableType = ComposableReflector.GetComposableType(GetType());
            // The display name comes from the composable type attribute of the concrete class,
            // localized.
            Name = composableType.DisplayName.Localize();
        }
        #endregion

        #region Public Properties
        [ComposableLink(ComposableKind.CommunicationComponent, 1, 1, 1)]
        public IComposableCollection<ITagMappedIOInterface> Interfaces { get; set; }

        /// <summary>
        /// Null when no interface is linked yet.
        /// </summary>
        public ITagMappedIOInterface? IOInterface => Interfaces.FirstOrDefault();
        #endregion

        #region Composable Methods
        public override void PreSubcomponentsInit()
        {
            _inputBasePath = ComputeInputBasePath();
            _outputBasePath = ComputeOutputBasePath();
        }

        public override bool PostSubcomponentsInit() => true;

        public override void PreSubcomponentsDeInit()
        {
        }

        public override bool CanAddExisting(IComposable target)
        {
            // Functions cannot be linked as existing components; they come only from
            // CreateFunctions.
            return base.CanAddExisting(target) && target is not ITagMappedIOFunction;
        }
        #endregion

        #region TagMappedIOConfiguration Methods

        /// <summary>
        /// The output flag wins and isInput is not consulted. The runtimes pass isInput = true for
        /// both kinds, so output tags get the output path and input tags the input path.
        /// </summary>
        public virtual string[] GetBasePath(bool isInput, bool isOutput)
        {
            return isOutput ? _outputBasePath : _inputBasePath;
        }
        #endregion

        #region DriverComponent Methods

        public void CreateChildComponents()
        {
            foreach (var function in CreateFunctions())
            {
                ((IComposable)this).AddLink(function, false);
            }

            // Only use an io interface if there's exact one in the whole configuration
            var ioi = GetRootComposable().FindChildComponentsOfTypeRecursive<ITagMappedIOConfiguration>().Select(ioc => ioc?.IOInterface).OfType<ITagMappedIOInterface>().Distinct().ToList();
            // Distinct collapses one interface linked from several configurations. Example: one
            // distinct interface found means it is reused, none found means a default is created,
            // and two or more means no interface is linked here.
            var defaultInterface = ioi.Count == 1 ? ioi[0] : ioi.Count == 0 ? CreateDefaultIOInterface() : null;
            if (defaultInterface != null)
            {
                ((IComposable)this).AddLink(defaultInterface, false);
            }
        }

        protected virtual ITagMappedIOInterface? CreateDefaultIOInterface()
        {
            return new ZenlelioTcpServerTagMappedIOInterface();
        }
        #endregion

        #region Abstract Methods

        protected abstract string[] ComputeInputBasePath();
        protected abstract string[] ComputeOutputBasePath();
        
        public abstract object CoerceValue(object value);
        protected abstract IEnumerable<ITagMappedIOFunction> CreateFunctions();

        public abstract IComposableCollection<ITagMappedIOFunction> Functions { get; set; }
        #endregion
    }
}
