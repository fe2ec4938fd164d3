using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.IO.INI;

namespace CALREFEN.GalmeDor.Base;

/// <summary>
/// Container of user setting information.
/// </summary>
public class OmcSmcBrandingInfo
{
    /// <summary>
    /// Additional title appended to main title.
    /// The appended title is customizable.
    /// </summary>
    public string AdditionalTitle { get; private set; }

    /// <summary>
    /// Application types permitted on the application drop-down menu.
    /// </summary>
    public List<string> ApplicationFilter { get; private set; }

    /// <summary>
    /// Display New configuration panel.
    /// </summary>
    public bool DisplayNewConfiguration { get; private set; }

    /// <summary>
    /// The filtering mode for the New configuration action.
    /// </summary>
    public FilterMode NewActionFilterMode { get; private set; } = FilterMode.Filter;

    /// <summary>
    /// An array of string tuples that filters features templates subdirectories based on feature name.
    /// </summary>
    public List<Tuple<string[], string>> NewActionFeaturesToTemplatesSubdirectoryMappings { get; private set; }

    /// <summary>
    /// The filtering mode for the Open configuration action.
    /// </summary>
    public FilterMode OpenActionFilterMode { get; private set; } = FilterMode.Filter;

    /// <summary>
    /// The filtering mode for the Save configuration As action.
    /// </summary>
    public FilterMode SaveAsActionFilterMode { get; private set; } = FilterMode.Filter;

    /// <summary>
    /// Filter to include a type for the composable type include list.
    /// </summary>
    public List<string> ComposableTypeIncludeFilter { get; private set; }

    /// <summary>
    /// Filter to exclude a type for the composable type exclude list.
    /// </summary>
    public List<string> ComposableTypeExcludeFilter { get; private set; }

    /// <summary>
    /// Include additional assemblies in the composition bootstrap process.
    /// </summary>
    public List<string> AdditionalComposableAssemblies { get; private set; }

    /// <summary>
    /// Defines the fields of the branding container.
    /// </summary>
    /// <param name="isSmcMode">True if the application is in SMC mode.</param>
    public OmcSmcBrandingInfo(bool isSmcMode)
    {
        // The branding file sits next to the executable, named after it with ".branding" appended,
        // so a host loaded from "OMC.dll" looks for "OMC.exe.branding".
        string brandingFilename = Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe") + ".branding";

        // The branding file detection only works when OMC is launched with: .\OMC.exe /category=OMC
        // When launched with: .\omc.exe /category=calrefen/omc the app.config path will take precedence and OMC.exe.branding will not be found
        if (string.IsNullOrWhiteSpace(brandingFilename) || !CalrefenFile.Exists(brandingFilename))
        {
            // Without a branding file every property keeps its initializer: the filter modes stay
            // Filter, the lists stay null and DisplayNewConfiguration stays false.
            return;
        }

        // Any failure while reading, including a bad enum name or a malformed mapping, must not
        // stop startup, so it is logged and defaults are restored.
        try
        {
            LoadData(brandingFilename, isSmcMode);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex);
            Logger.Warning("Using default branding information");
            // LoadData may have set some properties before it threw, so each one is reset to avoid
            // a half-applied branding.
            AdditionalTitle = null;
            ApplicationFilter = null;
            // The fallback shows the New configuration panel, which differs from the no-file case
            // where the property keeps its default of false.
            DisplayNewConfiguration = true;
            NewActionFilterMode = FilterMode.Filter;
            NewActionFeaturesToTemplatesSubdirectoryMappings = null;
            OpenActionFilterMode = FilterMode.Filter;
            SaveAsActionFilterMode = FilterMode.Filter;
            ComposableTypeIncludeFilter = null;
            ComposableTypeExcludeFilter = null;
            AdditionalComposableAssemblies = null;
        }
    }

    #region Private/Internal Methods

    private void LoadData(string filename, bool isSmcMode)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            // These checks repeat the constructor's so the method holds its preconditions if
            // called from elsewhere.
            throw new ArgumentNullException(nameof(filename));
        }

        if (!CalrefenFile.Exists(filename))
        {
            throw new FileNotFoundException("Branding file not found.", filename);
        }

        FileIniDataParser iniParser = new();
        IniData data = iniParser.LoadFile(filename);

        string section = "OMCBranding";
        // OMC and SMC read different sections of the same file; a missing section leaves every
        // value at its default.
        if (isSmcMode)
        {
            section = "SMCBranding";
        }
        
        if (data.Sections.ContainsSection(section))
        {
            KeyDataCollection collection = data.Sections[section];
            if (collection.ContainsKey("AdditionalTitle"))
            {
                AdditionalTitle = collection["AdditionalTitle"];
            }

            if (collection.ContainsKey("DisplayNewConfiguration"))
            {
                // Only a case-insensitive "true" enables the panel; any other text, including
                // "yes" or "1", disables it.
                DisplayNewConfiguration = collection["DisplayNewConfiguration"].ToLower().Equals("true");
            }

            if (collection.ContainsKey("ApplicationFilter"))
            {
                ApplicationFilter = ApplicationSettings.GetSeparatedItems(collection["ApplicationFilter"], ';');
            }
            
            if (collection.ContainsKey("NewActionFilterMode"))
            {
                // Parsing ignores case, so "all" and "All" both give FilterMode.All; an unknown
                // name throws and the catch applies defaults.
                NewActionFilterMode = (FilterMode)Enum.Parse(typeof(FilterMode), collection["NewActionFilterMode"], true);
            }
            
            if (collection.ContainsKey("NewActionFeaturesToTemplatesSubdirectoryMappings"))
            {
                NewActionFeaturesToTemplatesSubdirectoryMappings = new List<Tuple<string[], string>>();
                // The expected form is "a,b:dir;c:dir2", which yields two entries, (["a","b"],
                // "dir") and (["c"], "dir2").
                var mappings = collection["NewActionFeaturesToTemplatesSubdirectoryMappings"]
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var mapping in mappings)
                {
                    string[] featureNames = mapping
                        .Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0]
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim()).ToArray();
                    
                    // A mapping with no colon, such as "a,b", has no second part, so indexing it
                    // throws and the whole file falls back to defaults.
                    string subdirectoryName = mapping.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                    
                    NewActionFeaturesToTemplatesSubdirectoryMappings.Add(new Tuple<string[], string>(featureNames, subdirectoryName));
                }

                // A value holding only separators produces no mappings, and null keeps it alike to
                // the key being absent.
                if (!NewActionFeaturesToTemplatesSubdirectoryMappings.Any())
                {
                    NewActionFeaturesToTemplatesSubdirectoryMappings = null;
                }
            }
            
            if (collection.ContainsKey("OpenActionFilterMode"))
            {
                OpenActionFilterMode = (FilterMode)Enum.Parse(typeof(FilterMode), collection["OpenActionFilterMode"], true);
            }
            
            if (collection.ContainsKey("SaveAsActionFilterMode"))
            {
                SaveAsActionFilterMode = (FilterMode)Enum.Parse(typeof(FilterMode), collection["SaveAsActionFilterMode"], true);
            }

            if (collection.ContainsKey("ComposableTypeIncludeFilter"))
            {
                ComposableTypeIncludeFilter = ApplicationSettings.GetSeparatedItems(collection["ComposableTypeIncludeFilter"], ';');
            }

            if (collection.ContainsKey("ComposableTypeExcludeFilter"))
            {
                ComposableTypeExcludeFilter = ApplicationSettings.GetSeparatedItems(collection["ComposableTypeExcludeFilter"], ';');
            }

            if (collection.ContainsKey("AdditionalComposableAssemblies"))
            {
                AdditionalComposableAssemblies = ApplicationSettings.GetSeparatedItems(collection["AdditionalComposableAssemblies"], ';');
                // An empty assembly list is stored as null, so a blank value counts the same as no
                // value for the composition step.
                if (AdditionalComposableAssemblies.Count == 0)
                {
                    AdditionalComposableAssemblies = null;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Determines filtering behavior for a given action in the OMC.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>
        /// Hides the feature from the OMC.
        /// </summary>
        None,

        /// <summary>
        /// Filters items.
        /// </summary>
        Filter,

        /// <summary>
        /// Shows all items.
        /// </summary>
        All
    }
}
