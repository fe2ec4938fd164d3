/*
 * Holds the workflow's current task title, current task and task list for a progress bar, and
 * InitializeViewModelInfos reads all three from the workflow controller. Setting TaskList also
 * recomputes ShortenedTaskList, which holds the tasks after the current one.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using Tool.TestCenter.Workflow;

namespace Tool.TestCenter.ViewModel.Component
{
    using System.Collections.ObjectModel;
    using System.Linq;

    public class ProgressBarViewModel : ViewModelBase
    {
        private CALREFEN.Babel.LazyLocalizationString _currentTaskTitle;
        private CALREFEN.Babel.LazyLocalizationString _currentTask;
        private ObservableCollection<CALREFEN.Babel.LazyLocalizationString> _taskList;
        private ObservableCollection<CALREFEN.Babel.LazyLocalizationString> _shortenedTaskList;

        public ProgressBarViewModel() {
        }

        public CALREFEN.Babel.LazyLocalizationString CurrentTaskTitle
        {
            get
            {
                return _currentTaskTitle;
            }
            set
            {
                _currentTaskTitle = value;
                OnPropertyChanged(nameof(CurrentTaskTitle));
            }
        }

        public CALREFEN.Babel.LazyLocalizationString CurrentTask
        {
            get
            {
                return _currentTask;
            }
            set
            {
                _currentTask = value;
                OnPropertyChanged(nameof(CurrentTask));
            }
        }

        public ObservableCollection<CALREFEN.Babel.LazyLocalizationString> ShortenedTaskList
        {
            get
            {
                return _shortenedTaskList;
            }
            private set
            {
                _shortenedTaskList = value;
                OnPropertyChanged(nameof(ShortenedTaskList));
            }
        }

        public ObservableCollection<CALREFEN.Babel.LazyLocalizationString> TaskList
        {
            get
            {
                return _taskList;
            }
            set
            {
                _taskList = value;
                UpdateShortenedTaskList();
                OnPropertyChanged(nameof(TaskList));
            }
        }

        private void UpdateShortenedTaskList()
        {
            // Keeps the tasks after CurrentTask: with 5 tasks and CurrentTask at index 1, it takes
            // the last 5 - 2 = 3. If CurrentTask is not in the list, IndexOf gives -1 and every
            // task is kept. TaskList must not be null here.
            var shortList = TaskList.TakeLast(TaskList.Count - (TaskList.IndexOf(CurrentTask) + 1));
            ShortenedTaskList = new ObservableCollection<CALREFEN.Babel.LazyLocalizationString>(shortList);
        }

        public void InitializeViewModelInfos(TestCenterWorkflowControllerBase wfc)
        {
            CurrentTaskTitle = wfc.GetCurrentTaskTitle();
            // CurrentTask is set before TaskList because the TaskList setter computes the
            // shortened list from it.
            CurrentTask = wfc.GetCurrentTaskName();
            TaskList = wfc.GetTaskNames();
        }
    }
}
