/*
 * Wraps one numerical channel of an equipment object as a selectable list row that shows the
 * channel's latest reading and sends typed values to it. The row follows the channel's Name and
 * LastData through weak PropertyChanged listeners, so the channel's events do not keep the row
 * alive. It mirrors the channel's IsEnabled through a one-way binding. The owning list calls
 * Update on each polling tick, and Update reads the channel only when this row's own polling flag
 * is on. Setting OutValue writes to the channel at once, and reading and writing both lock on the
 * row so they never overlap.
 */
using System;
using System.Collections.Generic;

using System.Windows.Input;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Data;

using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Extentions;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Platform;
using CALREFEN.Platform.Windows;

using CALREFEN.GalmeDor.Base;
using System.ComponentModel.Design;

namespace CALREFEN.GalmeDor.ViewModels
{
    /// <summary>
    /// Implements IWeakEventListener so that PropertyChangedEventManager can deliver the
    /// subscriptions made in the constructor through ReceiveWeakEvent.
    /// </summary>
    public class MeasurementNumericalChannelListItemViewModel : ViewModelBase, IWeakEventListener
    {
        #region Closure
        private string _name;
        private bool _isPollingEnabled;
        private bool _isSelected;
        private double? _outValue;

        #endregion // Closure

        public ObservableComposable Composable { get; private set; }
        /// <summary>
        /// Evaluated on every access rather than cached, and Write, Update and UpdateInValue all go
        /// through it.
        /// </summary>
        public ObservableNumericalChannel NumericalChannel { get { return Composable.AsNumericalChannel; } }

        public MeasurementNumericalChannelListViewModel List { get; private set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsPollingEnabled
        {
            get { return _isPollingEnabled; }
            set
            {
                if (value == _isPollingEnabled)
                {
                    return;
                }

                _isPollingEnabled = value;
                OnPropertyChanged("IsPollingEnabled");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Only the owning list sets this, from its SelectedItem setter, and the equality guard
            // keeps a repeated assignment from raising the event again.
            internal set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Selection goes through the list so that its setter can clear the previously selected
        /// row.
        /// </summary>
        private void Select()
        {
            List.SelectedItem = this;
        }

        /// <summary>
        /// Combines the channel's flag with the list-wide IsWritingEnabled and has no backing
        /// field, so the list raises the change for every row through
        /// NotifyIsWritablePropertyChanged.
        /// </summary>
        public bool IsWritable 
        { 
            get { return NumericalChannel.IsWritable && List.IsWritingEnabled; }
        }

        internal void NotifyIsWritablePropertyChanged()
        {
            OnPropertyChanged("IsWritable");
        }

        /// <summary>
        /// Kept in a field so the one-way binding from Composable.IsEnabled to IsEnabled stays
        /// referenced for the row's lifetime.
        /// </summary>
        private readonly PropertyBinding _isEnabledBinding;
        private bool _isEnabled = true;
        public bool IsEnabled 
        { 
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public NumericValueFrequencyLimitedVieweModel InValue { get; private set; }

        /// <summary>
        /// Unlike the other setters, this one has no equality guard, so assigning the same value
        /// again still raises OutValue and writes it to the channel again.
        /// </summary>
        public double? OutValue
        {
            get { return _outValue; }
            set
            {
                _outValue = value;
                OnPropertyChanged("OutValue");
                Write();
            }
        }

        /// <summary>
        /// Takes the same lock as Update, so a write never runs while this row is being read. A
        /// null OutValue writes nothing. Channel parameters are applied before each write. Any
        /// exception is logged and swallowed, and OutValue keeps the value that failed.
        /// </summary>
        private void Write()
        {
            lock(this)
            {
                try
                {
                    var value = _outValue;
                    if (value == null)
                    {
                        return;
                    }

                    NumericalChannel.ApplyParameters();
                    NumericalChannel.Write((double)value);

                    return;
                }
                catch (Exception ex)
                {
                    ErrorLogViewModel.Instance.AddError(null, ex);
                }
            }
        }
        
        /// <summary>
        /// A failure turns polling off for this row alone. The list catches nothing from here, so
        /// the other rows keep being polled.
        /// </summary>
        public void Update()
        {
            if (!IsPollingEnabled)
            {
                return;
            }

            lock(this)
            {
                try
                {
                    if (((IIsInitialized)NumericalChannel.NumericalChannel).IsInitialized)
                    {
                        NumericalChannel.Read();
                    }
                    // Runs even when no read happened, so InValue is refreshed from whatever
                    // LastData the channel currently holds.
                    UpdateInValue();
                }
                catch (Exception ex)
                {
                    IsPollingEnabled = false;
                    ErrorLogViewModel.Instance.AddError(null, ex);
                }
            }
        }

        public MeasurementNumericalChannelListItemViewModel(ObservableComposable numericalChannel, MeasurementNumericalChannelListViewModel list)
        {
            Composable = numericalChannel;
            List = list;
            Name = Composable.Name;
            InValue = new NumericValueFrequencyLimitedVieweModel();
            
            PropertyChangedEventManager.AddListener(Composable, this, "Name");
            // Listens on the same object as Composable, here reached through the parameter name.
            PropertyChangedEventManager.AddListener(numericalChannel, this, "LastData");

            SelectCommand = new RelayCommand(Select);

            // One-way, so the channel's IsEnabled drives the row, and setting IsEnabled on the row
            // is not pushed back to the channel.
            _isEnabledBinding = new PropertyBinding(Composable, "IsEnabled", this, "IsEnabled",
                BindingMode.OneWay, null, null, null);
        }

        #region IWeakEventListener Members

        /// <summary>
        /// Events from any other manager, and property names other than these two, are ignored but
        /// still reported as handled by returning true.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(PropertyChangedEventManager))
            {
                return true;
            }
            
            PropertyChangedEventArgs args = (PropertyChangedEventArgs)e;
            if (args.PropertyName == "Name")
            {
                Name = Composable.Name;
            }
            else if (args.PropertyName == "LastData")
            {
                UpdateInValue();
            }

            return true;
        }

        private void UpdateInValue()
        {
            // Data of any other type, or no data at all, leaves InValue null.
            var value = NumericalChannel.LastData as NumericalChannelData;
            InValue.Value = value?.Data;
        }
        #endregion // IWeakEventListener Members
    }
    
    /// <summary>
    /// Holds the latest reading as a nullable double and raises Value only when it actually
    /// changes.
    /// </summary>
    public class NumericValueFrequencyLimitedVieweModel : ControlledUpdateFrequencyViewModelBase
    {
        #region Properties

        #region Value

        private double? _value;
        public double? Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                {
                    return;
                }

                _value = value;
                OnPropertyChanged("Value");
            }
        }
        
        #endregion // Value

        #endregion // Properties
    }
}
