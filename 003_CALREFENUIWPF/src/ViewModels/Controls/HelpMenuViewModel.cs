/*
 * Builds the help popup's commands: one entry for each configured document key whose PDF is found,
 * plus optional about and contact entries. Populate runs before every opening, so the file lookup
 * uses the culture current at that moment. Documents open in a reader located relative to the
 * entry assembly's directory. OpenHelpDocByKey lets other code run an entry's command by its key.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.IO;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public partial class HelpMenuViewModel : ContextCommandsPopupViewModel
{
    #region Static properties

    public static HelpMenuViewModel? Instance { get; private set; }

    public string HelpDocDirectory { get; set; }

    /// <summary>
    /// Used as the only key when the constructor gets no key list.
    /// </summary>
    public static string ZenlelioLicenseActivationManualKey { get; set;  } = "ZENLELIO_License_Activation_Manual";

    #endregion

    private readonly string[] _helpDocFilenameKeys;
    private readonly PopupViewModelBase? _aboutBox;
    private readonly PopupViewModelBase? _contactInformationPopup;
    private readonly string _pdfReaderExe;

    public string Title { get; } = "?";

    public HelpMenuViewModel(PopupViewModelBase? aboutBox, PopupViewModelBase? contactInformationPopup, string? helpDocKeys, string pdfReaderExe = "PDF\\SumatraPDF.exe") : base(Array.Empty<ContextCommandModel>())
    {
        Instance = this;

        OnBeforeOpen = Populate;

        var calrefenAssemblyDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location) ?? "";
        HelpDocDirectory = Path.Combine(calrefenAssemblyDirectory, "Documentation");

        // Keys are separated by semicolons and empty parts are dropped, so "A;;B;" yields A and B.
        _helpDocFilenameKeys = !string.IsNullOrEmpty(helpDocKeys) ? helpDocKeys.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) : new[] { ZenlelioLicenseActivationManualKey };
        _aboutBox = aboutBox;
        _contactInformationPopup = contactInformationPopup;
        // A relative reader path resolves against the assembly directory; an absolute one is kept
        // as is, because Path.Combine returns a rooted second argument unchanged.
        _pdfReaderExe = Path.Combine(calrefenAssemblyDirectory, pdfReaderExe);
    }

    #region Program flow helpers

    public void Populate()
    {
        // A new collection on each call, so entries never pile up over repeated openings.
        Items = new UIObservableCollection<PopupListItemViewModel<ContextCommandModel>>();

        foreach (var helpDocFilenameKey in _helpDocFilenameKeys)
        {
            var localDocumentDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "ZENLELIO\\ZENLELIO License Management\\doc");
            var fileName = GetHelpDocFileName(new[] { HelpDocDirectory, localDocumentDirectory }, helpDocFilenameKey, out var title);
			
            // Keys with no matching file get no menu entry.
            if (!string.IsNullOrEmpty(fileName) && title != null)
            {
				AddItem(new ContextCommandModel(title, new RelayCommand(() => OpenHelpDoc(fileName, _pdfReaderExe)), helpDocFilenameKey));
			}
        }
        if (_aboutBox != null)
        {
            AddItem(new ContextCommandModel());
            AddItem(new ContextCommandModel("VersionsInfo".ToLocalizableText(), _aboutBox.OpenCommand));
        }
        if (_contactInformationPopup is not null)
        {
            AddItem(new ContextCommandModel());
            AddItem(new ContextCommandModel("ContactInfo".ToLocalizableText(), _contactInformationPopup.OpenCommand));
        }
    }

    /// <summary>
    /// Directories are searched in order. Within each one, the file for Babel's current two-letter
    /// language comes before the English file. Example: key Manual under German tries Manual_de.pdf
    /// and then Manual_EN.pdf in the first directory before moving to the second.
    /// </summary>
    internal static string GetHelpDocFileName(string[] directories, string fileNameKey, out LocalizableText? title)
    {
        foreach (var targetPath in directories)
        {
            var fileName = $"{fileNameKey}_{Babel.Babel.CurrentCulture.TwoLetterISOLanguageName}.pdf";
            var cfn = Path.Combine(targetPath, fileName);
            if (CalrefenFile.Exists(cfn))
            {
                title = new LocalizableText(fileNameKey);
                return cfn;
            }

            fileName = $"{fileNameKey}_EN.pdf";
            cfn = Path.Combine(targetPath, fileName);
            if (CalrefenFile.Exists(cfn))
            {
                // The English fallback's title is the key's localized text followed by "(EN)".
                title = new LocalizableText(false, $"{{0}} {{1}}", new LocalizableText(fileNameKey), "(EN)");
                return cfn;
            }
        }
        // When no file is found, the result is an empty path and a null title, which Populate
        // skips.
        title = null;
        return "";
    }

    public void OpenHelpDoc(string filename)
    {
        OpenHelpDoc(filename, _pdfReaderExe);
    }

    /// <summary>
    /// Opens the document in the given PDF reader; without a reader, in the program the system
    /// associates with the file. An empty file name opens nothing.
    /// </summary>
    private static void OpenHelpDoc(string filename, string pdfReaderExe)
    {
        if (string.IsNullOrEmpty(filename))
            return;

        // The file name is quoted so that a path with spaces reaches the reader as one argument.
        System.Diagnostics.Process.Start(string.IsNullOrEmpty(pdfReaderExe)
            ? new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true }
            : new System.Diagnostics.ProcessStartInfo(pdfReaderExe, $"\"{filename}\""));
    }

    public void OpenHelpDocByKey(string helpDocKey)
    {
        // Finds only entries added by the last Populate. An unknown key, or a document that was
        // not found, does nothing.
        var model = Items.FirstOrDefault(x => x.Model.Id == helpDocKey)?.Model;
        model?.Command?.Execute(null);
    }

    #endregion
}
