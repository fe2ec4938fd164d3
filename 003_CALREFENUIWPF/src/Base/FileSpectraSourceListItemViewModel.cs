/*
 * Represents one spectrum file in a source list; the file is read only the first time Spectrum is
 * requested, and the first spectrum it contains is kept.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.IO;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base
{
    public class FileSpectraSourceListItemViewModel : SpectraSourceListItemViewModelBase
    {
        #region Private fields

        private Spectrum _spectrum;

        #endregion Private fields


        #region Constructors

        public FileSpectraSourceListItemViewModel(string fullPath, string name, DateTime timeStamp) : base(name, timeStamp)
        {
            this.FullPath = fullPath;
        }

        #endregion Constructors


        #region Properties

        public string FullPath
        {
            get;
        }

        public override Spectrum Spectrum
        {
            get
            {
                // A failed read leaves the field null, so every later access tries to read the
                // file again.
                if (this._spectrum == null)
                {
                    try
                    {
                        var spectra = SpectralFilePersistenceService.Read(this.FullPath.ToSpectralFileType(), this.FullPath);
                        // An empty result makes First throw, and that exception is caught and
                        // logged like any other read error.
                        this._spectrum = spectra.First();
                    }
                    catch (Exception ex)
                    {
                        // On any failure the error goes to the shared error log and null is
                        // returned; callers such as the file database treat null as a file that
                        // could not be opened.
                        ErrorLogViewModel.Instance.AddError("Reading spectrum from file failed".Localize(), ex);
                    }
                }
                return this._spectrum;
            }
        }

        #endregion Properties
    }
}
