/*
 * Simulated hardware interface for the simulated spectrometer. It exposes a fixed device address
 * derived from its unique ID as a status value. It reports an unknown connection type that can be
 * neither scanned for nor changed, and it does no work at initialization or deinitialization. Its
 * service-mode actions return a positive result, a negative result or an exception. A further
 * action waits and then returns a long text both as a message and as a named text file attachment,
 * so each kind of action outcome can be exercised.
 */
using System;
using System.Threading;

using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Composables.Action;

using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.HardwareInterface, "Simulation")]
    public class SimSpectrometerInterface : SpectralInterfaceBase, IConnection
    {
        #region Variables
        /// <summary>
        /// Backing field for DeviceAddress, set once in the constructor.
        /// </summary>
        private string _deviceAddress;
        #endregion

        #region Status values

        [StatusValueProperty("Device address", StatusValueClass.Static, StatusValueScope.Device)]
        public string DeviceAddress
        {
            get => _deviceAddress;
            set
            {
                _deviceAddress = value;
                // Every assignment raises the status value change, including the one from the
                // constructor.
                OnStatusValuePropertyChanged(value);
            }
        }

        #endregion

        #region IConnection
        /// <summary>
        /// No real connection exists, so the type is Unknown and address scanning and changing are
        /// both unavailable.
        /// </summary>
        public DeviceConnectionType ConnectionType => DeviceConnectionType.Unknown;

        public bool CanScanForDeviceAddress => false;

        public bool CanChangeDeviceAddress => false;
        #endregion

        public SimSpectrometerInterface()
        {
            // The address comes from the ID hash, so it stays fixed while the ID stays the same;
            // System.Math.Abs throws for int.MinValue.
            DeviceAddress = System.Math.Abs(UniqueID.GetHashCode()).ToString();
        }

        #region Initialization

        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// There is nothing to set up, so initialization always succeeds.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        #endregion

        public override void PreSubcomponentsDeInit()
        {
            
        }

        #region Composable Actions
        [ComposableAction(nameof(GetPositiveResult), "Get Positive Result", "Reads the info string from the interface", IsServiceModeOnly = true)]
        public ComposableActionResult GetPositiveResult()
        {
            // Success result whose text combines the unique ID and a fixed message on separate
            // lines.
            return new ComposableActionResult(true, "Interface Info", UniqueID + Environment.NewLine + "Positive result of composable action", true);
        }

        [ComposableAction(nameof(GetNegativeResult), "Get Negative Result", "Reads the info string from the interface", IsServiceModeOnly = true)]
        public ComposableActionResult GetNegativeResult()
        {
            // Same payload as GetPositiveResult, but with a false success flag.
            return new ComposableActionResult(false, "Interface Info", UniqueID + Environment.NewLine + "Negative result of composable action", true);
        }

        [ComposableAction(nameof(GetException), "Get Exception", "Get an exception", IsServiceModeOnly = true)]
        public ComposableActionResult GetException()
        {
            // Always throws, so callers see an action that fails with an exception instead of
            // returning a result.
            throw new Exception("Exception for test");
        }

        /// <summary>
        /// Multi-line text built with Environment.NewLine, so its line endings follow the platform.
        /// </summary>
        private static readonly string Goethe =
            @"Wer reitet so spät durch Nacht und Wind?" + Environment.NewLine +
            "Es ist der Vater mit seinem Kind;" + Environment.NewLine +
            "Er hat den Knaben wohl in dem Arm," + Environment.NewLine +
            "Er fasst ihn sicher, er hält ihn warm." + Environment.NewLine + Environment.NewLine +
            @"Mein Sohn, was birgst du so bang dein Gesicht? -" + Environment.NewLine +
            "Siehst, Vater, du den Erlkönig nicht?" + Environment.NewLine +
            "Den Erlenkönig mit Kron’ und Schweif? -" + Environment.NewLine +
            "Mein Sohn, es ist ein Nebelstreif. " + Environment.NewLine + Environment.NewLine +
            @"""Du liebes Kind, komm, geh mit mir!" + Environment.NewLine +
            "Gar schöne Spiele spiel’ ich mit dir;" + Environment.NewLine +
            "Manch’ bunte Blumen sind an dem Strand," + Environment.NewLine +
            @"Meine Mutter hat manch gülden Gewand."" -" + Environment.NewLine + Environment.NewLine +
            "Mein Vater, mein Vater, und hörest du nicht," + Environment.NewLine +
            "Was Erlenkönig mir leise verspricht? -" + Environment.NewLine +
            "Sei ruhig, bleibe ruhig, mein Kind;" + Environment.NewLine +
            "In dürren Blättern säuselt der Wind. -" + Environment.NewLine + Environment.NewLine +
            @"""Willst, feiner Knabe, du mit mir gehn?" + Environment.NewLine +
            "Meine Töchter sollen dich warten schön;" + Environment.NewLine +
            "Meine Töchter führen den nächtlichen Reihn" + Environment.NewLine +
            @"Und wiegen und tanzen und singen dich ein."" -" + Environment.NewLine + Environment.NewLine +
            "Mein Vater, mein Vater, und siehst du nicht dort" + Environment.NewLine +
            "Erlkönigs Töchter am düstern Ort? -" + Environment.NewLine +
            "Mein Sohn, mein Sohn, ich seh’ es genau:" + Environment.NewLine +
            "Es scheinen die alten Weiden so grau. -" + Environment.NewLine + Environment.NewLine +
            @"""Ich liebe dich, mich reizt deine schöne Gestalt;" + Environment.NewLine +
            @"Und bist du nicht willig, so brauch’ ich Gewalt."" -" + Environment.NewLine +
            "Mein Vater, mein Vater, jetzt faßt er mich an!" + Environment.NewLine +
            "Erlkönig hat mir ein Leids getan! -" + Environment.NewLine + Environment.NewLine +
            @"Dem Vater grauset’s; er reitet geschwind," + Environment.NewLine +
            "Er hält in Armen das ächzende Kind," + Environment.NewLine +
            "Erreicht den Hof mit Mühe und Not;" + Environment.NewLine +
            @"In seinen Armen das Kind war tot."");" + Environment.NewLine + Environment.NewLine +
            @"~Johann Wolfgang von Goethe~";

        [ComposableAction("ErlkönigVonGoethe", "Erlkönig von J.W. von Goethe", "Der Erlkönig von Johann Wolfgang von Goethe", IsServiceModeOnly = true)]
        public static ComposableActionResult GetErlkoenigVonGoethe()
        {
            // Blocks the calling thread for three seconds before returning, which makes this a
            // long-running action.
            Thread.Sleep(3000);
            // The same text is returned as the message and as a text file attachment.
            return new ComposableActionResult(true, "Erlkönig von J.W. von Goethe", Goethe, true, new NamedByteData("Der Erlkönig von Johann Wolfgang von Goethe.txt", Goethe));
        }
        #endregion
    }
}
