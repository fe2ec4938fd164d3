/*
 * Maps task ids to task and view model types and creates task instances on demand. At construction
 * it scans the executing assembly by reflection for task types and ContentViewModelBase subclasses
 * that carry a TaskNameAttribute, and fills the id-to-type caches. It then creates every task
 * marked DeveloperTask into an index-ordered cache. CreateTaskByDbIdentifier keeps one instance
 * per id, and the first creation also builds the matching view model and stores it in the
 * TcViewModelManager singleton under the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow;

public class TcTaskFactory
{
    private static readonly object SyncRoot = new object();
    /// <summary>
    /// One task instance per id, filled on demand. Failed creations are not cached, so they are
    /// tried again on the next request.
    /// </summary>
    private readonly Dictionary<string, Tasks.ITcTask> _taskCache;
    /// <summary>
    /// Task id to task type. On a duplicate id the first type found wins.
    /// </summary>
    private readonly Dictionary<string, Type> _taskIdentifierCache;
    /// <summary>
    /// Keyed by DeveloperTask index, so GetDeveloperTasks returns tasks in ascending index order.
    /// </summary>
    private SortedDictionary<int, Tasks.ITcTask> _developerTaskCache;
    private readonly TcViewModelManager _viewModelManager;
    /// <summary>
    /// Task id to view model type. Ids with no page type are absent from this cache, and creating
    /// their tasks fails.
    /// </summary>
    private readonly Dictionary<string, Type> _vmIdentifierCache;

    public TcTaskFactory()
    {
        _taskCache = new Dictionary<string, Tasks.ITcTask>();
        _taskIdentifierCache = new Dictionary<string, Type>();
        _vmIdentifierCache = new Dictionary<string, Type>();
        _developerTaskCache = new SortedDictionary<int, Tasks.ITcTask>();
        _viewModelManager = TcViewModelManager.Instance;
        TcTaskMultipleIdsError = new List<string>();

        // The order matters: building developer tasks looks ids up in the caches that the first
        // call fills.
        PopulateTaskIdentifierCache();
        PopulateDeveloperTaskCache();
    }

    public bool HasDeveloperTasks()
    {
        return _developerTaskCache.Count > 0;
    }

    public List<string> TcTaskMultipleIdsError { get; private set; }

    private static string DefaultContext => "TcTaskFactory";

    private void PopulateTaskIdentifierCache()
    {
        // GetInterface matches by name, so any interface named ITcTask qualifies. Only types with
        // an attribute of exactly TaskNameAttribute, not a subclass of it, are kept.
        var taskTypes = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.GetInterface("ITcTask") != null).Where(type =>
            type.GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault() != null);

        // The attribute filter is deferred and runs again over the type array each time the loop
        // below enumerates it.
        var viewModelTypes = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(ContentViewModelBase))).Where(type =>
            type.GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault() != null);

        foreach (var taskType in taskTypes)
        {
            var dbIdentifier = taskType.GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault()?.Name;
            if (dbIdentifier is null)
            {
                LogWarn("No dbIdentifier exists for " + taskType.Name);
                continue;
            }

            Type viewModelType;
            // Registrar tasks build their UI inside the generic page, so they never need a page of
            // their own.
            if (taskType.IsSubclassOf(typeof(TcTaskRegistrar)))
            {
                // ViewModelType not needed as we are working with a GenericTestCenterViewModel
                viewModelType = typeof(GenericTestCenterViewModel);
            }
            else
            {
                // Takes the first page whose TaskNameAttribute name equals the task's id.
                viewModelType = viewModelTypes.Where(type => type.GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault()
                    .Name == dbIdentifier).FirstOrDefault();
                // A task derived from another task, with no page of its own, shows its base task's page.
                viewModelType ??= viewModelTypes.Where(type => type.GetCustomAttributes(true).OfType<TaskNameAttribute>().FirstOrDefault()?.Name == taskType.BaseType?.GetCustomAttributes(true).OfType<TaskNameAttribute>().FirstOrDefault()?.Name).FirstOrDefault();
            }

            // On a duplicate id the first type found wins and the id is recorded in
            // TcTaskMultipleIdsError; the later type is skipped, keeping the first view model.
            if (_taskIdentifierCache.TryGetValue(dbIdentifier, out _))
            {
                TcTaskMultipleIdsError.Add(dbIdentifier);
                continue;
            }
            else
            {
                _taskIdentifierCache.Add(dbIdentifier, taskType);
            }

            // The task type is already registered at this point, so the id resolves a type, but
            // creating its task logs an error and returns null.
            if (viewModelType == null)
            {
                LogWarn("No ViewModel exists for Non-Generic Task: " + taskType.Name + " with ID: " + dbIdentifier);
                continue;
            }

            _vmIdentifierCache.Add(dbIdentifier, viewModelType);
        }
    }

    private void PopulateDeveloperTaskCache()
    {
        foreach (var taskType in _taskIdentifierCache.Values)
        {
            var developerTask = taskType.GetCustomAttributes(true).Where(a => a.GetType() == typeof(DeveloperTask)).Select(a => a as DeveloperTask).FirstOrDefault();
            if (developerTask is null)
            {
                continue;
            }

            // Every cached type has a named TaskNameAttribute, so this index-based fallback id is
            // always replaced by the attribute name.
            var dbIdentifier = $"DeveloperTask idx={developerTask.Index}";
            if (taskType.GetCustomAttributes(true).Where(a => a.GetType() == typeof(TaskNameAttribute)).Select(a => a as TaskNameAttribute).FirstOrDefault()
                is { } taskName)
            {
                dbIdentifier = taskName.Name;
            }

            // Developer tasks are created eagerly, which also builds their view models and stores
            // them in the manager.
            var taskInstance = CreateTaskByDbIdentifier(dbIdentifier);
            if (taskInstance is null)
            {
                continue;
            }

            taskInstance.UsedAsDeveloperTask = true;
            // Example of a collision: with indexes 1 and 3 taken, a second task with index 1 is
            // stored under 4, one past the current maximum.
            if (_developerTaskCache.ContainsKey(developerTask.Index))
            {
                var max = _developerTaskCache.Keys.Max();
                LogWarn($"Order index {developerTask.Index} of developer task '{taskInstance.DatabaseIdentifier}' will be replaced by {max + 1}");
                developerTask.Index = max + 1;
            }

            _developerTaskCache.Add(developerTask.Index, taskInstance);
        }
    }

    /// <summary>
    /// Builds a new task and view model on each call, so callers go through
    /// CreateTaskByDbIdentifier to get one instance per id. If the view model type is missing, the
    /// task already constructed is dropped and null is returned.
    /// </summary>
    private Tasks.ITcTask CreateViewModelAndTaskByDbIdentifier(string dbIdentifier)
    {
        ContentViewModelBase viewModel = null;
        _taskIdentifierCache.TryGetValue(dbIdentifier, out var type);
        if (type == null)
        {
            LogError("No Type found in _taskIdentifierCache for " + dbIdentifier);
            return null;
        }

        var task = (Tasks.ITcTask)Activator.CreateInstance(type);
        _vmIdentifierCache.TryGetValue(dbIdentifier, out var viewModelType);
        if (viewModelType == null)
        {
            LogError("No Type found in _vmIdentifierCache for " + dbIdentifier);
            return null;
        }

        viewModel = (ContentViewModelBase)Activator.CreateInstance(viewModelType);
        // The page drives the task it was created for, also where it is its base task's page.
        viewModel.DBIdentifier = dbIdentifier;
        // Registrar tasks attach their UI elements to the new view model through a UILink.
        if (task is TcTaskRegistrar)
        {
            (task as TcTaskRegistrar)?.InitializeUiElements(new UILink(viewModel as IGenericTestCenterViewModel));
        }

        task.TestCenterApplicationController = TestCenterTestManager.Instance.TestCenterApplicationController;
        // The manager keeps the first view model stored under an id and ignores later ones.
        _viewModelManager.AddViewModelToStore(dbIdentifier, viewModel);
        return task;
    }

    public Tasks.ITcTask CreateTaskByDbIdentifier(string dbIdentifier)
    {
        if (_taskCache.TryGetValue(dbIdentifier, out var task))
        {
            return task;
        }

        task = CreateViewModelAndTaskByDbIdentifier(dbIdentifier);
        if (task is not null)
        {
            _taskCache.Add(dbIdentifier, task);
        }

        return task;
    }

    /// <summary>
    /// Returns a new list in ascending index order that holds the same instances as the task cache.
    /// </summary>
    public List<Tasks.ITcTask> GetDeveloperTasks()
    {
        if (!HasDeveloperTasks())
        {
            return new List<Tasks.ITcTask>();
        }

        var tasks = new List<Tasks.ITcTask>();
        foreach (var task in _developerTaskCache.Values)
        {
            tasks.Add(task);
        }

        return tasks;
    }

    /// <summary>
    /// The logging helpers fall back to the factory's own context name when none is given.
    /// </summary>
    private static void LogInfo(string message, string context = null)
    {
        context ??= DefaultContext;
        TcLog4NetWrapper.LogInfo(message, context);
    }

    private static void LogWarn(string message, string context = null)
    {
        context ??= DefaultContext;
        TcLog4NetWrapper.LogWarn(message, context);
    }

    private static void LogError(string message, string context = null)
    {
        context ??= DefaultContext;
        TcLog4NetWrapper.LogError(message, context);
    }

    private static void LogError(Exception e, string context = null)
    {
        context ??= DefaultContext;
        TcLog4NetWrapper.LogError(e, context);
    }
}
