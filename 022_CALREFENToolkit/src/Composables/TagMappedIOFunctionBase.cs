using System.Collections.Generic;
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Builds a function's runtimes when it is initialized. It finds the single parent
    /// configuration and wraps it in a context, then materializes the runtimes from the subclass's
    /// CreateRuntimes, sets the context on each and initializes them. Deinitialization
    /// deinitializes every runtime in the list.
    /// </summary>
    public abstract class TagMappedIOFunctionBase:InitializableComposableBase, ITagMappedIOFunction
    {
        #region ctor
        protected TagMappedIOFunctionBase()
        {
            var composableType = ComposableReflector.GetComposableType(GetType());
            Name = composableType.DisplayName.Localize();
        }
        #endregion

        #region Public Properties

        public List<TagMappedIOFunctionRuntimeBase> Runtimes { get; private set; } = new();
        #endregion

        #region Composable Methods

        public override bool PostSubcomponentsInit() => true;

        public override void PreSubcomponentsDeInit()
        {
            foreach (var runtime in Runtimes)
            {
                runtime.DeInit();
            }
        }

        //coverity[root_function]
        public override void PreSubcomponentsInit()
        {
            // Single throws if the function has no parent configuration or more than one.
            var configuration = ParentComponents.Values.OfType<ITagMappedIOConfiguration>().Single();

            // Create input and output function runtimes
            var context = new TagMappedIOFunctionInitializationContext(configuration);
            // ToList evaluates the subclass's (possibly lazy, yield-based) sequence once, so later
            // loops see the same runtime instances. The context must be set before Init because
            // the runtimes' tag registration reads InitializationContext.Configuration.
            Runtimes = CreateRuntimes(context).ToList();
            foreach (var runtime in Runtimes)
            {
                runtime.InitializationContext = context;
                runtime.Init();
            }
        }

        protected abstract IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context);
        #endregion
    }
}
