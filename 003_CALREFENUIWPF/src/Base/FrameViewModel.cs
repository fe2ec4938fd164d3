/*
 * Keeps a stack of page view models and moves between them one request at a time, exposing the top
 * page as Content. Each public request method only enqueues a navigate or go-back request under a
 * lock on the queue and starts ProcessRequests on a new task. A processing flag lets one worker
 * dequeue at a time, and that worker waits for NavigateAsync or GoBackAsync to finish before
 * taking the next request. Those two methods run the page hooks, change the stack, then update
 * CanGoBack and Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base;

public class FrameViewModel : ViewModelBase
{
    private PageViewModelBase? _content;
    public PageViewModelBase? Content
    {
        get => _content;
        private set
        {
            // Setting the same page again raises neither PropertyChanged nor ContentChanged.
            if (value == _content)
                return;

            _content = value;
            OnPropertyChanged(nameof(Content));
            InvokeContentChanged();
        }
    }

    public event EventHandler? ContentChanged;

    private void InvokeContentChanged()
    {
        this.ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    private bool _canGoBack;
    public bool CanGoBack
    {
        get => _canGoBack;
        private set
        {
            if (value == _canGoBack)
                return;

            _canGoBack = value;
            OnPropertyChanged(nameof(CanGoBack));
            UpdateCommands(GoBackCommand);
        }
    }

    private void UpdateCanGoBack()
    {
        // True whenever any page is stacked, even when the only page is the current one; going
        // back from there empties the stack and sets Content to null.
        CanGoBack = PageStack.Count > 0;
    }

    public RelayCommand GoBackCommand { get; }

    public FrameViewModel()
    {
        // The command only queues a one-step go-back; its can-execute reads CanGoBack, which the
        // setter hands to UpdateCommands on each change.
        this.GoBackCommand = new RelayCommand(() => this.RequestGoBack(), () => this.CanGoBack);
    }

    protected override IEnumerable<ViewModelBase> EnumerateReferencedViewModelsNonRecursive()
    {
        // Returns the live stack, not a copy, current page first.
        return this.PageStack;
    }

    #region Navigation

    /// <summary>
    /// The top is the current page, and enumeration runs from top to bottom, which the TakeWhile
    /// step counts below rely on. Push and Pop take a lock on the stack itself.
    /// </summary>
    public Stack<PageViewModelBase> PageStack { get; } = new();

    /// <summary>
    /// This queue and _processingRequest are only read or written under a lock on the queue. The
    /// flag is set from dequeue until that request's task has finished.
    /// </summary>
    private readonly Queue<NavigationRequestBase> _navigationRequests = new();
    private bool _processingRequest;

    public bool IsNavigating
    {
        get
        {
            lock (_navigationRequests)
            {
                // Stays true until the queue is empty and the last request has finished, not
                // merely been dequeued.
                return _navigationRequests.Any() || _processingRequest;
            }
        }
    }

    public bool Contains(PageViewModelBase page)
    {
        lock (this.PageStack)
        {
            return this.PageStack.Contains(page);
        }
    }

    /// <summary>
    /// This only queues the move. onSuccess runs only if CanActivate allowed the page and no
    /// deactivate hook cancelled.
    /// </summary>
    public void RequestNavigate(PageViewModelBase target, Action? onSuccess = null, bool canCancel = true)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));

        lock (_navigationRequests)
        {
            _navigationRequests.Enqueue(new NavigateRequestBase { CanCancel = canCancel, OnSuccess = onSuccess, Target = target });
        }
        // Extra starts do no work: ProcessRequests returns at once when another worker holds the
        // flag or the queue is empty.
        Task.Factory.StartNew(ProcessRequests);
    }

    public void RequestGoBack(Action? onSuccess = null, bool canCancel = true)
    {
        this.RequestGoBack(1, onSuccess, canCancel);
    }

    /// <summary>
    /// numSteps is not checked here. GoBackAsync rejects values below zero or above the stack size
    /// when the request runs, and onSuccess is not called in that case.
    /// </summary>
    public void RequestGoBack(int numSteps, Action? onSuccess = null, bool canCancel = true)
    {
        lock (_navigationRequests)
        {
            _navigationRequests.Enqueue(new GoBackRequestBase() { CanCancel = canCancel, OnSuccess = onSuccess, NumSteps = numSteps });
        }
        Task.Factory.StartNew(ProcessRequests);
    }

    public void RequestGoBack(Type type, Action? onSuccess = null, bool canCancel = true)
    {
        // Counts pages from the top until the first instance of type. With stack C, B, A (top
        // first) and type matching only A, TakeWhile counts C and B, so two steps leave A current.
        // With no match the count equals the stack size, and every page is popped.
        lock (this.PageStack)
        {
            this.RequestGoBack(
                this.PageStack.TakeWhile(x => !type.IsInstanceOfType(x)).Count(),
                onSuccess,
                canCancel);
        }
    }

    public void RequestGoBack(PageViewModelBase page, Action? onSuccess = null, bool canCancel = true)
    {
        if (page == null)
            throw new ArgumentNullException(nameof(page));

        // Same count by reference. If page is not on the stack, the count covers all pages and the
        // frame is emptied.
        lock (this.PageStack)
        {
            this.RequestGoBack(
                this.PageStack.TakeWhile(x => x != page).Count(),
                onSuccess,
                canCancel);
        }
    }

    public void RequestClear(Action? onSuccess = null, bool canCancel = true)
    {
        lock (this.PageStack)
        {
            lock (_navigationRequests)
            {
                // NumSteps is fixed at enqueue time, so pages pushed by earlier queued requests
                // are left in place. With two pages stacked and a navigate still queued, the clear
                // pops only two of the three.
                _navigationRequests.Enqueue(new GoBackRequestBase { CanCancel = canCancel, OnSuccess = onSuccess, NumSteps = PageStack.Count });
            }
        }
        Task.Factory.StartNew(ProcessRequests);
    }

    private void ProcessRequests()
    {
        NavigationRequestBase request;

        lock (_navigationRequests)
        {
            // Returns when another worker holds the flag; that worker starts a fresh pass when it
            // finishes.
            if (!_navigationRequests.Any() || _processingRequest)
                return;

            _processingRequest = true;
            request = _navigationRequests.Dequeue();
        }

        if (request is GoBackRequestBase goBackRequest)
        {
            // Waiting here keeps _processingRequest set until the move has finished, so the next
            // queued request sees the stack this one left behind. WaitAny does not rethrow, so a
            // go-back with more steps than pages left still frees the queue.
            Task.WaitAny(this.GoBackAsync(goBackRequest.NumSteps, goBackRequest.CanCancel, goBackRequest.OnSuccess));
        }
        else
        {
            var navigateRequest = (NavigateRequestBase)request;
            this.NavigateAsync(navigateRequest.Target!, navigateRequest.CanCancel, navigateRequest.OnSuccess).Wait();
        }

        lock (_navigationRequests)
        {
            _processingRequest = false;
            // Requests enqueued meanwhile may have had their own start return early at the flag
            // check, so a new pass is scheduled here.
            if (_navigationRequests.Any())
            {
                Task.Factory.StartNew(ProcessRequests);
            }
        }
    }

    private Task NavigateAsync(PageViewModelBase page, bool canCancel, Action? onSuccess)
    {
        // A page that refuses activation is dropped: nothing is pushed, no hooks run and onSuccess
        // is not called.
        if (!page.CanActivate())
        {
            return TaskUtils.FromResult(0);
        }

        return Task.Factory.StartNew(() =>
        {
            // One args object goes to every hook, so a Cancel set by the current page's
            // OnDeactivate is seen below.
            var args = new FrameNavigationArgs(FrameNavigationMethod.Navigate, this.Content, page, canCancel);
            try
            {
                try
                {
                    // Skipped on the first navigation, when no page is shown yet. A throwing hook
                    // is logged and does not stop the move.
                    this.Content?.OnDeactivate(args);
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(this.Content?.GetType().Name + " deactivate on navigate failed.", ex);
                }

                // Stops before the new page is touched, leaving the stack and Content unchanged.
                if (args.Cancel)
                    return;

                // Frame is set before OnBeforeActivate so the hook can already reach this frame.
                page.Frame = this;
                try
                {
                    page.OnBeforeActivate(args);
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(page.GetType().Name + " before activate on navigate failed.", ex);
                }

                lock (this.PageStack)
                {
                    this.PageStack.Push(page);
                }
                // The stack and CanGoBack change before Content, so ContentChanged handlers find
                // the new page on top.
                this.UpdateCanGoBack();
                this.Content = page;

                try
                {
                    page.OnAfterActivate(args);
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(page.GetType().Name + " after activate on navigate failed.", ex);
                }

                if (onSuccess != null)
                {
                    // The callback runs on its own task and is not awaited, so the worker may
                    // already be processing the next request while it runs.
                    Task.Factory.StartNew(onSuccess);
                }
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("Page navigation failed.", ex);
                page.Frame = null;
            }
        });
    }

    private Task GoBackAsync(int numSteps, bool canCancel, Action? onSuccess)
    {
        return Task.Factory.StartNew(() =>
        {
            // This exception is raised inside the task and ends it faulted; ProcessRequests does
            // not rethrow it.
            if (numSteps < 0 || numSteps > this.PageStack.Count)
                throw new ArgumentOutOfRangeException(nameof(numSteps), numSteps, $"Only {PageStack.Count} page(s) on stack.");

            if (numSteps == 0)
            {
                if (onSuccess != null)
                    Task.Factory.StartNew(onSuccess);

                return;
            }

            // Target is the page left on top after numSteps pops: with C, B, A and two steps it is
            // A, and with three it is null. The same args serve every step.
            var args = new FrameNavigationArgs(FrameNavigationMethod.GoBack, this.Content, this.PageStack.Skip(numSteps).FirstOrDefault(), canCancel);

            try
            {
                // Each step deactivates the top page, pops it and activates the page revealed.
                // With two steps over C, B, A, page B is activated and then deactivated again
                // before A.
                while (numSteps-- > 0)
                {
                    try
                    {
                        this.PageStack.Peek().OnDeactivate(args);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogViewModel.Instance.AddError(this.Content!.GetType().Name + " deactivate on go back failed.", ex);
                    }

                    // A cancel from any step's hook ends the loop, and pages already popped are
                    // not pushed back.
                    if (args.Cancel)
                        return;

                    // Frame is cleared before the pop, while Peek still returns this page.
                    this.PageStack.Peek().Frame = null;
                    lock (this.PageStack)
                    {
                        this.PageStack.Pop();
                    }

                    var previous = this.PageStack.Any() ? this.PageStack.Peek() : null;
                    if (previous != null)
                    {
                        try
                        {
                            previous.OnBeforeActivate(args);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogViewModel.Instance.AddError(previous.GetType().Name + " before activate on go back failed.", ex);
                        }

                        try
                        {
                            previous.OnAfterActivate(args);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogViewModel.Instance.AddError(previous.GetType().Name + " after activate on go back failed.", ex);
                        }
                    }
                }

                this.UpdateCanGoBack();
                // Content changes once, after the last pop, to the new top page or to null when
                // the stack is empty.
                this.Content = this.PageStack.FirstOrDefault();

                if (onSuccess != null)
                    Task.Factory.StartNew(onSuccess);
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("Page navigation failed.", ex);
            }
        });
    }

    #endregion Navigation

    /// <summary>
    /// Holds the data for one queued request; CanCancel goes into the navigation args, and
    /// OnSuccess is started on its own task after success.
    /// </summary>
    private abstract class NavigationRequestBase
    {
        public bool CanCancel { get; set; }
        public Action? OnSuccess { get; set; }
    }

    private class GoBackRequestBase : NavigationRequestBase
    {
        public int NumSteps { get; set; }
    }

    private class NavigateRequestBase : NavigationRequestBase
    {
        public PageViewModelBase? Target { get; set; }
    }
}
