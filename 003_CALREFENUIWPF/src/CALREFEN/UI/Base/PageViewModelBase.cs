/*
 * Base view model for pages shown in a FrameViewModel, with overridable activation hooks and two
 * unsaved-changes prompts. Each prompt shows a three-button dialog through a
 * MessageDialogHostViewModel and reacts to the user's choice. A navigation is vetoed by setting
 * Cancel on the FrameNavigationArgs passed in, so callers must hand in the args of the navigation
 * being decided. The save prompt runs the chosen action itself after the dialog returns, while the
 * apply prompt binds each action to its own button.
 */
namespace CALREFEN.UI.Base
{
    using CALREFEN.Babel;
    using CALREFEN.Common.UI;
    using CALREFEN.UI.WPF.Base;
    using CALREFEN.UI.WPF.Dialogs;
    using CALREFEN.UI.WPF.ViewModels;
    using System;
    using System.Threading.Tasks;

    public abstract class PageViewModelBase : ViewModelBase
    {
        private FrameViewModel _frame;

        public FrameViewModel Frame
        {
            get => _frame;
            // Raises PropertyChanged only when a different frame is assigned; the setter is
            // internal, so only this assembly can attach a page to a frame.
            internal set
            {
                if (value == _frame) return;
                _frame = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// By default these hooks allow activation and do nothing; derived pages override them to
        /// veto a navigation or react to it.
        /// </summary>
        public virtual bool CanActivate() => true;

        public virtual void OnBeforeActivate(FrameNavigationArgs args) { }
        public virtual void OnAfterActivate(FrameNavigationArgs args) { }
        public virtual void OnDeactivate(FrameNavigationArgs args) { }

        protected Task PromptForSaveAsync(MessageDialogHostViewModel dialogHost, FrameNavigationArgs args, Action saveAction, Action dontSaveAction, Action cancelAction = null)
        {
            // Uses the localized default question and a "Save" button header, then defers to the
            // static overload.
            return PromptForSaveAsync(dialogHost, "Do you want to save your changes?".Localize(), "Save".Localize(), args, saveAction, dontSaveAction, cancelAction);
        }

        protected static async Task PromptForSaveAsync(MessageDialogHostViewModel dialogHost, string message, string saveButtonHeader, FrameNavigationArgs args, Action saveAction, Action dontSaveAction, Action cancelAction = null)
        {
            var result = await dialogHost.ShowDialogAsync(MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, MessageDialogCommonSymbol.Save, "Save".Localize(), message,
                                                          DialogPriority.High, DialogBehavior.StayOpenedInBackground,
                                                          new MessageDialogButtonViewModel(saveButtonHeader),
                                                          new MessageDialogButtonViewModel("Don't Save".Localize()),
                                                          new MessageDialogButtonViewModel("Cancel".Localize(), null, true, true));
            // The dialog result is examined on a thread-pool thread. Button index 0 is the first
            // button, the save button, and any other choice that is not cancelled counts as don't
            // save.
            await Task.Run(() =>
                           {
                               try
                               {
                                   if (result.Canceled)
                                   {
                                       args.Cancel = true;
                                       cancelAction?.Invoke();
                                   }
                                   else if (result.ButtonIndex == 0)
                                   {
                                       try
                                       {
                                           saveAction?.Invoke();
                                       }
                                       catch (Exception e)
                                       {
                                           // A failing save is logged and turns into a cancelled
                                           // navigation, so the page stays active instead of being
                                           // left with its changes lost.
                                           ErrorLogViewModel.Instance.AddError(null, e);
                                           args.Cancel = true;
                                           cancelAction?.Invoke();
                                       }
                                   }
                                   else
                                   {
                                       dontSaveAction?.Invoke();
                                   }
                               }
                               finally
                               {
                                   // Closing in finally removes the dialog even when the
                                   // don't-save or cancel action throws; that exception then
                                   // faults the returned task.
                                   result.Dialog.Close();
                               }
                           });
        }

        protected Task PromptForApplyChangesAsync(MessageDialogHostViewModel dialogHost, FrameNavigationArgs args, Action applyAction, Action dontApplyAction, Action cancelAction = null)
        {
            // Each action is tied to its own button and closes the dialog before it runs; the
            // returned task is the dialog task itself.
            return dialogHost.ShowDialogAsync(MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, MessageDialogCommonSymbol.Acknowledge,
                                              "Apply".Localize(), "Do you want to apply your changes?".Localize(),
                                              DialogPriority.High,
                                              DialogBehavior.StayOpenedInBackground,
                                              new MessageDialogButtonViewModel("Apply".Localize(), applyAction, closeDialogBeforeActionIsExecuted: true),
                                              new MessageDialogButtonViewModel("Don't Apply".Localize(), dontApplyAction, closeDialogBeforeActionIsExecuted: true),
                                              new MessageDialogButtonViewModel("Cancel".Localize(), () =>
                                                                                                    {
                                                                                                        // The navigation is marked cancelled before the
                                                                                                        // optional callback runs, so the callback already
                                                                                                        // sees args.Cancel set.
                                                                                                        args.Cancel = true;
                                                                                                        cancelAction?.Invoke();
                                                                                                    }, true, true, true));
        }
    }
}
