using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Controls;

namespace CALREFEN.UI.WPF.ViewModels;

public class AboutBoxViewModel : PopupViewModelBase
{
    #region Version

    public enum VersionFormat
    {
        FullWithBuildNumber,
        FullWithoutBuildNumber,
        MultiLine
    }

    #endregion

    public AboutBoxViewModel(
        VersionFormat versionFormat = VersionFormat.FullWithBuildNumber,
        string fossFileName = "FOSS.txt"
    )
    {
        _versionFormat = versionFormat;
        _fossFileName = fossFileName;
        // GetEntryAssembly returns null when the process was started from unmanaged code, hence
        // the fallback below.
        var assembly = Assembly.GetEntryAssembly();

        if (assembly == null)
        {
            assembly = Assembly.GetExecutingAssembly();
        }

        var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

        _fileVersion = versionInfo.FileVersion;
        _productVersion = versionInfo.ProductVersion;

        ShortVersion = new Regex(@"^\d+[.]\d+[.]\d+").Match(_productVersion).Value;

        var copyright = FileVersionInfo.GetVersionInfo(assembly.Location).LegalCopyright;
        // Needs two four-digit runs with only non-digits between them, e.g. "© 2015-2023 Name"
        // gives fromYear 2015 and toYear 2023; a single year such as "© 2020" does not match.
        var rangeMatch = new Regex(@"\D*(?<fromYear>\d{4})\D*(?<toYear>\d{4})\D*").Match(copyright);

        if (rangeMatch.Success
            && int.TryParse(rangeMatch.Groups["fromYear"].Value, out var yearFrom)
            && int.TryParse(rangeMatch.Groups["toYear"].Value, out var yearTo))
        {
            CopyrightInfo = new LocalizableText("Copyright {0:FromYear} {1:ToYear}", yearFrom, yearTo);
        }

        OpenFossDocumentCommand = new RelayCommand(OpenFossDocument, CanOpenFossDocument);
    }

    private readonly VersionFormat _versionFormat;
    private readonly string _fileVersion;
    private readonly string _productVersion;

    public string Version => _versionFormat switch
    {
        VersionFormat.FullWithBuildNumber => _productVersion ?? "",
        VersionFormat.FullWithoutBuildNumber => _fileVersion[.._fileVersion.LastIndexOf(".", StringComparison.Ordinal)] ?? "",
        _ => _fileVersion[.._fileVersion.LastIndexOf(".", StringComparison.Ordinal)] + " (" + _productVersion + ")"
    };

    public string ShortVersion { get; }

    #region AppName

    private string _appName;

    public string AppName
    {
        get => _appName;
        set
        {
            if (value == _appName) return;
            _appName = value;
            OnPropertyChanged(nameof(AppName));
        }
    }

    #endregion

    #region SystemId

    private string _systemId;

    public string SystemId
    {
        get => _systemId;
        set
        {
            if (value == _systemId) return;
            _systemId = value;
            OnPropertyChanged(nameof(SystemId));
        }
    }

    #endregion

    public LazyLocalizationString CopyrightInfo { get; }

    #region OpenFossDocumentCommand

    private readonly string _fossFileName;

    public RelayCommand OpenFossDocumentCommand { get; }

    private void OpenFossDocument()
        => HelpMenuViewModel.Instance?.OpenHelpDoc(FossDocumentPath);

    private bool CanOpenFossDocument()
        => HelpMenuViewModel.Instance != null && CalrefenFile.Exists(FossDocumentPath);

    /// <summary>
    /// Null whenever the help menu singleton is missing; both command methods check that singleton
    /// first.
    /// </summary>
    private string? FossDocumentPath =>
        HelpMenuViewModel.Instance == null ? null : System.IO.Path.Combine(HelpMenuViewModel.Instance.HelpDocDirectory, _fossFileName);

    #endregion
}
