/*
 * Builds the detail view of one stored reference measurement from its full result. Everything is
 * computed once in the constructor, so the read-only properties reflect the model as it was passed
 * in. The title combines the parent page's type name with the local timestamp. The general
 * information holds either an OK message or an event or error text. For expert mode it builds a
 * categorized list with a raw-signal category and a brutto-signal category, the latter starting
 * selected. For simple mode it builds a single brutto item without the certificate and correction
 * spectra, with its first spectrum selected.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Popup;
using System.Linq;


namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceMeasurementDetailsViewModel : ViewModelBase
    {
        public ReferenceMeasurementDetailsViewModel(ReferenceHistoryPageViewModel parent, SpectralReferenceMeasurementResult model,
            MessageDialogHostViewModel dialogHost, Popup.PopupHostViewModel popupHost)
        {
            Parent = parent;
            Model  = model;

            Title = new LocalizableText("ReferenceHistoryPage_GeneralInformation_Title {0}{1}",
                                        parent.GetReferenceMeasurementTypeName(model.ReferenceMeasurementType),
                                        model.Timestamp.ToLocalTime());

            // An Ok level shows the localized OK message. Otherwise the referencing service builds
            // an event text from the unit name, whether the measurement was not used, the
            // tolerance level and the error message. If that call does not return a
            // LocalizableText, the plain error message string is used instead.
            string generalInformation = model.ToleranceLevel == ToleranceLevel.Ok
                ? (string)"ReferenceHistoryPage_GeneralInformation_MeasurementOK".ToLocalizableText() // "OK"
                : CalrefenReferencingService.GetEventTextForUnsafeOrInvalidReference(model.MeasurementUnitName, model.Used == false,
                                        model.ToleranceLevel, CalrefenReferencingService.GetErrorMessage(model)) is LocalizableText eventText
                    ? (string)eventText
                    : CalrefenReferencingService.GetErrorMessage(model); // fallback

            GeneralInformation = new LazyLocalizationString(generalInformation);

            var categorizedSpectra = new CategorizedSpectraListViewModel();

            // The raw category flattens each module's spectra into results labelled with the
            // module serial and a 1-based index, so the third spectrum of module X reads "Module:
            // X / #3". When RawData is null, the null-conditional passes null to the list. The
            // brutto category appends the five certificate and correction spectra to the result
            // spectra, dropping any whose Value is null.
            categorizedSpectra.Items = new UIObservableCollection<CategorizedSpectraListItemViewModel>
            {
                new
                (
                    "ReferenceHistory_RawSignalsHeader".ToLocalizableText(),
                    new ReferenceSpectrumListViewModel(model.RawData?.SelectMany(x => x.Select((y, i) => new SpectrumResult(y, new ResultDescription()
                    {
                        ResultLabel = $"Module: {x.ModuleSerial} / #{i + 1}",
                        ResultType = ResultType.SpectrumValue
                    }))), true),
                    dialogHost,
                    popupHost
                ),
                new
                (
                    "ReferenceHistory_BruttoSignalsHeader".ToLocalizableText(),
                    new ReferenceSpectrumListViewModel(model.Results.OfType<ISpectrumResult>().Concat(new ISpectrumResult[]
                    {
                        new SpectrumResult(model.MinimumCertificate, new ResultDescription()
                        {
                            ResultLabel = "MinimumCertificate",
                            ResultType = ResultType.SpectrumValue
                        }),
                        new SpectrumResult(model.MaximumCertificate, new ResultDescription()
                        {
                            ResultLabel = "MaximumCertificate",
                            ResultType = ResultType.SpectrumValue
                        }),
                        new SpectrumResult(model.AdditionalCorrectionR, new ResultDescription()
                        {
                            ResultLabel = "AdditionalCorrectionR",
                            ResultType = ResultType.SpectrumValue
                        }),
                        new SpectrumResult(model.AdditionalCorrectionT, new ResultDescription()
                        {
                            ResultLabel = "AdditionalCorrectionT",
                            ResultType = ResultType.SpectrumValue
                        }),
                        new SpectrumResult(model.RfbCertificate, new ResultDescription()
                        {
                            ResultLabel = "RfbCertificate",
                            ResultType = ResultType.SpectrumValue
                        })
                    }.Where(x => x.Value != null)), true),
                    dialogHost,
                    popupHost
                )
            };


            CategorizedSpectra = categorizedSpectra;
            // Index 1 is the brutto category, so the expert view opens on it rather than on raw
            // signals; this relies on the item order built above.
            CategorizedSpectra.SelectedItem = CategorizedSpectra.Items[1];

            
            // Unlike the expert brutto category, this list holds only the result spectra, without
            // certificates or corrections, and runs in non-expert mode.
            SimpleModeItem = new("ReferenceHistory_BruttoSignalsHeader".ToLocalizableText(),
                                 new ReferenceSpectrumListViewModel(model.Results.OfType<ISpectrumResult>(), expertMode: false),
                                 dialogHost, popupHost);

            // FirstOrDefault leaves the selection null when the model has no spectrum results.
            SimpleModeItem.Spectra.SelectedItem = SimpleModeItem.Spectra.Items.FirstOrDefault();
        }


        #region Properties

        /// <summary>
        /// Used in the constructor to resolve the localized type name for the title.
        /// </summary>
        public ReferenceHistoryPageViewModel Parent { get; }

        public SpectralReferenceMeasurementResult Model { get; }

        public CategorizedSpectraListItemViewModel SimpleModeItem { get; }

        public LazyLocalizationString Title { get; }

        public LazyLocalizationString GeneralInformation { get; }

        public CategorizedSpectraListViewModel CategorizedSpectra { get; }

        #endregion
    }
}
