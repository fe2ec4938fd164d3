/*
 * Live on/off state of one digital channel bit, with the places that use it; each change of On is
 * notified to bindings at a limited rate and raised at once through OnChanged.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public class DigitalChannelBitStateViewModel : ControlledUpdateFrequencyViewModelBase
    {
        #region Fields

        private bool _on;
        private List<DigitalChannelBitSateUsageViewModel>? _usages;

        #endregion

        #region Constructors

        public DigitalChannelBitStateViewModel(int? index)
        {
            Index = index;
        }

        #endregion


        #region Public interface

        public int? Index { get; }

        /// <summary>
        /// Raised synchronously on every actual change of On, without the rate limiting applied to
        /// the property notification.
        /// </summary>
        public event EventHandler? OnChanged;

        public bool On
        {
            get => _on;
            set
            {
                if (value == _on) { return; }

                _on = value;
                OnPropertyChangedFrequencyLimited("On");

                InvokeOnChanged();
            }
        }

        private void InvokeOnChanged()
        {
            OnChanged?.Invoke(this, EventArgs.Empty);
        }

        public List<DigitalChannelBitSateUsageViewModel>? Usages
        {
            get => _usages;
            set
            {
                // Reference comparison, so changing the same list in place raises no notification;
                // assign a new list instead.
                if (value == _usages) { return; }

                _usages = value;
                OnPropertyChanged(nameof(Usages));
            }
        }

        #endregion
    }
}
