using System.Collections.Generic;
using System.ComponentModel;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Authentication;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Implements a TagMappedIOFunction that provides the currently logged in user.
    /// </summary>
    [ComposableType(ComposableKind.TagMappedIOFunction, "AuthenticationServiceTagMappedIOFunction", "AuthenticationServiceTagMappedIOFunction")]
    public class AuthenticationServiceTagMappedIOFunction : TagMappedIOFunctionBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to switch the CurrentUser output on or off.
        /// </summary>
        /// <value>
        /// <c>true</c> if the user is allowed to switch the CurrentUser output on or off; otherwise, <c>false</c>.
        /// </value>
        [PropertyAttribute(
            "CurrentUserEnabled",
            "AuthenticationServiceIO_CurrentUserEnabled_Name",
            "Output",
            "AuthenticationServiceIO_CurrentUserEnabled_Description",
            true,
            SortOrder = 10)]
        public bool CurrentUserEnabled { get; set; }

        /// <summary>
        /// Creates the runtimes.
        /// </summary>
        /// <param name="context">The initialization context.</param>
        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // we have no dependencies to the ProcessController at all, so just pass in the node
            yield return new AuthenticationServiceTagMappedIOFunctionRuntime(this);
        }
    }

    /// <summary>
    /// Runtime that writes the currently logged in user to a tag.
    /// </summary>
    public class AuthenticationServiceTagMappedIOFunctionRuntime : TagMappedIOFunctionRuntimeBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationServiceTagMappedIOFunctionRuntime"/> class.
        /// </summary>
        public AuthenticationServiceTagMappedIOFunctionRuntime(AuthenticationServiceTagMappedIOFunction function)
        {
            // The function node supplies the user-configured enable flag read in RegisterTags.
            Function = function;
        }

        #endregion

        #region Fields

        private AuthenticationServiceBase _authenticationService;

        #endregion

        public AuthenticationServiceTagMappedIOFunction Function { get; }

        #region Constants

        /// <summary>
        /// The base name.
        /// </summary>
        public const string BaseName = "Authentication";

        /// <summary>
        /// The current user tag name.
        /// </summary>
        public const string CurrentUserTagName = "CurrentUser";

        #endregion

        #region Methods

        /// <summary>
        /// Registers the tags.
        /// </summary>
        protected override void RegisterTags()
        {
            // The tag is registered under the path "Authentication", next to the name
            // "CurrentUser".
            BasePath = new[] { BaseName };

            // The configured CurrentUserEnabled value is passed along when the output tag is
            // registered.
            RegisterOutputTag<string>(CurrentUserTagName, Function.CurrentUserEnabled);
        }

        #endregion

        #region Event Listeners

        protected override void SubscribeToEvents()
        {
            // The service is resolved when subscribing, not in the constructor, so it is looked up
            // each time the runtime subscribes.
            _authenticationService = ServiceLocator.Get<AuthenticationServiceBase>();
            _authenticationService.PropertyChanged += AuthenticationService_PropertyChanged;

            // An initial write makes the tag hold the current user immediately, without waiting
            // for the next login change.
            WriteTags();
        }

        protected override void UnsubscribeFromEvents()
        {
            // The null check lets unsubscribe run without a prior subscribe, or run twice, without
            // failing.
            if (_authenticationService != null)
            {
                _authenticationService.PropertyChanged -= AuthenticationService_PropertyChanged;
                // Clearing the reference means a later WriteTags writes null instead of a stale
                // user.
                _authenticationService       = null;
            }
        }

        private void AuthenticationService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All other property changes of the service are ignored.
            if (e.PropertyName == nameof(_authenticationService.LastLoggedInUser))
                WriteTags();
        }

        #endregion

        private void WriteTags()
        {
            // Null is written when nobody has logged in yet or after unsubscribing.
            WriteTag(CurrentUserTagName, _authenticationService?.LastLoggedInUser?.Name, false);
        }
    }
}
