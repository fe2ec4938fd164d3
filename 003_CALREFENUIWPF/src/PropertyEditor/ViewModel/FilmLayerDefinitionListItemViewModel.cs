/*
 * Wraps one film layer definition as a list entry, turning its fields into a localizable title and
 * a one-line summary. The constructor stores the position first and then calls Update, which
 * rebuilds both texts from the model. Name and Info raise a change notification only when the new
 * value differs from the stored one. Index is set only in the constructor, so Update never changes
 * the shown layer number.
 */
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class FilmLayerDefinitionListItemViewModel : ListItemViewModelBase<FilmLayerDefinitionListViewModel, FilmLayerDefinitionListItemViewModel>
    {
        private LazyLocalizationString _name;
        private LazyLocalizationString _info;

        public FilmLayerDefinition Model { get; private set; }

        public int Index { get; private set; }

        public LazyLocalizationString Name
        {
            get => _name;
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public LazyLocalizationString Info
        {
            get => _info;
            set
            {
                if (value == _info) return;
                _info = value;
                OnPropertyChanged();
            }
        }


        public void Update(FilmLayerDefinition model)
        {
            Model = model;
            // Index is zero-based, so index 0 reads "Layer 1". A layer without a material file
            // shows an empty material name instead of failing.
            Name = new LocalizableText("Layer {0} - Material: {1}", Index + 1, Model.InputMaterialFile != null ? Model.InputMaterialFile.Name : "");
            Info = new LocalizableText("Wavelength range: [{0}, {1}] / Thickness range: [{2}, {3}] / Signal Noise Ratio: {4} / Peak Filter: {5} {6} / Is sum peak: {7}"
                , Model.LowerWavelengthLimit
                , Model.UpperWavelengthLimit
                , Model.InputLowerLimit
                , Model.InputUpperLimit
                , Model.InputSignalNoiseBehavior
                , Model.PeakFilter
                , Model.NumberOfPeak
                , Model.IsSumPeak
            );
        }


        public FilmLayerDefinitionListItemViewModel(FilmLayerDefinition model, int index, ICommand doubleClickCommand)
        {
            Index = index;
            // Index must be set before Update, because Update builds the name from it.
            Update(model);
            LeftDoubleClickCommand = doubleClickCommand;
        }
    }
}
