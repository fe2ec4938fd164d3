/*
 * Drives the command tree tab. On the first tab change it asks the controller for all commands,
 * groups them under category nodes, and sorts both levels by name. Selecting a command node copies
 * that command's properties into a new collection shown in the property grid, and when that
 * command finishes a run, its result properties replace the grid contents. Get/Set availability is
 * recomputed from the connection state, the selection and the command's running flag. Every live
 * logger message is posted into the main window's message list on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using Tool.CenServiceTool.Commands;
using Tool.CenServiceTool.Localization;

namespace Tool.CenServiceTool.ViewModels
{
    public class CommandsViewModel : TreeViewModelBase<CommandsViewModel, CommandViewModelBase>, INotifyingTab
    {
        private readonly CommandController Controller;
        private CommandViewModel selectedCommand;
        private PropertyCollection selectedPropertyCollection;
        private List<CommandViewModel> commands;
        /// <summary>
        /// Keeps at most 1000 entries. InitCommands registers it with the global Logger.
        /// </summary>
        private AdvancedQueueLogger liveLogger;


        public CommandViewModel SelectedCommand
        {
            get => selectedCommand;
            set
            {
                // Setting goes through UpdateCommand, which raises notifications even when the
                // same command is set again.
                UpdateCommand(value);
            }
        }

        /// <summary>
        /// Both commands are null until a command has been selected.
        /// </summary>
        public ICommand RunGetCommand => selectedCommand?.GetCommand;
        public ICommand RunSetCommand => selectedCommand?.SetCommand;

        /// <summary>
        /// Reading IsGetCmd creates the selected command's object if it does not exist yet.
        /// </summary>
        public bool CanRunGet => MainWindowViewModel.Current.Connection.ConnectionState && selectedCommand != null && selectedCommand.IsGetCmd && !selectedCommand.IsRunning;

        public bool CanRunSet => MainWindowViewModel.Current.Connection.ConnectionState && selectedCommand != null && selectedCommand.IsSetCmd && !selectedCommand.IsRunning;

        public List<CommandViewModel> Commands => commands;
        public PropertyGridViewModel PropertyGrid { get; private set; }

        public PropertyCollection PropertyCollection
        {
            get => selectedPropertyCollection;
        }

        public CommandsViewModel()
        {
            this.ExpansionMode = TreeExpansionMode.AllExpanded;
            Controller = new CommandController(this);
            liveLogger = new AdvancedQueueLogger()
            {
                MaxEntries = 1000
            };
        }

        public void InitCommands()
        {
            commands = Controller.FindCommands();
            var categories = new UIObservableCollection<CommandViewModelBase>();
            // Sorting by name first puts each category's children in name order. For example, A
            // and C in category X and B in category Y give X: A, C and Y: B.
            commands.OrderBy(o => o.Name).ForEach(c =>
            {
                // find existing category group
                var cat = c.Category;

                // Categories are matched by an exact, case-sensitive comparison of caption
                // strings.
                var category = (CommandCategoryViewModel) categories.OfType<CommandCategoryViewModel>().FirstOrDefault(ci => ci.Caption.Equals(cat));
                if (category == null) {
                    category = new CommandCategoryViewModel(cat);
                    category.SubItems = new UIObservableCollection<CommandViewModelBase>();
                    categories.Add(category);
                }
                CommandViewModel item = c;
                category.SubItems.Add(item);
            });


            // Groups are created in first-seen order, so category nodes are sorted by caption only
            // here, after grouping.
            this.Items = new UIObservableCollection<CommandViewModelBase>(categories.OrderBy(i => i.Caption));
            // Removing before adding keeps a single selection handler.
            SelectedItemChanged -= OnSelectedCommandsTreeItemChanged;
            SelectedItemChanged += OnSelectedCommandsTreeItemChanged;
            // NotifyUpdate writes to PropertyGrid, which is created here, so selection handling
            // depends on InitCommands having run.
            PropertyGrid = new PropertyGridViewModel();
            MainWindowViewModel.Current.Messages.AddMessage($"Command reflection ready. Found {this.Commands.Count} commands.");

            // Unlike the selection handler, this subscription and the logger registration are not
            // removed first, so each further call adds another of each.
            liveLogger.QueueChanged += OnLiveLogChanged;
            liveLogger.SetLogLevel(LogLevel.Verbose);
            Logger.AddLogger(liveLogger);
        }

        private void OnLiveLogChanged(object sender, EventArgs<LoggerMessage> e)
        {
            // Log entries are queued onto the application dispatcher at DataBind priority, keeping
            // each entry's own timestamp.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    MainWindowViewModel.Current.Messages.AddMessage(e.Value.Timestamp, e.Value.Message, true);
                }));
        }

        private void OnSelectedCommandsTreeItemChanged(object sender, EventArgs e)
        {
            // An empty selection or a category node leaves the current command as it is.
            CommandViewModelBase item = SelectedItem;
            if (item == null || item is CommandCategoryViewModel)
                return;

            SelectedCommand = item as CommandViewModel;
        }

        /// <summary>
        /// Get/Set enablement is raised on every notification (connect refreshes the tabs,
        /// disconnect selects a tab). The rest runs only while Items is still null, so the commands
        /// are discovered once, on the first tab change.
        /// </summary>
        public void OnTabChanged(PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CanRunGet));
            OnPropertyChanged(nameof(CanRunSet));
            if (Items != null)
                return;

            InitCommands();
            OnPropertyChanged(nameof(Items));
        }

        private void UpdateCommand(CommandViewModel newSelectedCommand)
        {
            // Reselecting the same command skips rebuilding its copy of the properties but still
            // notifies.
            if (newSelectedCommand != selectedCommand)
            {
                selectedCommand = newSelectedCommand;
                // The Properties getter creates the command instance if needed.
                RecreateCommandProperties(selectedCommand.Properties);
                selectedCommand.OnResultAvailable -= OnCommandOnResultAvailable;
                selectedCommand.OnResultAvailable += OnCommandOnResultAvailable;
            }

            NotifyUpdate();
        }

        private void RecreateCommandProperties(PropertyCollection newProperties)
        {
            // Each call builds a fresh collection, so the grid is handed a new object to display.
            selectedPropertyCollection = new PropertyCollection();
            selectedPropertyCollection.AddRange(newProperties);
        }

        private void NotifyUpdate()
        {
            OnPropertyChanged(nameof(RunGetCommand));
            OnPropertyChanged(nameof(RunSetCommand));
            OnPropertyChanged(nameof(SelectedCommand));
            OnPropertyChanged(nameof(CanRunGet));
            OnPropertyChanged(nameof(CanRunSet));
            // The grid receives the rebuilt collection after the other notifications have been
            // raised.
            PropertyGrid.ObjectToDisplay = PropertyCollection;
            OnPropertyChanged(nameof(PropertyGrid));
        }

        private void OnCommandOnResultAvailable(object sender, PropertyCollection properties)
        {
            // The run's read-back properties replace the copy made on selection.
            RecreateCommandProperties(properties);
            NotifyUpdate();
        }

    }
}
