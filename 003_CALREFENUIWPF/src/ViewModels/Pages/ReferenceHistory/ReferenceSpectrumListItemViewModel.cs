/*
 * Represents one spectrum in a reference spectrum list. The variable name is a letter derived from
 * the list index. The header is the result label with its "{0} -" prefix removed. Assigning a
 * spectrum writes status into the result object itself: spectral status flags become result flags
 * and an error level, and a fresh ResultID is set.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Controls;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceSpectrumListItemViewModel : ListItemViewModelBase<ReferenceSpectrumListViewModel, ReferenceSpectrumListItemViewModel>
    {
        private ISpectrumResult _spectrum;


        public ReferenceSpectrumListItemViewModel(ISpectrumResult spectrum, int i)
        {
            // Assigned through the property setter, so the flag translation and new ResultID
            // happen before the header and info are built.
            Spectrum     = spectrum;
            // Index 0 gives "a" and index 2 gives "c"; indices above 25 run past the lowercase
            // letters.
            VariableName = ((char)('a' + i)).ToString();

            // With a null spectrum, Header and Info stay null.
            if (Spectrum != null)
            {
                LocalizableText label = spectrum.Info.ResultLabel.ToLocalizableText();
                // A label such as "{0} - Foo" becomes "Foo", and the original parameters are kept.
                var headerText = new LocalizableText(false,
                    label.Message.Replace("{0} -", "")
                        .Trim()
                    , label.Parameters);
                Header = new LazyLocalizationString(headerText);
                Info = new(spectrum.Value.ExtendedInfo);
            }

            // The command flips IsSelected, so one binding both selects and deselects the row.
            ToggleSelectionCommand = new(() => IsSelected = !IsSelected);
        }


        #region Properties
        public ISpectrumResult Spectrum 
        { 
            get => _spectrum;
            set
            {
                if (ReferenceEquals(_spectrum, value)) return;
                _spectrum = value;

                // The setter modifies the assigned result object, not a copy held here.
                // Manipulated adds its flag independently of validity. Invalid takes precedence
                // over unsafe: it sets Error to -1 cast to ToleranceLevel along with the Invalid
                // flag, and only a non-invalid spectrum can get the Unsafe flag.
                var calcResult = Spectrum as ISpectrumResult;
                var statusFlags = calcResult?.Value?.ExtendedInfo;
                if (statusFlags != null)
                {
                    if (statusFlags.StatusFlags.HasFlag(Common.Constants.SpectralStatusFlags.Manipulated))
                        calcResult.ResultFlags |= ResultFlags.Manipulated;

                    if (statusFlags.IsInvalid)
                    {
                        calcResult.Error = (ToleranceLevel)(-1);
                        calcResult.ResultFlags |= ResultFlags.Invalid;
                    }
                    else if (statusFlags.IsUnsafe)
                        calcResult.ResultFlags |= ResultFlags.Unsafe;
                }

                // Each newly assigned spectrum gets a new identifier, overwriting any ResultID
                // already on its Info.
                if (_spectrum != null) _spectrum.Info.ResultID = Guid.NewGuid();

                OnPropertyChanged();
            }
        }

        public SpectrumInformationTreeViewModel Info { get; }

        public string VariableName { get; }

        public LazyLocalizationString Header { get; }

        public RelayCommand ToggleSelectionCommand { get; }

        #endregion
    }
}
