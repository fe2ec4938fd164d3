using System;
using System.Collections.Generic;
using System.Globalization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Base class for spectral channel switching
    /// </summary>
    public abstract class SpectralMultiplexerBase : ParameterizableBase, ISpectralMultiplexerControl
    {
        #region switching time tracking

        /// <summary>
        /// complete switching shall end after this timeout (this will automatically cause the multiplexer to be marked as connected)  
        /// </summary>
        protected long _switchingEndTimeInTicks;

        /// <summary>
        /// Concrete implementation of abstract switching method
        /// </summary>
        /// <param name="channel">the open channel after switched complete (counting from 1)</param>
        protected abstract void Switch(uint channel);

        /// <summary>
        /// Flag that prevents connection checks at first UI call
        /// </summary>
        protected bool _checkSwitchingStateBefore;

        /// <summary>
        /// Gets or sets a flag which indicates if the component is in initialization state.
        /// </summary>
        /// <value>
        /// <iz>true</iz> if this instance is initializing; otherwise, <iz>false</iz>.
        /// </value>
        protected bool IsInitializing { get; set; }

        /// <summary>
        /// Gets or sets a flag which indicates whether the multiplexer is simulated
        /// </summary>
        public virtual bool IsSimulated
        {
            get => false;
            set { }
        }

        #endregion

        /// <summary>
        /// Runtime state of the device.
        /// </summary>
        protected SpectralMultiplexerRuntimeState _runtimeState;

        /// <summary>
        /// Gets the runtime state of the device.
        /// </summary>
        public SpectralMultiplexerRuntimeState RuntimeState
        {
            get
            {
                CheckSwitchingState();
                return _runtimeState;
            }
        }

        /// <summary>
        /// Value of the current multiplexer channel
        /// </summary>
        protected uint _multiplexerState;

        /// <summary>
        /// Gets the current multiplexer channel. 0 indicates a closed channel
        /// </summary>
        public uint MultiplexerState
        {
            get
            {
                CheckSwitchingState();
                return _multiplexerState;
            }
        }

        /// <summary>
        /// Store for the current position of multiplexer while switching
        /// </summary>
        protected uint _switchingMultiplexerState;

        /// <summary>
        /// Default channel used for certain spectral operations
        /// </summary>
        public Dictionary<SpectralOperationBehavior, uint> DefaultChannels { get; set; }

        /// <summary>
        /// The switching channel index.
        /// </summary>
        private uint _channelIndex;

        /// <summary>
        /// Gets or sets the switching channel index which is 0 for a closed channel index. This property setter initiates the multiplexer switching.
        /// </summary>
        [StatusValueProperty("Channel Index", StatusValueClass.Parameter, StatusValueScope.Device, DisplayName = "Channel Index Display Name")]
        public uint ChannelIndex
        {
            get => _channelIndex;
            set
            {
                _channelIndex = value;
                OnStatusValuePropertyChanged(value, nameof(ChannelIndex));
            }
        }

        /// <summary>
        /// Gets or sets the number channels. The default value is 4.
        /// </summary>
        [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", 4u, 2u, 16u)]
        public virtual uint MuxChannelCount { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether a closed channel is available. The default value is true.
        /// </summary>
        [Property("candark", "Can dark", "Hardware Reference", "Can close a channel", true)]
        public virtual bool MuxCanDark { get; set; }

        /// <summary>
        /// Gets or sets the delay that shall be waited after a new channel is selected. The default value is 100 miliseconds.
        /// </summary>
        [Property("switchdelay", "Switch delay", "Hardware Reference", "Channel switching delay in ms", 100u, 0u, 60000u)]
        public virtual uint SwitchDelayMs { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating manual control.
        /// </summary>
        public virtual bool ManualControl { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralMultiplexerBase"/> class.
        /// </summary>
        protected SpectralMultiplexerBase()
        {
            // Measurement parameter "muxindex" starts at channel 1.
            MeasurementParameter = new PropertyCollection
            {
                new Property("muxindex", 1u)
            };
            // Starts Undefined, so CheckSwitchingState never promotes a state until a real switch
            // or mark has happened.
            MarkPositionAsUndefined();
            IsInitializing = false;

            // set initial timestamp expired
            _switchingEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Pres the subcomponents init.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Posts the subcomponents init. This triggers the initial connection check at GUI interaction.
        /// </summary>
        /// <returns>
        /// True or false, depending on the processing.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            // Arms the early-return checks in Switch; before this, every Switch call drives the
            // hardware even if the channel already matches.
            _checkSwitchingStateBefore = true;
            // Re-initialization discards any previously known position, because the hardware may
            // have moved meanwhile.
            MarkPositionAsUndefined();
            return true;
        }

        /// <summary>
        /// Marks as undefined before subcomponents are de-initialized.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            MarkPositionAsUndefined();
        }
        /// <summary>
        /// Verify if switching is completed and mark the mux position as stable.
        /// </summary>
        protected virtual void CheckSwitchingState()
        {
            // Promotes to Stable only once the deadline has passed and only from Switching;
            // Undefined stays Undefined until something marks a position.
            if (CalrefenDateTime.UtcNow.Ticks >= _switchingEndTimeInTicks && _runtimeState != SpectralMultiplexerRuntimeState.Undefined && _runtimeState != SpectralMultiplexerRuntimeState.Stable)
            {
                // The target channel becomes the reported channel only here, so MultiplexerState
                // keeps the old channel while switching is in progress.
                MarkPositionAsStable(_switchingMultiplexerState);
            }
        }

        /// <summary>
        /// Switch to the specified channel
        /// </summary>
        public void Switch()
        {
            // user call on GUI: force connection check only after first call
            if (!IsInitialized && !IsInitializing)
            {
                // only after initialization is complete, switching will be proceeded
                throw new NotInitializedException(UniqueID);
            }

            // The target comes from ChannelIndex, so set ChannelIndex first and then call Switch.
            uint newChannel = ChannelIndex;

            // Channel 0 means closed and is rejected when the hardware cannot close a channel.
            if (newChannel == 0 && !MuxCanDark)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Allowed value range from {0} to {1}", 1, MuxChannelCount));
            }

            // Channels count from 1, so MuxChannelCount itself is a valid target.
            if (newChannel > MuxChannelCount)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Allowed value range from 0 to {0}", MuxChannelCount));
            }

            if (_checkSwitchingStateBefore)
            {
                CheckSwitchingState();

                // Reading MultiplexerState runs CheckSwitchingState again, which does nothing here
                // because it just ran.
                if (_runtimeState == SpectralMultiplexerRuntimeState.Stable && MultiplexerState == newChannel)
                {
                    return;
                }

                // A switch to the same channel that is still running is not restarted, so the
                // deadline is not pushed out.
                if (_runtimeState == SpectralMultiplexerRuntimeState.Switching && _switchingMultiplexerState == newChannel)
                {
                    return;
                }
            }

            // estimate maximum switching dealy
            long maxDelayMs;
            // Every branch currently uses SwitchDelayMs, so the delay does not depend on the
            // channel.
            switch (newChannel)
            {
                // to closed
                case 0:
                    maxDelayMs = SwitchDelayMs;
                    break;
                case 1:
                    // to UV channel:
                    maxDelayMs = SwitchDelayMs;
                    break;
                default:
                    // to VIS channel
                    maxDelayMs = SwitchDelayMs;
                    break;
            }

            // The hardware switch is issued before the deadline and state are updated; if Switch
            // throws, the previous state stays in place.
            Switch(newChannel);

            // One millisecond is 10000 ticks, so the default 100 ms gives a deadline 1,000,000
            // ticks from now.
            _switchingEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + maxDelayMs*10000L;
            MarkPositionAsSwitching(newChannel);

            // With SwitchDelayMs 0 the deadline is already reached, so this marks the position
            // Stable immediately.
            CheckSwitchingState();
        }

        /// <summary>
        /// Mark multiplexer position as undefined
        /// </summary>
        public void MarkPositionAsUndefined()
        {
            _runtimeState = SpectralMultiplexerRuntimeState.Undefined;
            // MuxChannelCount + 1 is outside the valid range 0..MuxChannelCount, so it can never
            // equal a requested channel and the early returns in Switch cannot fire.
            _switchingMultiplexerState = MuxChannelCount + 1;
        }

        /// <summary>
        /// Mark multiplexer position as switching to given channel
        /// </summary>
        /// <param name="position">the channel value</param>
        public void MarkPositionAsSwitching(uint position)
        {
            _runtimeState = SpectralMultiplexerRuntimeState.Switching;
            _switchingMultiplexerState = position;
        }

        /// <summary>
        /// Mark multiplexer position as stable for given channel
        /// </summary>
        /// <param name="position">the channel value</param>
        public void MarkPositionAsStable(uint position)
        {
            _runtimeState = SpectralMultiplexerRuntimeState.Stable;
            _switchingMultiplexerState = position;
            _multiplexerState = position;
        }

        /// <summary>
        /// Gets the default channel. Could be changed using property editor.
        /// </summary>
        /// <param name="behaviour">What kind of channel.</param>
        /// <returns>Channel index.</returns>
        public virtual uint GetDefaultChannel(SpectralOperationBehavior behaviour)
        {
            // Defaults are created on the first call: Relative 1, Absolute 0, AutoMux 2. They are
            // not checked against MuxCanDark or MuxChannelCount.
            if (DefaultChannels == null)
            {
                DefaultChannels = new Dictionary<SpectralOperationBehavior, uint>();
                DefaultChannels.Add(SpectralOperationBehavior.Relative, 1);
                DefaultChannels.Add(SpectralOperationBehavior.Absolute, 0);
                DefaultChannels.Add(SpectralOperationBehavior.AutoMux, 2);
            }

            uint channelIndex;

            // An unknown behaviour falls back to the Relative channel.
            if (!DefaultChannels.TryGetValue(behaviour, out channelIndex))
            {
                return DefaultChannels[SpectralOperationBehavior.Relative];
            }

            return channelIndex;
        }

        /// <summary>
        /// Updates only behaviours that already have an entry and silently ignores others; throws
        /// until GetDefaultChannel or ApplyConfigurationFromComposable has created the dictionary.
        /// </summary>
        public virtual void SetDefaultChannel(SpectralOperationBehavior behaviour, uint channel)
        {
            if(DefaultChannels == null)
            {
                throw new InvalidOperationException("DefaultChannels not initialized.");
            }

            //verify input is valid
            if(DefaultChannels.ContainsKey(behaviour))
            {
                if(channel == 0 && !MuxCanDark)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Allowed value range from {0} to {1}", 1, MuxChannelCount));
                }

                if(channel > MuxChannelCount)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Allowed value range from 0 to {0}", MuxChannelCount));
                }

                DefaultChannels[behaviour] = channel;
            }
        }
        /// <summary>
        /// Ignores the argument and always returns the Absolute default channel.
        /// </summary>
        public virtual uint GetDefaultChannel(SpectralDefaultBehaviour behaviour)
        {
            return GetDefaultChannel(SpectralOperationBehavior.Absolute);
        }

        public override void ApplyConfigurationFromComposable(IComposable composable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            // Copies entries into a new dictionary, so later edits on either instance do not
            // affect the other.
            if (composable is SpectralMultiplexerBase from && from.DefaultChannels != null)
            {
                DefaultChannels = new Dictionary<SpectralOperationBehavior, uint>();
                foreach (var defaultChannel in from.DefaultChannels)
                {
                    DefaultChannels.Add(defaultChannel.Key, defaultChannel.Value);
                }
            }

            base.ApplyConfigurationFromComposable(composable, childReplacements);
        }

        /// <summary>
        /// Generates a name according to the name root as well as optionally passed sort number.
        /// </summary>
        /// <param name="parent">The parent component which can be used for optional naming collision checks.</param>
        /// <param name="nameRoot">The name root.</param>
        /// <param name="sortNumber">The optional sort number. Ignored if negative or zero.</param>
        /// <returns>
        /// The name as string
        /// </returns>
        public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
        {
            // A sortNumber of 0 or below leaves out the number; for example root "A" with 2 gives
            // "MUX A 2".
            string automaticName = sortNumber > 0 ? "MUX " + nameRoot + " " + sortNumber : "MUX " + nameRoot;
            string generalMappedName = ((IComposable)this).GenericNameAppendix ?? string.Empty;
            return automaticName + generalMappedName;
        }
    }
}
