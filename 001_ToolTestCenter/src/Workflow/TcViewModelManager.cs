/*
 * Process-wide store of content view models keyed by task id, behind a singleton created on first
 * use. TcTaskFactory adds each view model as it creates the matching task, and lookups by id
 * return it later.
 */
using System.Collections.Generic;
using Tool.TestCenter.ViewModel.Component;

namespace Tool.TestCenter.Workflow;

public class TcViewModelManager
{
    private static readonly object SyncRoot = new object();

    private Dictionary<string, ContentViewModelBase> _vmStore;

    private static TcViewModelManager _instance;

    public static TcViewModelManager Instance
    {
        get
        {
            if (_instance is null)
            {
                lock (SyncRoot)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance.
                    if (_instance is null)
                    {
                        _instance = new TcViewModelManager();
                    }
                }
            }

            return _instance;
        }
    }

    public TestCenterCentralViewModel TestCenterCentralViewModel { get; set; }

    /// <summary>
    /// The constructor is public, so other instances can exist besides Instance, each with its own
    /// store.
    /// </summary>
    public TcViewModelManager()
    {
        _vmStore = new Dictionary<string, ContentViewModelBase>();
    }

    public void AddViewModelToStore(string id, ContentViewModelBase vm)
    {
        // The first view model added for an id is kept, and later adds for that id are ignored.
        if (_vmStore.ContainsKey(id))
        {
            return;
        }

        _vmStore.Add(id, vm);
    }

    public ContentViewModelBase GetViewModelById(string id)
    {
        // Unknown ids return null.
        _vmStore.TryGetValue(id, out var tmpVm);
        return tmpVm;
    }
}
