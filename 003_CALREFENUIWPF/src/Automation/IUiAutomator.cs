/*
 * Contract for handling one text automation request and passing its reply to a callback.
 */
using System;

namespace CALREFEN.UI.WPF.Automation;

public interface IUiAutomator
{
    void HandleRequest(string request, Action<string> enqueueResponse);
}
