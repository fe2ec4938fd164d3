/*
 * Base for a runtime that owns a set of communication tags. Initialization registers tags and then
 * subscribes to events. Deinitialization detaches change handlers, unsubscribes, unregisters every
 * tag and clears all state. Tag names are the configuration's input or output base path plus the
 * given parts, joined with dots. Named output tags remember their last written value so repeated
 * writes of an equal value are skipped. ReInit either does a full DeInit and Init, or registers
 * the new tags before unregistering the old ones.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using CALREFEN.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    public abstract class TagMappedIOFunctionRuntimeBase:InitializableComposableBase
    {
        #region Fields

        /// <summary>
        /// Holds every tag that registered successfully; this is the set unregistered on teardown.
        /// </summary>
        private List<TagMappedCommunicationTag> _tags = new();

        private Dictionary<string, TagMappedCommunicationTag> _namedOutputTags = new();

        /// <summary>
        /// Starts at null per name, so the first write of any non-null value goes through.
        /// </summary>
        private Dictionary<string, object?> _lastOutputValue = new();
        #endregion

        #region Public Properties

        public TagMappedIOFunctionInitializationContext InitializationContext { get; internal set; }
        #endregion

        #region Protected Properties

        protected string[] BasePath { get; set; } = System.Array.Empty<string>();
        #endregion

        #region Composable Methods

        //coverity[root_function]
        public override void PreSubcomponentsInit()
        {
            RegisterTags();
            SubscribeToEvents();
        }

        public override bool PostSubcomponentsInit() => true;

        public override void PreSubcomponentsDeInit()
        {
            // Handlers are detached before unsubscribing and unregistering, so no change callback
            // reaches this runtime during teardown.
            foreach (var tag in _tags)
            {
                tag.OnChange = null;
            }

            UnsubscribeFromEvents();

            foreach (var tag in _tags)
            {
                tag.Unregister();
            }

            _tags = new();
            _namedOutputTags = new();
            _lastOutputValue = new();
            BasePath = System.Array.Empty<string>();
        }
        #endregion

        #region Life Cycle

        protected abstract void RegisterTags();

        protected virtual void SubscribeToEvents()
        {
        }

        protected virtual void UnsubscribeFromEvents()
        {
        }

        protected void ReInit(bool deferUnregister)
        {
            // Deferred mode registers the new tags while the old ones are still registered, and
            // unregisters the old set only afterwards. Events are stopped first and restarted
            // last, around the swap.
            if (deferUnregister)
            {
                foreach (var tag in _tags)
                {
                    tag.OnChange = null;
                }

                UnsubscribeFromEvents();
                var oldTags = _tags;
                _tags = new();
                _namedOutputTags = new();
                _lastOutputValue = new();
                BasePath = System.Array.Empty<string>();
                RegisterTags();

                foreach (var tag in oldTags)
                {
                    tag.Unregister();
                }

                SubscribeToEvents();
            }
            else
            {
                DeInit();
                Init();
            }
        }
        #endregion

        #region Public Methods
        public TagMappedCommunicationTag? RegisterInputTag<T>(params string[] path) => RegisterTag<T>(true, false, path);
        /// <summary>
        /// Both kinds pass isInput = true; only isOutput selects the configuration's output base
        /// path.
        /// </summary>
        public TagMappedCommunicationTag? RegisterOutputTag<T>(params string[] path) => RegisterTag<T>(true, true, path);

        public void RegisterOutputTag<T>(string name, bool condition)
        {
            // A false condition registers nothing, and later WriteTag calls for that name do
            // nothing.
            if (!condition)
            {
                return;
            }

            // The name goes under this runtime's BasePath, which itself sits under the
            // configuration's output path.
            var tag = RegisterOutputTag<T>(BasePath.Concat(new[] { name }).ToArray());

            if (tag != null)
            {
                // Dictionary.Add throws on a name registered twice.
                _namedOutputTags.Add(name, tag);
                _lastOutputValue[name] = null;
            }
        }

        public void WriteTag(string name, object value, bool force = false)
        {
            if (_namedOutputTags.TryGetValue(name, out var tag))
            {
                // Example: WriteTag("X", 5) writes and stores 5. A second WriteTag("X", 5) is
                // skipped because boxed 5 equals boxed 5, unless force is true.
                if (force || !Equals(_lastOutputValue[name], value))
                {
                    tag.Write(value);
                    _lastOutputValue[name] = value;
                }
            }
        }
        #endregion

        #region Private Methods

        private TagMappedCommunicationTag? RegisterTag<T>(bool isInput, bool isOutput, params string[] path)
        {
            // Example: base path ["Out", " Dev "] and path ["Scalar[1]"] give "Out.Dev.Scalar[1]".
            // Blank parts are dropped and the rest are trimmed. If nothing remains, no tag is
            // created.
            var parts = InitializationContext.Configuration.GetBasePath(isInput, isOutput).Concat(path).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
            if (parts == null || parts.Count == 0)
            {
                return null;
            }

            var tagName = string.Join(".", parts);
            var tag = new TagMappedCommunicationTag(InitializationContext.Configuration, tagName, typeof(T), isInput);
            try
            {
                // A registration failure is logged as a warning and null is returned, so callers
                // have to treat a missing tag as possible.
                tag.Register();
                _tags?.Add(tag);
                return tag;
            }
            catch (Exception e)
            {
                Common.Logging.Logger.Warning(e);
                return null;
            }
        }

        #endregion
    }
}
