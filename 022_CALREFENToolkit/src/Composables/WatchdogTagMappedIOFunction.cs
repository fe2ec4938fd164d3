/*
 * Holds the watchdog's configurable tag name, timeout and dialog flag, and creates its runtime.
 * The runtime watches the tag for changes and fires a timeout event when none arrives within the
 * configured period.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Interfaces;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// Configuration of a watchdog function integrated into a tag mapped IO function.
    /// </summary>
    [ComposableType(ComposableKind.TagMappedIOFunction, "WatchdogTagMappedIOFunction", "WatchdogTagMappedIOFunction")]
    public class WatchdogTagMappedIOFunction : TagMappedIOFunctionBase
    {
        #region Configuration

        /// <summary>
        /// When this is left blank, the runtime falls back to its own "Alive" constant.
        /// </summary>
        [Property("TagName", "Watchdog_TagName_Name", "InputTags", "Watchdog_TagName_Description", "Alive", SortOrder = 2)]
        public string TagName { get; set; }

        /// <summary>
        /// The default is 10 seconds, and the allowed range is 1 to 86400 seconds.
        /// </summary>
        [Property("TimeoutSeconds", "Watchdog_Timeout_Name", "General", "Watchdog_Timeout_Description", 10, 1, 24 * 60 * 60, SortOrder = 3)]
        public int TimeoutSeconds { get; set; }

        [Property("DisplayDialog", "Watchdog_DisplayDialog_Name", "General", "Watchdog_DisplayDialog_Description", SortOrder = 4)]
        public bool DisplayDialog { get; set; }

        #endregion

        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            // Exactly one runtime is created for each configuration; there is no multiplicity.
            yield return new WatchdogTagMappedIOFunctionRuntime(this);
        }
    }
}
