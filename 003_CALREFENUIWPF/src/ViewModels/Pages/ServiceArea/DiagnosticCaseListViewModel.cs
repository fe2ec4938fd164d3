/*
 * Builds the row view models for a diagnostic case collection and holds the page that rows reach
 * through List.Page for the information provider and dialogs. CreateItem picks each row's type
 * from the case's runtime type.
 */
using System.Linq;

using CALREFEN.Interface;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class DiagnosticCaseListViewModel : ListViewModelBase<DiagnosticCaseListViewModel, DiagnosticCaseListItemViewModel>
    {
        public ServiceAreaPageViewModel Page { get; set; }

        public DiagnosticCaseListViewModel(ServiceAreaPageViewModel page, DiagnosticCaseCollection model)
        {
            Page = page;

            // The details section rebuilds this whole list on each activation and updates these
            // rows in place on each timer tick.
            Items = new UIObservableCollection<DiagnosticCaseListItemViewModel>(model.Select(CreateItem));
        }

        private static DiagnosticCaseListItemViewModel CreateItem(DiagnosticCase diagnosticCase)
        {
            // Checks run top to bottom and the first matching type wins, so if one case type
            // derives from another, the more derived check must come first. A case matching none
            // of them gets the plain base row, which holds only the shared header, state,
            // timestamp and error fields.
            if (diagnosticCase is SimpleDiagnosticCase sdc )
                return new SimpleDiagnosticCaseListItemViewModel(sdc);

            if (diagnosticCase is SystemInformationDiagnosticCase si)
                return new SystemInformationDiagnosticCaseListItemViewModel(si);

            if (diagnosticCase is MeasurementSystemInfoDiagnosticCase mis)
                return new MeasurementSystemInfoDiagnosticCaseListItemViewModel(mis);

            if (diagnosticCase is DeviceTestDiagnosticCase dt)
                return new DeviceTestDiagnosticCaseListItemViewModel(dt);

            if (diagnosticCase is DeviceInfoDiagnosticCase idi)
                return new DeviceInfoDiagnosticCaseListItemViewModel(idi);

            if (diagnosticCase is MeasurementHistoryInfoDiagnosticCase mhi)
                return new MeasurementHistoryInfoDiagnosticCaseListItemViewModel(mhi);

            if (diagnosticCase is EventHistoryInfoDiagnosticCase ehi)
                return new EventHistoryInfoDiagnosticCaseListItemViewModel(ehi);

            if (diagnosticCase is UsedConfigurationInfoDiagnosticCase ucci)
                return new UsedConfigurationInfoDiagnosticCaseListItemViewModel(ucci);

            if (diagnosticCase is ApplicationInfoDiagnosticCase aid)
                return new ApplicationInfoDiagnosticCaseListItemViewModel(aid);

            if (diagnosticCase is ApplicationTestDiagnosticCase atd)
                return new ApplicationTestDiagnosticCaseListItemViewModel(atd);

            return new DiagnosticCaseListItemViewModel(diagnosticCase);
        }
    }
}
