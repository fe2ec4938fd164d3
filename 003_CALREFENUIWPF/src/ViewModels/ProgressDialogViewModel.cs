/*
 * Presents a progress dialog by using a MessageDialogProgressbarViewModel as the dialog content
 * and exposing its progress and message through IProgressDisplay. Reads and writes go straight to
 * that content, so Content must stay that type, or the casts throw.
 */
using CALREFEN.Common;
using CALREFEN.Babel;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class ProgressDialogViewModel : MessageDialogViewModel, IProgressDisplay
    {
        public double Progress
        {
            get
            {
                return ((MessageDialogProgressbarViewModel)Content).Progress;
            }
            set
            {
                // The value is compared with the content's current value; on a change, both the
                // content and this dialog raise PropertyChanged.
                if (value == Progress)
                {
                    return;
                }

                ((MessageDialogProgressbarViewModel)Content).Progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public LazyLocalizationString ProgressMessage
        {
            get
            {
                return ((MessageDialogProgressbarViewModel)Content).ProgressMessage;
            }
            set
            {
                if (Equals(value, ProgressMessage))
                {
                    return;
                }

                ((MessageDialogProgressbarViewModel)Content).ProgressMessage = value;
                OnPropertyChanged(nameof(ProgressMessage));
            }
        }

        public void SetProgress(double progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Omitting the message sets it to null, so SetProgressAndMessage(0.5) moves progress to
        /// 0.5 and clears any earlier message.
        /// </summary>
        public void SetProgressAndMessage(double progress, LazyLocalizationString progressMessage = null)
        {
            Progress = progress;
            ProgressMessage = progressMessage;
        }

        public ProgressDialogViewModel(object symbol, string caption, string message, params MessageDialogButtonViewModel[] buttons)
            : base(MessageDialogStyle.Common, symbol, caption, message, new MessageDialogProgressbarViewModel(), buttons)
        {
        }
    }
}
