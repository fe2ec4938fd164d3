/*
 * Draws a horizontal row of task names, each with a thin bar beneath, and colours the current
 * task's bar blue. Setting either TcTaskList or CurrentTask runs the same rebuild. The rebuild
 * reads both properties, clears the row, recreates one small panel per task and scrolls to the end
 * nearer the current task.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tool.TestCenter.View.Controls
{
    /// <summary>
    /// Interaction logic for TcTaskProgressUserControl.xaml
    /// </summary>
    public partial class TcTaskProgressUserControl
    {
        public TcTaskProgressUserControl()
        {
            InitializeComponent();
        }

        // List of tasks
        public static readonly DependencyProperty TcTaskListProperty =
           DependencyProperty.Register("TcTaskList", typeof(ObservableCollection<string>), typeof(TcTaskProgressUserControl),
               new PropertyMetadata(TcTaskListChanged));

        /// <summary>
        /// Only assigning a new collection reaches this callback; adding or removing items in the
        /// same collection does not rebuild the row, since no collection change handler is
        /// attached.
        /// </summary>
        private static void TcTaskListChanged(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            if (aD is TcTaskProgressUserControl c)
            {
                c.CreateSubElementsVersion(c.TcTaskList);
            }
        }

        public ObservableCollection<string> TcTaskList
        {
            get => (ObservableCollection<string>)GetValue(TcTaskListProperty);
            set => SetValue(TcTaskListProperty, value);
        }

        // Current task
        public static readonly DependencyProperty TcCurrentTaskProperty =
           DependencyProperty.Register("CurrentTask", typeof(string), typeof(TcTaskProgressUserControl),
               new PropertyMetadata(CurrentTaskChanged));
        /// <summary>
        /// Reuses the list rebuild so the highlight moves; the new value is read back through
        /// CurrentTask.
        /// </summary>
        private static void CurrentTaskChanged(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            if (aD is TcTaskProgressUserControl c)
            {
                c.CreateSubElementsVersion(c.TcTaskList);
            }
        }

        public string CurrentTask
        {
            get => (string)GetValue(TcCurrentTaskProperty);
            set => SetValue(TcCurrentTaskProperty, value);
        }

        public void CreateSubElementsVersion(ObservableCollection<string> list)
        {
            // Nothing is drawn or scrolled until a list is set, even if CurrentTask changes first.
            if (list == null)
            {
                return;
            }

            TaskListStackPanel.Children.Clear();

            string result = string.Empty;

            foreach (string task in list)
            {
                var stackpanel = new StackPanel()
                {
                    MinWidth = 60
                };

                var tasknameblock =
                    new TextBlock()
                    {
                        Text = task,
                        FontSize = 12,
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(6, 6, 6, 6)
                    };

                // Bars for other tasks get no fill, so they paint nothing but still take 2 units
                // of height, keeping the names aligned.
                var taskrect =
                    new Rectangle
                    {
                        Height = 2
                    };

                // Ordinal, case-sensitive match; with duplicate names every match is highlighted,
                // but scrolling uses the first occurrence.
                if (CurrentTask != null && CurrentTask.Equals(task))
                {
                    taskrect.Fill = Brushes.CornflowerBlue;
                    result = task;
                }

                stackpanel.Children.Add(tasknameblock);
                stackpanel.Children.Add(taskrect);

                TaskListStackPanel.Children.Add(stackpanel);
            }

            // Scroll to current task
            int index = list.IndexOf(result);
            // Example: with 5 tasks, 5 / 2 = 2, so index 2 or later scrolls right and index 0 or 1
            // scrolls left; with no match, IndexOf gives -1 unless a task name is empty, so the
            // row scrolls left.
            if (index >= (list.Count / 2))
            {
                MyScrollViewer.ScrollToRightEnd();
            }
            else
            {
                MyScrollViewer.ScrollToLeftEnd();
            }
        }
    }
}
