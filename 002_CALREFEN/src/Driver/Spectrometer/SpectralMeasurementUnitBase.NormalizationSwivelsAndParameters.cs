/*
 * Turns a raw channel scan into normalized results, and manages the swivel hardware and
 * measurement parameters around that work. NormalizeAndAddResults runs a fixed chain on the
 * reflection, transmission and emission result channels: relative power, normalization,
 * certificate compensation, reflection feedback (Rfb) and additional correction. Each stage gets
 * the scan when its output is to be added and null otherwise. Parameter handling copies incoming
 * properties into MeasurementParameter, mirrors them into fields and rebuilds action groups; after
 * subcomponents are applied, it prepares the primary action group and positions the swivels.
 * SwivelCheckPara builds the swivels from digital I/O bit configurations, SwivelPrepare moves them
 * to their starting positions and SwivelStart positions them per operation behaviour, while
 * software-trigger messages are queued under a lock and signalled through a wait event.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer.Common;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.IO;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
        #region initialization and disposing
    {
        /// <summary>
        /// Computes derived spectra on the three result channels after a scan. Each Calc* call
        /// receives res when its output should be added to the scan and null otherwise, so
        /// intermediate stages are still computed but only the last applicable stage is delivered
        /// unless resultMode is IntermediateResults. The SpectrumInformation objects infoRef,
        /// infoTra and infoEmi carry status flags and distance from one stage to the next. Failures
        /// inside a stage are rethrown as ProgrammableChannelException with a stage-specific
        /// message.
        /// </summary>
        protected virtual void NormalizeAndAddResults(ChannelScan res, SpectralOperationBehavior behaviour, ModuleCompensationFlags requestedCompensations, ModuleResultFlags resultMode)
        {
            // A reference Rfb run produces no normalized results, so it returns even before res is
            // checked for null.
            if (behaviour == SpectralOperationBehavior.ReferenceRfb)
            {
                return;
            }
            // From here on res is required, since every stage below may write into it.
            if (res == null) { throw new ProgrammableChannelException(UniqueID, "internal error NormalizeAndAddResults".Localize(), Name); }

            // Plate recognition covers both the interval and the hardware-triggered variant; the
            // flag is only used by the reference availability check further down.
            bool IsPlateRecognitionMode = TriggerMode == TriggerMode.PlaterecognitionWithInterval || TriggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;

            // Filled by CalcRelativePower and replaced after each normalization; they may stay
            // null when a channel returns no info.
            SpectrumInformation infoRef = null;
            SpectrumInformation infoTra = null;
            SpectrumInformation infoEmi = null;

            // Each flag tests one bit of requestedCompensations, so any combination of
            // compensations can be requested at once.
            bool hasRelativePower = (requestedCompensations & ModuleCompensationFlags.RelativePower) != ModuleCompensationFlags.None;
            bool hasNormalization = (requestedCompensations & ModuleCompensationFlags.Normalized) != ModuleCompensationFlags.None;
            bool hasExtendedInformation = (requestedCompensations & ModuleCompensationFlags.ExtendedInformation) != ModuleCompensationFlags.None;

            // The relative power step also runs when only normalization is requested, because the
            // info objects it fills are used by the later stages.
            if (hasNormalization | hasRelativePower)
            {
                // relative power results are delivered unless they are only an intermediate step of the sample normalization
                bool withRelativePowerChannels = hasRelativePower &&
                    (resultMode == ModuleResultFlags.IntermediateResults ||
                     resultMode == ModuleResultFlags.RelativePower ||
                     behaviour != SpectralOperationBehavior.SampleMeasurementBehaviour ||
                     !hasNormalization);

                // Example: Sample behaviour, RelativePower and Normalized both requested,
                // resultMode neither IntermediateResults nor RelativePower:
                // withRelativePowerChannels is false, the channel gets null and only infoRef is
                // produced. Without Normalized requested, the same call gets res. The device
                // serial is stamped onto each info that comes back.
                _reflectionResultChannel.CalcRelativePower(withRelativePowerChannels ? res : null, behaviour, UniqueID, out infoRef);
                if (infoRef != null) { infoRef.DeviceSerial = DeviceSerial; }

                _transmissionResultChannel.CalcRelativePower(withRelativePowerChannels ? res : null, behaviour, UniqueID, out infoTra);
                if (infoTra != null) { infoTra.DeviceSerial = DeviceSerial; }

                _emissionResultChannel.CalcRelativePower(withRelativePowerChannels ? res : null, behaviour, UniqueID, out infoEmi);
                if (infoEmi != null) { infoEmi.DeviceSerial = DeviceSerial; }
            }

            // Normalization only applies to sample measurements; other behaviours end here with at
            // most the relative power results.
            if (behaviour != SpectralOperationBehavior.SampleMeasurementBehaviour || !hasNormalization)
            {
                return;
            }
            // If the references needed for the requested compensations are missing, the method
            // returns silently, leaving only what the relative power step added.
            if (!CheckAvailableReferences4Normalization(requestedCompensations,
                IsPlateRecognitionMode, null))
            {
                return;
            }

            // when MU has fixed distance and notset in module
            if (UseFixedDistance)
            {
                // A fixed unit distance overwrites the distance in each existing info, so later
                // stages, including distance compensation in the Rfb step, read FixedDistanceInMm
                // from the info.
                if (infoRef != null)
                {
                    infoRef.DistanceInMm = FixedDistanceInMm;
                }
                if (infoTra != null)
                {
                    infoTra.DistanceInMm = FixedDistanceInMm;
                }
                if (infoEmi != null)
                {
                    infoEmi.DistanceInMm = FixedDistanceInMm;
                }
            }

            // hasBlack is true when the unit reports result values for the Sample channel type; it
            // decides whether the measured minimum reference takes part in reflection
            // normalization and min-ref certificate compensation.
            bool hasBlack = SupportResultValuesFor(SpectralMeasurementChannelType.Sample) > 0;

            // Min-ref compensation needs the Black bit, an applicable reflection certificate and
            // one of two cases. Example: hasBlack true and IgnoresMinimumReferenceForNormalization
            // false gives true; hasBlack false and AutoDarkReference false also gives true;
            // hasBlack false with AutoDarkReference true gives false.
            bool withMinRef = (requestedCompensations & ModuleCompensationFlags.Black) != ModuleCompensationFlags.None &&
                              this._reflectionResultChannel.IsMinRefCertApplicable &&
                              ((!IgnoresMinimumReferenceForNormalization && hasBlack) ||
                               (!hasBlack && !AutoDarkReference));
            // Max-ref compensation is enabled when either the reflection or the emission channel
            // has an applicable max-ref certificate; the emission certificate step later uses the
            // same flag.
            bool withMaxRef = (requestedCompensations & ModuleCompensationFlags.White) != ModuleCompensationFlags.None &&
                              (_reflectionResultChannel.IsMaxRefCertApplicable || _emissionResultChannel.IsMaxRefCertApplicable);
            // withRfb depends only on the reflection channel, yet it also gates distance
            // compensation and absolute transmission compensation below.
            bool withRfb = (requestedCompensations & ModuleCompensationFlags.RfbCorrected) != ModuleCompensationFlags.None &&
                              this._reflectionResultChannel.IsRfbApplicable;
            bool withAdditinalCorrection =
                (requestedCompensations & ModuleCompensationFlags.AdditionalCorrection) !=
                ModuleCompensationFlags.None && _reflectionResultChannel.IsAdditionalCorrectionApplicable;
            bool withAdditinalTransmissionCorrection =
                (requestedCompensations & ModuleCompensationFlags.AdditionalCorrection) !=
                ModuleCompensationFlags.None && _transmissionResultChannel.IsAdditionalCorrectionApplicable;
            // Distance compensation only happens inside the reflection Rfb step and needs
            // available distance data loaded by CheckRfbAndDistanceCompensation.
            bool withDistanceForRfb = ((requestedCompensations & ModuleCompensationFlags.Distance) != ModuleCompensationFlags.None) &&
                                      InfoDistanceCompensation != null && InfoDistanceCompensation.IsAvailable && withRfb;
            // Absolute transmission compensation requires Rfb and a non-null RelativePower on the
            // transmission channel's sample.
            bool withAbsolutTransmissionCompensation = withRfb && _transmissionResultChannel.Sample.RelativePower != null;

            // do we need to calculate normalized results?
            bool withRefAndCertificateChannels = resultMode == ModuleResultFlags.IntermediateResults || !(withRfb || withMinRef || withMaxRef || withAdditinalCorrection);
            // Normalized reflection and emission go into res only when no later step (Rfb, min/max
            // ref, additional correction) will replace them, or when intermediate results are
            // wanted. Example: resultMode not IntermediateResults and withRfb true gives false, so
            // CalcNormalization gets null. Transmission follows the same rule with its own later
            // steps.
            bool withTraChannel = resultMode == ModuleResultFlags.IntermediateResults || !(withAbsolutTransmissionCompensation || withAdditinalTransmissionCorrection);

            // Normalization runs in the order reflection, transmission, emission; a failure in any
            // of the three is reported as one normalization error.
            try
            {
                if (!withMaxRef && infoRef != null)
                {
                    // unterstütze rfb, aber ohne maxref zertifikat.
                    // gibt's pixelüberschreiung ? => Schlieren / Glare gibts !
                    // dann ignoriere pixelüberschreiungen
                    // falls die infos aus dem maxRef zertifikat kommen, dann seien wir kulant
                    infoRef = infoRef.Clone();
                    infoRef.SetUnsafeFlag(SpectralOperationBehavior.SampleMeasurementBehaviour, SpectralStatusFlags.RfbWoMaxRef);
                }
                // Only the reflection channel may include the measured minimum reference here
                // (hasBlack && !IgnoresMinimumReferenceForNormalization); transmission and
                // emission pass false.
                Spectrum calcSpec = this._reflectionResultChannel.CalcNormalization(withRefAndCertificateChannels ? res : null, UniqueID, hasBlack && !IgnoresMinimumReferenceForNormalization, infoRef, false);
                // After each normalization the info is replaced by a clone of the returned
                // spectrum's ExtendedInfo, so later stages see the flags normalization set.
                // Without ExtendedInformation requested, unsafe and invalid flags for
                // ForEachBehaviour are cleared. Nothing changes when the info is null or no
                // spectrum came back.
                if (infoRef != null && calcSpec != null) { infoRef = calcSpec.ExtendedInfo.Clone(); if (!hasExtendedInformation) infoRef.ClearUnsafeInvalidFlag(SpectralStatusFlags.ForEachBehaviour); }

                // Transmission passes CalcSquareRootOfTransmission as its last argument, where
                // reflection and emission pass false.
                calcSpec = this._transmissionResultChannel.CalcNormalization(withTraChannel ? res : null, UniqueID, false, infoTra, CalcSquareRootOfTransmission);
                if (infoTra != null && calcSpec != null) { infoTra = calcSpec.ExtendedInfo.Clone(); if (!hasExtendedInformation) infoTra.ClearUnsafeInvalidFlag(SpectralStatusFlags.ForEachBehaviour); }

                calcSpec = this._emissionResultChannel.CalcNormalization(withRefAndCertificateChannels ? res : null, UniqueID, false, infoEmi, false);
                if (infoEmi != null && calcSpec != null) { infoEmi = calcSpec.ExtendedInfo.Clone(); if (!hasExtendedInformation) infoEmi.ClearUnsafeInvalidFlag(SpectralStatusFlags.ForEachBehaviour); }
            }
            catch (Exception e)
            {
                // The inner message is localized and wrapped, so this stage surfaces only as
                // ProgrammableChannelException.
                throw new ProgrammableChannelException(UniqueID, string.Format("Error in calculating normalized values ({0})".Localize(), e.Message.Localize()), Name);
            }

            try
            {
                // Recomputed without min/max ref, because certificate compensation is the step
                // those flags select. Its output is delivered unless Rfb or additional correction
                // still follow. The emission call uses only withMaxRef, with its last argument
                // true.
                withRefAndCertificateChannels = resultMode == ModuleResultFlags.IntermediateResults || !(withRfb || withAdditinalCorrection);

                // compensate certificates in channels
                // reference certificate compensation
                this._reflectionResultChannel.CalcMinMaxRefCert(withRefAndCertificateChannels ? res : null, UniqueID, withMinRef, withMaxRef, infoRef, false);

                // emission max ref
                this._emissionResultChannel.CalcMinMaxRefCert(withRefAndCertificateChannels ? res : null, UniqueID, false, withMaxRef, infoEmi, true);
            }
            catch (Exception e)
            {
                throw new ProgrammableChannelException(UniqueID, string.Format("Error in calculating certificate compensation ({0})".Localize(), e.Message.Localize()), Name);
            }

            // step records which Rfb sub-step was running, so the error message names F, R or T.
            string step = null;
            try
            {
                // Rfb is calc as MinRef
                step = "F";
                // Without max-ref compensation, Rfb results are flagged RfbWoMaxRef on both the
                // reference and the transmission info.
                if (!withMaxRef && withRfb)
                {
                    infoRef.SetUnsafeFlag(SpectralOperationBehavior.SampleMeasurementBehaviour, SpectralStatusFlags.RfbWoMaxRef);
                    infoTra.SetUnsafeFlag(SpectralOperationBehavior.SampleMeasurementBehaviour, SpectralStatusFlags.RfbWoMaxRef);
                }

                // feedback compensation for relevant channels
                step = "R";
                // Reflection Rfb writes to res only when no additional correction follows, and
                // uses the minimum reference unless IgnoresMinimumReferenceForNormalization is
                // set. It is called even when withRfb is false, receiving that flag as an
                // argument.
                _reflectionResultChannel.CalcRfb(withAdditinalCorrection ? null : res, UniqueID,
                    !this.IgnoresMinimumReferenceForNormalization, withRfb, null, null, infoTra, infoRef, withDistanceForRfb);

                // compensate transmission result
                step = "T";
                // Transmission Rfb reads the reflection channel's adapted wavelengths and Rfb
                // values, so it comes after the reflection call. It is enabled by
                // withAbsolutTransmissionCompensation and always passes false for distance
                // compensation.
                this._transmissionResultChannel.CalcRfb(withAdditinalTransmissionCorrection ? null : res, UniqueID,
                    !this.IgnoresMinimumReferenceForNormalization, withAbsolutTransmissionCompensation,
                    this._reflectionResultChannel.Sample.WavelengthsAdapted, (double[])this._reflectionResultChannel.Rfb, infoTra, infoRef, false);
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred when present, so wrapped causes stay
                // visible.
                throw new ProgrammableChannelException(UniqueID, string.Format("Error in calculating Rfb compensation ({0}: {1})".Localize(), step, (e.InnerException?.Message ?? e.Message).Localize()), Name);
            }

            // Additional corrections are the last stage; when selected they always receive res and
            // produce the delivered result.
            try
            {
                // additional correction 
                if (withAdditinalCorrection)
                {
                    this._reflectionResultChannel.CalcAdditionalCorrection(res, UniqueID, infoRef);
                }

                // Transmission appling reference certificates
                if (withAdditinalTransmissionCorrection)
                {
                    this._transmissionResultChannel.CalcAdditionalCorrection(res, UniqueID, infoTra);
                }
            }
            catch (Exception e)
            {
                throw new ProgrammableChannelException(UniqueID, string.Format("Error in calculating additional correction ({0})".Localize(), e.Message.Localize()), Name);
            }
        }

        /// <summary>
        /// Drops queued subscription messages and resets the wait event under the same lock
        /// OnMessageInternal uses, so no message can be added between clearing and resetting.
        /// </summary>
        private void DeleteSubscriptionMessages()
        {
            lock (SubscriptionMessageListLockObject)
            {
                SubscriptionMessageList.Clear();
                SubscriptionMessageReceivedEvent.Reset();
            }
        }

        #endregion

        /// <summary>
        /// Queues a message only when the unit is initialized and in software trigger mode;
        /// anything else is dropped without notice. Adding and signalling happen under one lock,
        /// pairing with DeleteSubscriptionMessages.
        /// </summary>
        protected override void OnMessageInternal(SubscriptionMessage message)
        {
            if (!IsInitialized)
            {
                // we can't handle if we are notinitialized
                return;
            }

            if (this.TriggerMode != TriggerMode.Software)
            {
                // no software trigger
                return;
            }

            lock (SubscriptionMessageListLockObject)
            {
                SubscriptionMessageList.Add(message);
                SubscriptionMessageReceivedEvent.Set();
            }
        }


        /// <summary>
        /// Reflection and transmission use their channel names, and Bypass appends " Bypass" to the
        /// unit name. Every other type, emission included, falls back to the unit name.
        /// </summary>
        private string GetResultChannelName(SpectralMeasurementChannelType type)
        {
            switch (type)
            {
                case SpectralMeasurementChannelType.Reflection:
                    return _reflectionResultChannel.Name;
                case SpectralMeasurementChannelType.Transmission:
                    return _transmissionResultChannel.Name;
                case SpectralMeasurementChannelType.Bypass:
                    return Name + " Bypass";
                default:
                    return Name;
            }
        }

        /// <summary>
        /// liest das Zertifikatsfile ein udn versucht den Spektrum zu lesen.
        /// Fehlerobjekte werden spezifiziert mit dem Namen des Eigentuemers.
        /// </summary>
        /// <param name="certificate">die einzulesende NamedByteData</param>
        /// <param name="nameForException">der Name, der für die Fehlermeldung verwendet wird</param>
        /// <param name="uniqueIdForException">die GUID, die für die Fehlermeldung verwendet wird</param>
        /// <param name="infoShort">ausgelesene InfoShort</param>
        /// <param name="infoLong">ausgelesene InfoLong</param>
        /// <returns>null falls das File leer ist, das Spektrum im entsprechenden IO-Format</returns>
        public static Spectrum ReadCertificateFile(NamedByteData certificate,
            string nameForException, Guid uniqueIdForException, out string infoShort, out string infoLong)
        {
            // The out values are cleared first, so they are null whenever the method returns null
            // or throws.
            infoShort = null;
            infoLong = null;

            // Missing data means no certificate and is not an error; data without any spectrum is.
            if (!NamedByteData.HasData(certificate))
            {
                // the file is empty 
                return null;
            }

            MetaDataSpectrumCollection col = certificate.ReadNbdAsMetaData();
            if (col.Count <= 0)
                throw new ProgrammableChannelException(uniqueIdForException, $"Certificate '{certificate.Name}' is empty.", nameForException);
            // Only the first entry is used; any further spectra in the collection are ignored.
            var cert = col[0].Spectrum;
            SpectralMetaDataBase md = col[0].MetaDataBase;

            infoShort = md.InfoShort;
            infoLong = md.InfoLong;
            return cert;
        }

        /// <summary>
        /// Reports errors under this unit's name and ID and discards the info strings.
        /// </summary>
        public Spectrum ReadCertificateFile(NamedByteData certificate)
        {
            return ReadCertificateFile(certificate, Name, UniqueID, out var s, out var l);
        }

        /// <summary>
        /// Loads the Rfb spectrum and the distance compensation from one file. Both properties are
        /// cleared up front, so after empty data, a parse failure or a serial mismatch they stay
        /// null, and withDistanceForRfb in NormalizeAndAddResults evaluates false.
        /// </summary>
        protected void CheckRfbAndDistanceCompensation(NamedByteData compensationData)
        {
            this.InfoDistanceCompensation = null;
            this.ReflectionFeedBack = null;

            // compensationData.Data might be null; 
            if (!NamedByteData.HasData(compensationData)) { return; }

            AspectMetaData md = new AspectMetaData();
            AspectParser parser = new AspectParser(new MemoryStream(compensationData.Data), md);
            parser.Parse();

            // The file's InfoShort must match this device's serial; otherwise an ArgumentException
            // names the file.
            if (!ModuleCompensationInfo.DoesSerialMatch(md.InfoShort, this.DeviceSerial))
            {
                throw new ArgumentException(string.Format(CALREFEN.Babel.StringExtensions.Localize("Device serial number of rfb certificate '{0}' does not match."), compensationData.Name));
            }

            // Only the first value row becomes the Rfb spectrum over the read wavelengths;
            // InfoLong feeds the distance compensation.
            parser.AspectRead(true, out double[] wl, true, out double[][] vals, false, out double[] dev);
            this.ReflectionFeedBack = new Spectrum(vals[0], wl);
            this.InfoDistanceCompensation = new DistanceCompensationInfo(md.InfoLong, compensationData.Name);
        }

        /// <summary>
        /// When equipment is advertised, the parent components are scanned for spectrometer devices
        /// and other equipment. More than one match raises DuplicateObjectException naming the
        /// first two found. Other composables pass without this check.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // only one spectrometer device per measurement unit
            if (composable is IEquipment)
            {
                List<IComposable> items = new List<IComposable>();
                foreach (KeyValuePair<Guid, IComposable> keyValuePair in this.ParentComponents)
                {
                    if (keyValuePair.Value is ISpectrometerDevice)
                    {
                        items.Add(keyValuePair.Value);
                    }
                    else if (keyValuePair.Value is IEquipment)
                    {
                        items.Add(keyValuePair.Value);
                    }
                }

                if (items.Count > 1)
                    throw new DuplicateObjectException(items[0].UniqueID, items[1].UniqueID,
                        "multiple use of same measurement unit", items[0].Name, items[1].Name);
            }
        }

        public event MeasurementUnitDataEvent DataReadEvent;
        public event MeasurementUnitErrorEvent ErrorEvent;
        /// <summary>
        /// new hides the base class event, so subscribers attached through a base-type reference go
        /// to the base event, not this one.
        /// </summary>
        public new event MeasurementUnitInitializationStateChangedEvent InitializationStateChangedEvent;

        /// <summary>
        /// Handler exceptions are logged rather than propagated, so a failing subscriber cannot
        /// abort the caller. A throwing handler still stops later handlers in the invocation list.
        /// </summary>
        protected virtual void RaiseDataReadEvent(ChannelScan channelScan)
        {
            try
            {
                DataReadEvent?.Invoke(this, channelScan);
            }
            catch (Exception e)
            {
                Logger.Error(Name, "Error invoking data read event handler: " + e.GetWellFormatedExceptionTree());
            }

        }

        /// <summary>
        /// Same logging guard as RaiseDataReadEvent, applied to error notifications.
        /// </summary>
        protected virtual void RaiseErrorEvent(DataServiceException error)
        {
            try
            {
                ErrorEvent?.Invoke(this, error);
            }
            catch (Exception e)
            {
                Logger.Error(Name, "Error invoking error event handler: " + e.GetWellFormatedExceptionTree());
            }
        }

        #region blacklamp swivel

        /// <summary>
        /// Puts each configured swivel into its starting position with waiting skipped: black and
        /// white out, blue in only when the unit has a blue LED. A unit with transmission results
        /// drops the black swivel first, so it is neither initialized nor moved here. Any hardware
        /// error is rethrown as DataServiceException carrying the original message.
        /// </summary>
        private void SwivelPrepare()
        {
            // reinitialize
            if (this.SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0)
            {
                // ignore black swiveler if measurement unit does internal measurements
                BlackSwivel = null;
            }

            try
            {
                if (BlackSwivel != null)
                {
                    BlackSwivel.Init();
                    BlackSwivel.SwivelIn(false, true);
                }
                if (WhiteSwivel != null)
                {
                    WhiteSwivel.Init();
                    WhiteSwivel.SwivelIn(false, true);
                }
                if (BlueSwivel != null)
                {
                    BlueSwivel.Init();
                    BlueSwivel.SwivelIn(this.HasBlueLed, true);
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
        }

        /// <summary>
        /// Positions black and white for the current OperationBehaviour, waiting after each move.
        /// In each branch the swivel moved out is switched before the one moved in. Blue is not
        /// touched, and with neither black nor white configured nothing happens.
        /// </summary>
        public void SwivelStart()
        {
            if (BlackSwivel == null && WhiteSwivel == null)
            {
                // ignore
                return;
            }
            // lots of work is done in the PLCs
            // waiting times should be normal set in measurement unit
            if (OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern ||
                OperationBehaviour == SpectralOperationBehavior.ReferenceRfb)
            {
                // reference - White is in
                SwivelBlackIn(false, false);
                SwivelWhiteIn(true, false);
            }
            else if (OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                // feedback (minimum reference) - Black is in
                SwivelWhiteIn(false, false);
                SwivelBlackIn(true, false);
            }
            else
            {
                // dark or sample is user friendly
                // Blacklamp out; Whitereference out
                SwivelBlackIn(false, false);
                SwivelWhiteIn(false, false);
            }
        }
        /// <summary>
        /// The swivel wrappers tolerate null, so an unconfigured swivel is skipped.
        /// </summary>
        private void SwivelBlackIn(bool doIn, bool ignoreWait = false)
        {
            this.BlackSwivel?.SwivelIn(doIn, ignoreWait);
        }

        private void SwivelWhiteIn(bool doIn, bool ignoreWait = false)
        {
            this.WhiteSwivel?.SwivelIn(doIn, ignoreWait);
        }

        // check and create Swiveler
        private void SwivelCheckPara()
        {
            // Rebuilds all swivels from scratch; without digital outputs all three stay null and
            // PrepareBlueLedActivation is not called.
            BlackSwivel = null;
            WhiteSwivel = null;
            BlueSwivel = null;

            if (this.DigitalOutputChannels?.Count > 0)
            {
                IDigitalOutputChannel doutDeviceBlue = null;
                // White configuration is validated even when HasSwivelingWhiteReference is false,
                // since its output channel is also what PrepareBlueLedActivation receives. An
                // unknown channel ID is replaced by the only output channel when exactly one
                // exists, which changes the stored configuration. With several channels it throws,
                // and so does a zero bit mask.
                if (WhiteReferenceBitConfiguration != null)
                {
                    if (!DigitalOutputChannels.Contains(WhiteReferenceBitConfiguration.DigitalOutputChannelId))
                    {
                        if (DigitalOutputChannels.Count == 1)
                            WhiteReferenceBitConfiguration.DigitalOutputChannelId = DigitalOutputChannels[0].UniqueID;
                        else
                            throw new MissingObjectException(UniqueID, "Missing or invalid configured output channel for swiveling white reference", Name);
                    }
                    if (WhiteReferenceBitConfiguration.Values == 0)
                    {
                        throw new MissingObjectException(UniqueID,
                            "Missing configured switch bit for swiveling white reference", Name);
                    }

                    doutDeviceBlue = DigitalOutputChannels[WhiteReferenceBitConfiguration.DigitalOutputChannelId];

                    if (HasSwivelingWhiteReference)
                    {
                        Swivel.ControlOut controlOut = new Swivel.ControlOut(
                            DigitalOutputChannels[WhiteReferenceBitConfiguration.DigitalOutputChannelId],
                            (ByteBitMask)WhiteReferenceBitConfiguration.Values, WhiteReferenceBitConfiguration.Invert,
                            WhiteReferenceDelayMs, ByteBitMask.AllBitsSet);

                        Swivel.ControlIn controlSwivelIn = null;
                        // Feedback is optional. It uses the configured input channel, else the
                        // only input channel, else none. A zero feedback mask also means no
                        // feedback, and the swivel is built with null inputs.
                        if (this.DigitalInputChannels?.Count > 0 && WhiteReferenceFeedbackBitConfiguration != null)
                        {
                            IDigitalInputChannel dinDevice;
                            if (DigitalInputChannels.Contains(WhiteReferenceFeedbackBitConfiguration.DigitalInputChannelId))
                            {
                                dinDevice =
                                    DigitalInputChannels[WhiteReferenceFeedbackBitConfiguration.DigitalInputChannelId];
                            }
                            else if (DigitalInputChannels.Count == 1)
                            {
                                dinDevice = this.DigitalInputChannels.First();
                            }
                            else
                            {
                                dinDevice = null;
                            }
                            if (WhiteReferenceFeedbackBitConfiguration.Values > 0 && dinDevice != null)
                            {
                                controlSwivelIn = new Swivel.ControlIn(dinDevice,
                                    (ByteBitMask)WhiteReferenceFeedbackBitConfiguration.Values, WhiteReferenceFeedbackBitConfiguration.Invert);
                            }
                        }

                        // The same feedback input is passed for both ControlIn arguments.
                        WhiteSwivel = new Swivel(controlOut, controlSwivelIn, controlSwivelIn, 2000, this);
                    }
                }

                // The black swivel follows the same rules as white, but its configuration is only
                // checked when HasSwivelingBlackReference is set.
                if (HasSwivelingBlackReference && BlackReferenceBitConfiguration != null)
                {
                    // set swiveler
                    // Output-Device
                    if (!DigitalOutputChannels.Contains(BlackReferenceBitConfiguration.DigitalOutputChannelId))
                    {
                        if (DigitalOutputChannels.Count == 1)
                            BlackReferenceBitConfiguration.DigitalOutputChannelId = DigitalOutputChannels[0].UniqueID;
                        else
                            throw new MissingObjectException(UniqueID, "Missing or invalid configured output channel for swiveling black reference", Name);
                    }

                    if (BlackReferenceBitConfiguration.Values == 0)
                    {
                        throw new MissingObjectException(UniqueID, "Missing configured switch bit for swiveling black reference", Name);
                    }

                    Swivel.ControlOut controlOut = new Swivel.ControlOut(
                        DigitalOutputChannels[BlackReferenceBitConfiguration.DigitalOutputChannelId],
                        (ByteBitMask)BlackReferenceBitConfiguration.Values, BlackReferenceBitConfiguration.Invert,
                        BlackReferenceDelayMs, ByteBitMask.AllBitsSet);

                    Swivel.ControlIn controlSwivelIn = null;
                    if (this.DigitalInputChannels?.Count > 0 && BlackReferenceFeedbackBitConfiguration != null)
                    {
                        IDigitalInputChannel dinDevice;
                        if (DigitalInputChannels.Contains(BlackReferenceFeedbackBitConfiguration.DigitalInputChannelId))
                        {
                            dinDevice =
                                DigitalInputChannels[BlackReferenceFeedbackBitConfiguration.DigitalInputChannelId];
                        }
                        else if (DigitalInputChannels.Count == 1)
                        {
                            dinDevice = this.DigitalInputChannels.First();
                        }
                        else
                        {
                            dinDevice = null;
                        }
                        if (BlackReferenceFeedbackBitConfiguration.Values > 0 && dinDevice != null)
                        {
                            controlSwivelIn = new Swivel.ControlIn(dinDevice,
                                (ByteBitMask)BlackReferenceFeedbackBitConfiguration.Values, BlackReferenceFeedbackBitConfiguration.Invert);
                        }
                    }

                    BlackSwivel = new Swivel(controlOut, controlSwivelIn, controlSwivelIn, 2000, this);
                }

                // doutDeviceBlue is null unless a white reference bit configuration exists.
                PrepareBlueLedActivation(doutDeviceBlue);
            }
        }

        /// <summary>
        /// No-op hook; derived units receive the white reference output channel or null.
        /// </summary>
        protected virtual void PrepareBlueLedActivation(IDigitalOutputChannel blueDO)
        {
            // overwritten by connected measurement unit class
        }
        #endregion
        #region implemention of ParameterizableBase


        /// <summary>
        /// Collects the selected parameter groups into one collection, filtered by read-only and
        /// read-write access. Five measurement entries have their values replaced by the current
        /// fields, so callers see the settings in effect. Returns null rather than an empty
        /// collection when nothing matched.
        /// </summary>
        public override PropertyCollection GetParameter(ParameterFilter parameterFilter,
            ParameterAccessTypeFilter parameterAccessTypeFilter)
        {
            bool showRd = (parameterAccessTypeFilter & ParameterAccessTypeFilter.ReadOnly) != 0;
            bool showRw = (parameterAccessTypeFilter & ParameterAccessTypeFilter.ReadWrite) != 0;

            // GLOBAL PARAMETER
            PropertyCollection messagePropertyCollection = new PropertyCollection();

            if ((parameterFilter & ParameterFilter.Measurement) != 0)
            {
                GetSpecialParameter(messagePropertyCollection, MeasurementParameter, showRd, showRw);

                foreach (CALREFEN.Common.Data.Property property in messagePropertyCollection)
                {
                    if (property.Name.Equals("OperationBehaviourEnum"))
                    {
                        property.Value = this.OperationBehaviour;
                        continue;
                    }

                    if (property.Name.Equals("TriggerMode"))
                    {
                        property.Value = this.TriggerMode;
                        continue;
                    }

                    if (property.Name.Equals("CycleCount"))
                    {
                        property.Value = this.StreamCycleCount;
                        continue;
                    }

                    if (property.Name.Equals("CycleIntervallMs"))
                    {
                        property.Value = this.StreamIntervalMs;
                        continue;
                    }

                    if (property.Name.Equals("MeasurementDelayMs"))
                    {
                        property.Value = this.MeasurementDelayMs;
                        continue;
                    }
                }
            }

            if ((parameterFilter & ParameterFilter.Configuration) != 0)
            {
                GetSpecialParameter(messagePropertyCollection, ConfigurationProperties, showRd, showRw);
            }

            if ((parameterFilter & ParameterFilter.Calibration) != 0)
            {
                GetSpecialParameter(messagePropertyCollection, CalibrationParameter, showRd, showRw);
            }

            return messagePropertyCollection.Count <= 0 ? null : messagePropertyCollection;

        }

        /// <summary>
        /// BlockWhileConnectionReset's result tells whether this call now holds
        /// _connectionResetLockObject, and the finally releases it only in that case. Applying
        /// under ExecuteReadingInternalLockObject keeps it from overlapping code that holds that
        /// lock.
        /// </summary>
        public override void ApplyParameter()
        {
            var connectionResetLockState = this.BlockWhileConnectionReset();
            try
            {
                // all recursive stuff (only ApplyParameterEvents)
                // done internally everywhere
                // but parameter only applied after mesasurement is done in the next ifs
                lock (ExecuteReadingInternalLockObject)
                {
                    base.ApplyParameter();
                }
            }
            finally
            {
                if (connectionResetLockState)
                    Monitor.Exit(this._connectionResetLockObject);
            }
        }

        /// <summary>
        /// Copies each writable property known to MeasurementParameter into it, mirrors the stored
        /// value into the matching field, then rebuilds action groups. Unknown and read-only
        /// properties are skipped. Passing MeasurementParameter itself skips the copy and only
        /// refreshes fields.
        /// </summary>
        public override void SetParameter(PropertyCollection parameter)
        {
            // fine tuning Parameters

            foreach (CALREFEN.Common.Data.Property property in parameter)
            {
                if (property.IsReadOnly || !MeasurementParameter.Contains(property.Name))
                    continue;

                if (MeasurementParameter != parameter)
                {
                    // function at first set then apply
                    // perhaps there are some logic checks and change of function calls
                    // check for not being MeasurementParameter is necessary to avoid endless loops
                    MeasurementParameter[property.Name].Value = property.Clone().Value;
                }

                switch (property.Name)
                {
                    case "OperationBehaviourEnum":
                        OperationBehaviour = (SpectralOperationBehavior)MeasurementParameter[property.Name].Value;
                        break;

                    case "TriggerMode":
                        TriggerMode = (TriggerMode)MeasurementParameter[property.Name].Value;
                        break;

                    case "CompensationsToBeDone":
                        RequestedCompensations = (ModuleCompensationFlags)MeasurementParameter[property.Name].Value;
                        break;

                    case "CompensationsToDeliver":
                        ResultMode = (ModuleResultFlags)MeasurementParameter[property.Name].Value;
                        break;

                    case "CycleCount":
                        // These unboxing casts require the stored value to be boxed as exactly
                        // uint; any other boxed type throws InvalidCastException.
                        StreamCycleCount = (uint)MeasurementParameter[property.Name].Value;
                        break;

                    case "CycleIntervallMs":
                        StreamIntervalMs = (uint)MeasurementParameter[property.Name].Value;
                        break;

                    case "MeasurementDelayMs":
                        MeasurementDelayMs = (uint)MeasurementParameter[property.Name].Value;
                        break;
                }
            }

            // Action groups are rebuilt once after all properties, so they reflect the final
            // combination.
            BuildActionGroups();
        }

        /// <summary>
        /// Runs before subcomponents apply their parameters, so behaviour and trigger mode are
        /// already taken from MeasurementParameter. The reference verification update gets null
        /// when _compensationInfo is absent.
        /// </summary>
        protected override void ApplyParameterPreSubcomponentsInternal()
        {
            // use values from measurement parameter settings
            UpdateReferenceVerificationParameter(_compensationInfo?.ReferenceVerification);
            OperationBehaviour = (SpectralOperationBehavior)MeasurementParameter["OperationBehaviourEnum"].Value;
            TriggerMode = (TriggerMode)MeasurementParameter["TriggerMode"].Value;
        }

        /// <summary>
        /// Refreshes fields and action groups through SetParameter. Unless no group exists or a
        /// reading is running, it then checks that the behaviour is available and prepares the
        /// first action group.
        /// </summary>
        protected override void ApplyParameterPastSubcomponentsInternal()
        {
            SetParameter(MeasurementParameter);

            //hope that setting changes are done before other parameter are applied
            //otherwise we did't find none actiongroup to be operational
            if (_actionGroups.Count < 1) { return; }
            if (IsReading) { return; }
            // An unsupported behaviour throws before any action group is touched.
            if (!AvailableOperationBehavior.Contains(OperationBehaviour))
            {
                throw new ProgrammableChannelException(UniqueID,
                    string.Format("{0} not supported", OperationBehaviour.ToString().Localize()).Localize(), Name);
            }

            // prepare in all modes - even a big line scan may be active
            try
            {
                ActionGroup primaryActionGroup = _actionGroups[0];
                primaryActionGroup.Reset();

                ActionCommandState s;
                do
                {
                    // Each pass advances the group's destination state and calls Do; any state
                    // other than Prepared or Aborted repeats the pair. Swivels are positioned only
                    // afterwards.
                    ++primaryActionGroup.DestinationSpectrumSourceResultActionCommandState;
                    s = primaryActionGroup.Do();
                } while (s != ActionCommandState.Prepared && s != ActionCommandState.Aborted);

                SwivelStart();
            }
            catch (Exception)
            {
                // On any failure every group is reset and the original exception is rethrown
                // unchanged.
                foreach (ActionGroup actionGroup in this._actionGroups)
                {
                    actionGroup.Reset();
                }

                throw;
            }
        }

        #endregion
        //time to determine the maximum possible integration time
        public int DetermineIntegrationTime(SpectralMeasurementChannelType spectralType, double fOptimalePercent, double fTolerancePercent,
                                            double fVielfaches, long timeoutInSeconds)
        {
            // Uses the full overload with its last argument true and discards the optimalQuality
            // result.
            return DetermineIntegrationTime(spectralType, fOptimalePercent, fTolerancePercent,
                fVielfaches, timeoutInSeconds, out bool optimalQuality, true);
        }

        // try to find a special spectrometer device dependend 
        // operation behavior
        // work around; actually it is not done in mu, but in fp
        private SpectralOperationBehavior DetermineOperationBehavior(SpectralMeasurementChannelType spectralType, bool oldRequiresInternalMaximumReference)
        {
            // Sample is the default; units with both transmission and reflection use the reference
            // behaviour except for transmission on simulated or file modules, which read their
            // transmission maximum under the (switched) minimum reference.
            SpectralOperationBehavior rv = SpectralOperationBehavior.SampleMeasurementBehaviour;
            if (SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0 && SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0)
            {
                if (spectralType == SpectralMeasurementChannelType.Reflection)
                {
                    rv = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                }
                else if (spectralType == SpectralMeasurementChannelType.Transmission)
                {
                    ISpectrumSource ss = GetSpectrumSource(spectralType, SpectralRange.UNKNOWN);
                    // Transmission switches only for a simulated module on a unit that is not
                    // IOfrA10, or for a spectra file module; other modules keep Sample.
                    if ((ss.Module is SimSpectrometerModule && !(this is IOfrA10)) || ss.Module is SpectraFileModule)
                    {
                        rv = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }
                }
                else
                {
                    rv = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                }
            }
            else
            {
                // Units lacking either channel type use the internal max reference behaviour only
                // if it is available, else Sample.
                if (AvailableOperationBehavior.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                {
                    rv = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                }
            }

            // For the Sample type with oldRequiresInternalMaximumReference set, ReferenceRfb
            // overrides everything chosen above.
            if (spectralType == SpectralMeasurementChannelType.Sample && oldRequiresInternalMaximumReference)
                return SpectralOperationBehavior.ReferenceRfb;
            else
                return rv;
        }
    }
}
