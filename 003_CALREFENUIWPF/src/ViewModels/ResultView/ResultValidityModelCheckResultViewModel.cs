/*
 * Holds the validity check result shown for a displayed result. On open it shows a placeholder
 * message at once, then replaces Message with the trace text built by the parent
 * ResultValidityViewModel.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using System.Threading.Tasks;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultValidityModelCheckResultViewModel : ModelCheckResultViewModel
    {
        private LazyLocalizationString _info;
        public LazyLocalizationString Info
        {
            get => _info;
            set
            {
                if (value == _info) return;
                _info = value;
                OnPropertyChanged(nameof(Info));
            }
        }

        private readonly ResultValidityViewModel _parent;

        public ResultValidityModelCheckResultViewModel(ModelCheckResult model, ResultValidityViewModel parent) : base(model)
        {
            _parent = parent;
        }

        protected override bool OnOpen()
        {
            Message = "Fetching information...".ToLocalizableText();

            // The trace is built on a started task and OnOpen returns true without waiting, so the
            // placeholder stays until GetTrace finishes.
            Task.Factory.StartNew(() => { Message = _parent.GetTrace(); });

            return true;
        }
    }
}
