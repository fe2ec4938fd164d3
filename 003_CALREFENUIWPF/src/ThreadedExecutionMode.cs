namespace CALREFEN.UI.WPF;

/// <summary>
/// The two app-thread modes differ only in whether the caller waits (Invoke) or returns at once
/// (BeginInvoke).
/// </summary>
public enum ThreadedExecutionMode
{
    /// <summary>
    /// Method call executes right in the calling thread - do not use for views!
    /// </summary>
    ExecuteInCurrentThread,

    /// <summary>
    /// Method call executes in new thread - do not use for views!
    /// </summary>
    ExecuteInNewThread,

    /// <summary>
    /// If the calling thread is the app thread, the method is called directly in the calling thread.
    /// Otherwise, invoke in the app thread.
    /// </summary>
    ExecuteOrInvokeInAppThread,

    /// <summary>
    /// If the calling thread is the app thread, the method is called directly in the calling thread.
    /// Otherwise, begin-invoke in the app thread.
    /// </summary>
    ExecuteOrBeginInvokeInAppThread,
}
