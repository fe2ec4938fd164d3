/*
 * Keeps a boolean "Alive" output tag moving so that the other side can see the driver is running.
 * In Toggle mode, a background task writes true, waits DelayMilliseconds, then writes false, and
 * repeats until the token is cancelled. In the mirror modes, an input tag with the same name
 * triggers a delayed write of the same value or its inverse. The base runtime calls RegisterTags
 * before SubscribeToEvents. UnsubscribeFromEvents cancels the token that both the loop and pending
 * mirror writes wait on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Toolkit.Composables
{
    [ComposableTypeAttribute(ComposableKind.DriverComponent, "SignalAliveTagMappedIOFunction", "SignalAliveTagMappedIOFunction")]
    public class SignalAliveTagMappedIOFunction:TagMappedIOFunctionBase
    {
        #region Public Properties
        [Property("Mode", "SignalAlive_Mode_Name", "General", "SignalAlive_Mode_Description", DefaultValue = SignalAliveMode.Toggle, SortOrder = 5)]
        public SignalAliveMode Mode { get; set; }

        [Property("DelayMilliseconds", "SignalAlive_DelayMilliseconds_Name", "General", "SignalAlive_DelayMilliseconds_Description", 2000, 50, 3600000, SortOrder = 6)]
        public int DelayMilliseconds { get; set; }

        #endregion

        protected override IEnumerable<TagMappedIOFunctionRuntimeBase> CreateRuntimes(TagMappedIOFunctionInitializationContext context)
        {
            yield return new SignalAliveTagMappedIOFunctionRuntime(this);
        }
    }

    public class SignalAliveTagMappedIOFunctionRuntime:TagMappedIOFunctionRuntimeBase
    {
        public const string TagName = "Alive";
        private TagMappedCommunicationTag _inputTag;
        private TagMappedCommunicationTag _outputTag;
        private CancellationTokenSource? _cts;

        public SignalAliveTagMappedIOFunctionRuntime(SignalAliveTagMappedIOFunction function)
        {
            Function = function;
        }

        public SignalAliveTagMappedIOFunction Function { get; }

        #region Protected Methods

        protected override void RegisterTags()
        {
            // The input tag exists only in the mirror modes; in Toggle mode _inputTag stays null
            // and no change handler is attached.
            if (Function.Mode == SignalAliveMode.MirrorSame || Function.Mode == SignalAliveMode.MirrorInverse)
            {
                _inputTag = RegisterInputTag<bool>(TagName);
                if (_inputTag != null)
                {
                    _inputTag.OnChange = OnInputChanged;
                }
            }

            // Input and output share the tag name but are registered through different
            // configuration base paths (input and output).
            _outputTag = RegisterOutputTag<bool>(TagName);
        }

        protected override void SubscribeToEvents()
        {
            // A fresh source per subscription lets a re-initialized runtime start a new loop after
            // the previous one was cancelled.
            _cts = new CancellationTokenSource();

            if (Function.Mode == SignalAliveMode.Toggle)
            {
                var ct = _cts?.Token ?? CancellationToken.None;
                Task.Run(async () =>
                {
                    var outputValue = true;
                    while (!ct.IsCancellationRequested)
                    {
                        _outputTag?.Write(outputValue);
                        // Cancellation makes Task.Delay throw, which ends the loop inside the task
                        // rather than waiting for the next check.
                        await Task.Delay(Function.DelayMilliseconds, ct);
                        outputValue = !outputValue;
                    }
                });
            }
        }
        protected override void UnsubscribeFromEvents()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
        #endregion

        #region Private Methods
        private void OnInputChanged()
        {
            // Anything other than a boxed true, including null, counts as false.
            var inputValue = Equals(_inputTag?.Read(), true);
            // The output value is fixed before the delay, so the write reflects the input at the
            // moment of the change. Pending writes wait on the current token, so unsubscribing
            // cancels them.
            var outputValue = Function.Mode == SignalAliveMode.MirrorSame ? inputValue : !inputValue;
            var ct = _cts?.Token ?? CancellationToken.None;
            Task.Run(async () =>
            {
                await Task.Delay(Function.DelayMilliseconds, ct);
                _outputTag?.Write(outputValue);
            });
        }
        #endregion
    }
}
