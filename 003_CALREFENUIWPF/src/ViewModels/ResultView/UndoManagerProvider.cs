/*
 * Hands out one UndoManagerViewModel per ViewSetting instance, so repeated calls with the same
 * model get the same manager while both objects are still alive. Both model and manager are held
 * only by weak references, so this provider keeps neither alive. Entries whose targets were
 * collected are removed during lookups, under a lock on the list.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Provider for <see cref="UndoManagerViewModel"/>.
    /// </summary>
    public class UndoManagerProvider
    {
        /// <summary>
        /// <see cref="IResultViewEditorsByModelProvider"/> that is passed to each created <see cref="UndoManagerViewModel"/>.
        /// </summary>
        public IResultViewEditorsByModelProvider EditorsProvider
        {
            get; private set;
        }

        readonly List<Tuple<WeakReference<ViewSetting>, WeakReference<UndoManagerViewModel>>> _undoManagersByModel =
            new List<Tuple<WeakReference<ViewSetting>, WeakReference<UndoManagerViewModel>>>();

        /// <summary>
        /// Constructor of <see cref="UndoManagerProvider"/>.
        /// </summary>
        public UndoManagerProvider(IResultViewEditorsByModelProvider editorsProvider)
        {
            EditorsProvider = editorsProvider;
        }

        /// <summary>
        /// Gets or creates the <see cref="UndoManagerViewModel"/> for the given <paramref name="model"/>.
        /// </summary>
        public UndoManagerViewModel GetOrCreateUndoManager(ViewSetting model)
        {
            // A null model gets null, and nothing is stored.
            if (model == null)
                return null;
            lock (_undoManagersByModel)
            {
                for (int i = 0; i < _undoManagersByModel.Count; i++)
                {
                    var tuple = _undoManagersByModel[i];
                    // If only the manager was collected, the entry is dropped, and this model
                    // later gets a new, empty manager.
                    if (!tuple.Item1.TryGetTarget(out var curModel) || !tuple.Item2.TryGetTarget(out var undoManager))
                    {
                        _undoManagersByModel.RemoveAt(i);
                        // Stepping back keeps the entry that shifted into slot i from being
                        // skipped.
                        i--;
                        continue;
                    }
                    // Models are matched by reference, not by value.
                    if (curModel == model)
                        return undoManager;
                }
                var newUndoManager = new UndoManagerViewModel(EditorsProvider);
                _undoManagersByModel.Add(new Tuple<WeakReference<ViewSetting>, WeakReference<UndoManagerViewModel>>
                    (new WeakReference<ViewSetting>(model), new WeakReference<UndoManagerViewModel>(newUndoManager)));
                return newUndoManager;
            }
        }
    }
}
