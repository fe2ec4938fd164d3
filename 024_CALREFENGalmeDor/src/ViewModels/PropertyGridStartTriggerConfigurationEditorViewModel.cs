/*
 * Edits a digital I/O or start-trigger configuration held by a property descriptor. The editor
 * offers a channel choice, a trigger edge and one check box per channel bit, and keeps a one-line
 * summary. UpdateFromSource reads the descriptor's value into these properties. It runs once from
 * the constructor, again whenever the descriptor raises ValueChanged, and again on Cancel.
 * SubmitChanges writes the edited channel, edge, bit mask, bit values and invert flag back into
 * the configuration object and reassigns it to the descriptor. Bits are two-state (true/false) for
 * plain configurations. They are three-state for masked configurations, where null means the bit
 * is left out of the mask.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    /// <summary>
    /// <see cref="IPropertyEditor"/> for start triggers, both analog and digital.
    /// </summary>
    public class PropertyGridStartTriggerConfigurationEditorViewModel : PropertyGridEditorViewModel
    {
        #region Public Properties

        /// <summary>
        /// Only BuildSummary writes this field, at the end of UpdateFromSource and SubmitChanges.
        /// Editing bits, channel or invert leaves the text unchanged until the next load or submit.
        /// </summary>
        private string _summary;
        /// <summary>
        /// A summary of the configuration.
        /// <seealso cref="PropertyGridTriggerConfigurationEditorViewModel.Summary"/>
        /// </summary>
        public string Summary
        {
            get { return _summary; }
            set
            {
                if (value == _summary)
                    return;

                _summary = value;
                OnPropertyChanged(nameof(Summary));
            }
        }

        /// <summary>
        /// Each list starts with the shared None entry, whose Id is Guid.Empty, followed by the
        /// candidate channels for the configuration kind.
        /// </summary>
        private PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel[] _availableDigitalChannels;
        /// <summary>
        /// The available digital channels.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel[] AvailableDigitalChannels
        {
            get { return _availableDigitalChannels; }
            set
            {
                if (value == _availableDigitalChannels)
                    return;

                _availableDigitalChannels = value;
                OnPropertyChanged(nameof(AvailableDigitalChannels));
            }
        }

        private PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel _selectedDigitalChannel;
        /// <summary>
        /// The setter rebuilds Bits to the new channel's bit count before raising its own change
        /// notification, so listeners see the resized Bits first.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel SelectedDigitalChannel
        {
            get { return _selectedDigitalChannel; }
            set
            {
                if (value == _selectedDigitalChannel)
                    return;

                _selectedDigitalChannel = value;
                UpdateBitsLength();
                OnPropertyChanged(nameof(SelectedDigitalChannel));
            }
        }

        /// <summary>
        /// UpdateFromSource sets this to true on every load. It sets it to false only when the
        /// descriptor's owner is itself a digital channel and the configuration is masked, which
        /// pins the channel.
        /// </summary>
        public bool IsChannelSelectable { get; set; }

        /// <summary>
        /// Becomes true only when a DigitalInputTriggerConfiguration is loaded; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool _isTriggerEdgeConfigurable;
        public bool IsTriggerEdgeConfigurable
        {
            get { return _isTriggerEdgeConfigurable; }
            private set
            {
                if (value == _isTriggerEdgeConfigurable)
                    return;

                _isTriggerEdgeConfigurable = value;
                OnPropertyChanged(nameof(IsTriggerEdgeConfigurable));
            }
        }

        private bool _isThreeState;
        /// <summary>
        /// Set from the masked configuration's IsThreeState, otherwise false. The setter also
        /// raises a Bits change so views bound to the bits refresh.
        /// </summary>
        public bool IsThreeState
        {
            get { return _isThreeState; }
            private set
            {
                if (value == _isThreeState)
                    return;

                _isThreeState = value;
                OnPropertyChanged(nameof(IsThreeState));
                OnPropertyChanged(nameof(Bits));
            }
        }

        private PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel[] _availableTriggerEdges;
        /// <summary>
        /// The available trigger edges.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel[] AvailableTriggerEdges
        {
            get { return _availableTriggerEdges; }
            set
            {
                if (value == _availableTriggerEdges)
                    return;

                _availableTriggerEdges = value;
                OnPropertyChanged(nameof(AvailableTriggerEdges));
            }
        }

        private PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel _selectedTriggerEdge;
        /// <summary>
        /// The selected trigger edge.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel SelectedTriggerEdge
        {
            get { return _selectedTriggerEdge; }
            set
            {
                if (value == _selectedTriggerEdge)
                    return;

                _selectedTriggerEdge = value;
                OnPropertyChanged(nameof(SelectedTriggerEdge));
            }
        }

        /// <summary>
        /// Null when no channel or the None entry is selected; otherwise it holds one entry per bit
        /// of the selected channel, indexed from 0.
        /// </summary>
        private PropertyGridStartTriggerConfigurationEditorBitViewModel[] _bits;
        /// <summary>
        /// The available bits.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorBitViewModel[] Bits
        {
            get { return _bits; }
            set
            {
                if (value == _bits)
                    return;

                _bits = value;
                OnPropertyChanged(nameof(Bits));
            }
        }

        /// <summary>
        /// Resizes Bits to the selected channel's length and keeps existing values by index. In
        /// two-state mode a missing or null value becomes false: old [true, null] resized to 4 bits
        /// gives [true, false, false, false].
        /// </summary>
        private void UpdateBitsLength()
        {
            // The None entry carries Guid.Empty, so it is treated the same as no selection.
            if (SelectedDigitalChannel == null || SelectedDigitalChannel.Id == Guid.Empty)
            {
                Bits = null;
                return;
            }

            var bits = new List<PropertyGridStartTriggerConfigurationEditorBitViewModel>();
            for (int index = 0; index < SelectedDigitalChannel.Channel.Length; index++)
            {
                // Reads the old array through the property before Bits is replaced at the end, so
                // earlier choices survive a change of channel.
                var value = Bits != null && index < Bits.Length
                    ? Bits[index].Value
                    : null;

                if (IsThreeState == false && value == null)
                    value = false;

                var bit = new PropertyGridStartTriggerConfigurationEditorBitViewModel(index, value, IsThreeState);
                bits.Add(bit);
            }

            Bits = bits.ToArray();
        }

        private bool _invert;
        /// <summary>
        /// A value indicating whether the matching signal is inverted.
        /// </summary>
        public bool Invert
        {
            get { return _invert; }
            set
            {
                if (value == _invert)
                    return;

                _invert = value;
                OnPropertyChanged(nameof(Invert));
            }
        }

        /// <summary>
        /// Bound to the Ok action, which writes the editor state back into the descriptor.
        /// </summary>
        public ICommand OkCommand { get; private set; }
        private void Ok(object parameter)
        {
            SubmitChanges();
        }

        /// <summary>
        /// Cancel drops unsaved edits by reloading everything from the descriptor's current value.
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        private void Cancel(object parameter)
        {
            UpdateFromSource();
        }

        /// <summary>
        /// The localized version of the property grid editor viewmodel's descriptor display name.
        /// This is a convenient name to use to display the property in a property grid.
        /// </summary>
        public string DescriptorDisplayNameLocalized => Descriptor.DisplayName.Localize();

        #endregion

        #region Public methods

        /// <summary>
        /// Commands are created first and the state is loaded before subscribing. After that, every
        /// ValueChanged from the descriptor, including the one SubmitChanges triggers through
        /// NotifyValueChanged, reloads the editor.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorViewModel(ObservableComposablePropertyDescriptor descriptor) : base(descriptor)
        {
            OkCommand = new RelayCommand(Ok);
            CancelCommand = new RelayCommand(Cancel);

            UpdateFromSource();

            descriptor.ValueChanged += (s, e) => UpdateFromSource();
        }

        /// <summary>
        /// Updates the <see cref="IPropertyEditor"/> from the underlying <see cref="ObservableComposablePropertyDescriptor"/>.
        /// </summary>
        public void UpdateFromSource()
        {
            // Both flags are reset before anything else so that the channel selection below
            // rebuilds Bits in two-state mode unless the masked branch turns three-state on first.
            IsChannelSelectable = true;
            IsThreeState = false;

            // With no stored value, a fresh instance of the property type is made through its
            // parameterless constructor. Edits then apply to that instance, and it reaches the
            // descriptor only in SubmitChanges.
            var currentValue = Descriptor.Value ?? Descriptor.PropertyType.GetConstructor(Type.EmptyTypes).Invoke(null);

            // The value is tested against every configuration kind; at most the branches below
            // whose cast succeeded take effect, in the order digital in, digital out, masked.
            DigitalIOConfigurationBase config = currentValue as DigitalIOConfigurationBase;
            MaskedDigitalOutConfiguration maskedConfigurationBase = currentValue as MaskedDigitalOutConfiguration;
            DigitalInConfiguration digitalInConfiguration = config as DigitalInConfiguration;
            DigitalOutConfiguration digitalOutConfiguration = config as DigitalOutConfiguration;
            DigitalInputTriggerConfiguration startTriggerConfiguration = config as DigitalInputTriggerConfiguration;

            Invert = maskedConfigurationBase == null
                ? config.Invert
                : maskedConfigurationBase.Invert;

            // When the descriptor's owner is itself a digital channel, that channel is the only
            // candidate; otherwise the candidates are the owner's child components that expose a
            // digital channel.
            var channels = (Descriptor.Provider.Composable.AsDigitalChannel != null && Descriptor.Provider.Composable.Composable.ComposableKind == Composables.ComposableKind.DigitalChannel)
                ? new List<ObservableDigitalChannel> { Descriptor.Provider.Composable.AsDigitalChannel }
                : Descriptor.Provider.Composable.ChildComponents.Where(child => child.AsDigitalChannel != null).Select(child => child.AsDigitalChannel);


            if (Descriptor.Provider.Composable.AsDigitalChannel != null && Descriptor.Provider.Composable.Composable.ComposableKind == Composables.ComposableKind.DigitalChannel)
            {
                var selectedChannel = Descriptor.Provider.Composable.AsDigitalChannel;

                // For a masked configuration on a channel owner, the stored channel id is
                // overwritten with the owner's own id and the channel list is locked. Three-state
                // mode is taken from the configuration before the selection below builds Bits.
                if (maskedConfigurationBase != null)
                {
                    maskedConfigurationBase.DigitalOutputChannelId = selectedChannel.DigitalChannel.UniqueID;
                    IsChannelSelectable = false;
                    IsThreeState = maskedConfigurationBase.IsThreeState;
                }                
            }

            var nonNullChannels = channels.ToArray();
            // Output configurations may only choose channels whose driver channel implements
            // IDigitalOutputChannel; input configurations get every candidate.
            var outputchannels = channels.Where(channel => channel.DigitalChannel is Driver.IDigitalOutputChannel).ToArray();

            if (digitalInConfiguration != null)
            {
                AvailableDigitalChannels = PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel.NoneChannel.Concat(nonNullChannels.Select(channel => new PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel(channel))).ToArray();
                // FirstOrDefault matches on Id. A stored Guid.Empty selects the None entry, and an
                // id not in the list leaves the selection null.
                SelectedDigitalChannel = AvailableDigitalChannels.FirstOrDefault(channel => digitalInConfiguration.DigitalInputChannelId == channel.Id);
            }
            else if (digitalOutConfiguration != null)
            {
                AvailableDigitalChannels = PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel.NoneChannel.Concat(outputchannels.Select(channel => new PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel(channel))).ToArray();
                SelectedDigitalChannel = AvailableDigitalChannels.FirstOrDefault(channel => digitalOutConfiguration.DigitalOutputChannelId == channel.Id);
            }
            else if (maskedConfigurationBase != null)
            {
                AvailableDigitalChannels = PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel.NoneChannel.Concat(outputchannels.Select(channel => new PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel(channel))).ToArray();
                SelectedDigitalChannel = AvailableDigitalChannels.FirstOrDefault(channel => maskedConfigurationBase.DigitalOutputChannelId == channel.Id);
            }

            // Trigger edges are offered only for input trigger configurations, as None, Rising and
            // Falling in that order.
            if (startTriggerConfiguration != null)
            {
                AvailableTriggerEdges = new[]
                {
                    new PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel(TriggerEdge.None),
                    new PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel(TriggerEdge.Rising),
                    new PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel(TriggerEdge.Falling),
                };

                SelectedTriggerEdge = AvailableTriggerEdges.FirstOrDefault(edge => edge.Value == startTriggerConfiguration.Edge);

                IsTriggerEdgeConfigurable = true;
            }

            var bits = new List<PropertyGridStartTriggerConfigurationEditorBitViewModel>();
            // Bits are rebuilt here from the stored words and replace what the selection setter
            // produced. Without a real channel, Bits is not reassigned by this block.
            if (SelectedDigitalChannel != null && SelectedDigitalChannel.Id != Guid.Empty)
            {
                if (maskedConfigurationBase != null)
                {
                    // A bit whose mask bit is set takes its value from Values; otherwise it stays
                    // null. Example with 3 bits, Mask 0b101 and Values 0b100: bit 0 false, bit 1
                    // null, bit 2 true.
                    for (int index = 0; index < SelectedDigitalChannel.Channel.Length; index++)
                    {
                        bool? value = null;
                        if (((int)maskedConfigurationBase.Mask & (1 << index)) != 0)
                        {
                            value = ((int)maskedConfigurationBase.Values & (1 << index)) != 0;
                        }

                        var bit = new PropertyGridStartTriggerConfigurationEditorBitViewModel(index, value, IsThreeState);
                        bits.Add(bit);
                    }
                }
                else
                {
                    // Plain configurations have no mask, so every bit reads true or false straight
                    // from Values.
                    for (int index = 0; index < SelectedDigitalChannel.Channel.Length; index++)
                    {
                        var bit = new PropertyGridStartTriggerConfigurationEditorBitViewModel(index, ((int)config.Values & (1 << index)) != 0, IsThreeState);
                        bits.Add(bit);
                    }
                }

                Bits = bits.ToArray();
            }

            Summary = BuildSummary().ToString();
        }

        private StringBuilder BuildSummary()
        {
            var summary = new StringBuilder();
            // Counts bits with any value. In two-state mode that is every bit, false ones
            // included.
            var makedBits = Bits == null ? 0 : Bits.Count(bit => bit.Value != null);
            if (makedBits == 0)
                summary.Append("[Bits]");
            else if (makedBits == 1)
                summary.Append("Bit " + Bits.First(bit => bit.Value != null).Index);
            else
            {
                summary.Append("Bits ");
                var parts = new List<string>();

                // Lists set bits, or any non-null bit in three-state mode, collapsing runs of
                // three or more into a range. Three-state values [false, true, null, true, true,
                // true] give parts 0, 1, 3-5.
                for (int index = 0; index < Bits.Length; index++)
                {
                    if (Bits[index].Value == null || (!IsThreeState && Bits[index].Value == false))
                        continue;

                    int rangeEnd;
                    // The empty loop body is intended: rangeEnd walks forward while the following
                    // bit also qualifies and stops on the last qualifying bit.
                    for (rangeEnd = index; rangeEnd + 1 < Bits.Length && ((IsThreeState && Bits[rangeEnd + 1].Value != null) || (!IsThreeState && Bits[rangeEnd + 1].Value == true)); rangeEnd++) { }

                    // A run of one or two bits adds only its first index. The next loop pass then
                    // adds the second bit on its own, so a pair appears as a,b rather than a
                    // range.
                    if (rangeEnd - index <= 1)
                        parts.Add(index.ToString());
                    else
                    {
                        parts.Add(index + "-" + rangeEnd);
                        // Jumping to rangeEnd lets the loop's increment continue after the range.
                        index = rangeEnd;
                    }
                }

                summary.Append(string.Join(",", parts));
            }

            summary.Append(" at ");

            // The None entry and no selection both show the channel placeholder.
            summary.Append(SelectedDigitalChannel != null && SelectedDigitalChannel.Id != Guid.Empty
                ? SelectedDigitalChannel.Channel.Composable.Name
                : "[Channel]");

            if (Invert)
                summary.Append(", inverted");

            return summary;
        }

        /// <summary>
        /// Submits changes made in the <see cref="IPropertyEditor"/> to the underlying <see cref="ObservableComposablePropertyDescriptor"/>.
        /// </summary>
        public void SubmitChanges()
        {
            // The configuration is fetched again, or newly made, so writes go to the object the
            // descriptor currently holds.
            var currentValue = Descriptor.Value ?? Descriptor.PropertyType.GetConstructor(Type.EmptyTypes).Invoke(null);

            DigitalIOConfigurationBase config = currentValue as DigitalIOConfigurationBase;
            MaskedDigitalOutConfiguration maskedConfigurationBase = currentValue as MaskedDigitalOutConfiguration;
            DigitalInConfiguration digitalInConfiguration = config as DigitalInConfiguration;
            DigitalOutConfiguration digitalOutConfiguration = config as DigitalOutConfiguration;
            DigitalInputTriggerConfiguration startTriggerConfiguration = config as DigitalInputTriggerConfiguration;

            // A null selection leaves the stored channel id unchanged. The None entry writes
            // Guid.Empty.
            if (SelectedDigitalChannel != null)
            {
                if (digitalInConfiguration != null)
                    digitalInConfiguration.DigitalInputChannelId = SelectedDigitalChannel.Id;
                else if (digitalOutConfiguration != null)
                    digitalOutConfiguration.DigitalOutputChannelId = SelectedDigitalChannel.Id;
                else if (maskedConfigurationBase != null)
                    maskedConfigurationBase.DigitalOutputChannelId = SelectedDigitalChannel.Id;
            }

            if (startTriggerConfiguration != null && SelectedTriggerEdge != null)
            {
                startTriggerConfiguration.Edge = SelectedTriggerEdge.Value;
            }

            if (maskedConfigurationBase != null)
            {
                // At most the low 16 bits are written. If Bits is null all 16 mask bits are
                // cleared. Otherwise only the first Bits.Length bits change, and higher bits keep
                // their stored mask and value.
                for (int index = 0; index < System.Math.Min(16, Bits == null ? 16 : Bits.Length); index++)
                {
                    int mask = 1 << index;
                    // A null bit drops out of the mask and its Values bit is left as it was. Bits
                    // [true, null, false] set mask bits 0 and 2, clear mask bit 1, set Values bit
                    // 0 and clear Values bit 2.
                    if (Bits == null || Bits[index].Value == null)
                    {
                        maskedConfigurationBase.Mask &= (WordBitMask)~mask;
                    }
                    else
                    {
                        maskedConfigurationBase.Mask |= (WordBitMask)mask;
                        if ((bool)Bits[index].Value) // Mask is set, value is true
                            maskedConfigurationBase.Values |= (WordBitMask)mask;
                        else // Mask is set, value is false
                            maskedConfigurationBase.Values &= (WordBitMask)~mask;
                    }
                }

                maskedConfigurationBase.Invert = Invert;

                // Assigning null first means the second assignment goes from null to the object
                // rather than from the object to itself, so a setter that skips unchanged values
                // still sees a change.
                Descriptor.Value = null;
                Descriptor.Value = maskedConfigurationBase;
                Descriptor.NotifyValueChanged();
            }
            else if (config != null)
            {
                // Plain configurations rebuild Values from zero. Convert.ToInt32 turns true into 1
                // and false or null into 0, and bits past the channel length or past 16 end up 0.
                var values = 0;
                if (Bits != null)
                {
                    for (int index = 0; index < System.Math.Min(16, Bits.Length); index++)
                    {
                        values |= Convert.ToInt32(Bits[index].Value) << index;
                    }
                }

                config.Values = (WordBitMask)values;
                config.Invert = Invert;

                Descriptor.Value = null;
                Descriptor.Value = config;
                Descriptor.NotifyValueChanged();
            }

            // The summary is rebuilt from the editor state just written, so it reflects the
            // submitted values.
            Summary = BuildSummary().ToString();
        }
        #endregion
    }

    /// <summary>
    /// Wraps a channel for the selection list. Id is the driver channel's UniqueID, or Guid.Empty
    /// when no channel is given, which marks the None entry.
    /// </summary>
    public class PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel : ViewModelBase
    {
        public ObservableDigitalChannel Channel { get; private set; }

        public Guid Id { get; private set; }

        public PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel(ObservableDigitalChannel channel)
        {
            Channel = channel;
            Id = channel != null ? channel.DigitalChannel.UniqueID : Guid.Empty;
        }
    }

    public class PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel : PropertyGridStartTriggerConfigurationEditorDigitalChannelViewModel
    {
        /// <summary>
        /// One static instance is shared by every editor and is placed first in each channel list
        /// via Concat.
        /// </summary>
        public static PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel[] NoneChannel = new[]
        {
            new PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel()
        };

        public PropertyGridStartTriggerConfigurationEditorNoneDigitalChannelViewModel() : base(null) { }
    }

    /// <summary>
    /// Name is the enum's ToString text for display; Value is what SubmitChanges writes to the
    /// trigger configuration.
    /// </summary>
    public class PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel : ViewModelBase
    {
        public string Name { get; private set; }

        public TriggerEdge Value { get; private set; }

        public PropertyGridStartTriggerConfigurationEditorTriggerEdgeViewModel(TriggerEdge value)
        {
            Name = value.ToString();
            Value = value;
        }
    }

    /// <summary>
    /// One bit of the selected channel. Value is true, false, or null when the bit is outside the
    /// mask in three-state mode.
    /// </summary>
    public class PropertyGridStartTriggerConfigurationEditorBitViewModel : ViewModelBase
    {
        public int Index { get; private set; }

        private bool? _value;
        public bool? Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                    return;

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsThreeState { get; set; }

        public PropertyGridStartTriggerConfigurationEditorBitViewModel(int index, bool? value, bool isThreeState)
        {
            Index = index;
            Value = value;
            IsThreeState = isThreeState;
        }
    }
}
