/*
 * Filters the reference history summaries and keeps the row collection in sync with them. The
 * filter popup receives the parent page's Update as its change callback. Update reads the popup's
 * current editor values and narrows the array in sequence by type, then validity, then acceptance.
 * It then merges the result into Items: rows whose timestamp matches an incoming summary are
 * updated in place, and new ones are created. The rows are ordered newest first.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceMeasurementListViewModel: ListViewModelBase<ReferenceMeasurementListViewModel, ReferenceMeasurementListItemViewModel>
    {
        public ReferenceMeasurementListViewModel(ReferenceHistoryPageViewModel parent)
        {
            Parent = parent;
            Filter = new(parent.Update);
        }

        #region Properties

        public ReferenceHistoryPageViewModel Parent { get; }

        public ReferenceMeasurementListFilterPopupViewModel Filter { get; }


        public void Update(ReferenceMeasurementQuickInfo[] model)
        {
            // Complete uses HasFlag with the combined mask, which requires both the Maximum and
            // the Minimum bits. A Maximum|Minimum entry passes, while a Maximum-only entry does
            // not. The Maximum, Minimum and Internal cases use exact equality, so a combined type
            // is excluded from them. A value matching no case leaves the array unchanged.
            switch ((ReferenceHistoryTypeFilter)Filter.TypeFilter.Value)
            {
                case ReferenceHistoryTypeFilter.Complete:
                    model = model.Where(x => x.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.Maximum | ReferenceMeasurementType.Minimum)).ToArray();
                    break;
                case ReferenceHistoryTypeFilter.Maximum:
                    model = model.Where(x => x.ReferenceMeasurementType == ReferenceMeasurementType.Maximum ).ToArray();
                    break;
                case ReferenceHistoryTypeFilter.Minimum:
                    model = model.Where(x => x.ReferenceMeasurementType == ReferenceMeasurementType.Minimum ).ToArray();
                    break;
                case ReferenceHistoryTypeFilter.Internal:
                    model = model.Where(x => x.ReferenceMeasurementType == ReferenceMeasurementType.Internal).ToArray();
                    break;
                case ReferenceHistoryTypeFilter.All:
                    break;
            }

            // Validity maps Valid to Ok, Unsafe to Warning and Invalid to Error tolerance levels.
            switch ((ReferenceHistoryValidityFilter)Filter.ValidityFilter.Value)
            {
                case ReferenceHistoryValidityFilter.Valid:
                    model = model.Where(x => x.ToleranceLevel == ToleranceLevel.Ok).ToArray();
                    break;
                case ReferenceHistoryValidityFilter.Unsafe:
                    model = model.Where(x => x.ToleranceLevel == ToleranceLevel.Warning).ToArray();
                    break;
                case ReferenceHistoryValidityFilter.Invalid:
                    model = model.Where(x => x.ToleranceLevel == ToleranceLevel.Error).ToArray();
                    break;
                case ReferenceHistoryValidityFilter.All:
                    break;
            }

            // Accepted keeps entries not marked rejected; Rejected keeps only the rejected ones.
            switch ((ReferenceHistoryAcceptanceFilter)Filter.AcceptanceFilter.Value)
            {
                case ReferenceHistoryAcceptanceFilter.Accepted:
                    model = model.Where(x => x.Rejected == false).ToArray(); break;
                case ReferenceHistoryAcceptanceFilter.Rejected:
                    model = model.Where(x => x.Rejected).ToArray(); break;
                case ReferenceHistoryAcceptanceFilter.All: break;
            }
            

            // Existing rows are matched to incoming summaries by equal Timestamp; matched rows get
            // Update, and unmatched summaries get a new row. DateTime.MaxValue minus the timestamp
            // yields a TimeSpan that shrinks as the timestamp grows, so ascending order puts the
            // newest first. For example, 11:00 yields a smaller span than 10:00 and sorts ahead of
            // it.
            ListUpdateHelper.UpdateItems
            (
                Items,
                items => { Items = items; },
                source: model,
                (x, y) => x.Timestamp == y.Timestamp,
                itemKeySelector: item => item.Model,
                createFunc: itemModel => new(itemModel),
                updateFunc: (item, itemModel) => item.Update(itemModel),
                orderBy: item => DateTime.MaxValue - item.Model.Timestamp
            );
        }

        #endregion
    }
}
