/*
 * Referencing service that, for one referencing run, lends its user interaction timeout and
 * cancellation source to a shared FilterChangerManager and hands that manager to its condition
 * provider. OnInit saves the manager's previous values and swaps in its own; OnDeinit puts the
 * saved values back before the base deinit runs. The constructor raises the user interaction
 * timeout to 60 minutes, which through OnInit also applies to filter changer waits during
 * referencing.
 */
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Referencing;
using System;
using System.Collections.Generic;
using System.Threading;
using Tool.TestCenter.Core.HardwareDevice;

namespace Tool.TestCenter.Core
{
    public class TcReferencingService : CALREFEN.Toolkit.Process.Referencing.ToolkitReferencingService
    {
        public TcFilterChangerManager? FilterChangerManager { get; set; }

        /// <summary>
        /// Values saved in OnInit for OnDeinit to restore; null means there is nothing to restore.
        /// </summary>
        private TimeSpan? _oldUserInteractionTimeout;
        private CancellationTokenSource? _oldCurrentCancellationTokenSource;

        public TcReferencingService(string name, IEnumerable<IMeasurementUnit> measurementUnits, 
            IReferenceEvents eventManager, IInputRequestManager inputManager) : 
            base(name, measurementUnits, eventManager, inputManager)
        {
            // verlängert wegen ['2311151555'] TestCenter WP_6.1.5: TransmissionWhite, Laden der Referenzen sehr langsam, Timeout:
            UserInteractionTimeout = TimeSpan.FromMinutes(60);
        }

        protected override bool OnInit()
        {
            // Base init runs first, so the condition provider and CurrentCancellationTokenSource
            // exist before they are shared below.
            base.OnInit();
            // WP_6.1.4: ReferenceService mitbenutzung des 'FilterChangerManager' ermöglichen.
            if (FilterChangerManager != null)
            {
                _oldUserInteractionTimeout = FilterChangerManager.UserInteractionTimeout;
                FilterChangerManager.UserInteractionTimeout = UserInteractionTimeout;
                _oldCurrentCancellationTokenSource = FilterChangerManager.CurrentCancellationTokenSource;
                FilterChangerManager.CurrentCancellationTokenSource = CurrentCancellationTokenSource;
            }
            if (ReferenceConditionProvider is TcReferenceConditionProvider tcrcp)
            {
                // Assigned even when the manager is null, which clears a manager the provider held
                // before.
                tcrcp.FilterChangerManager = FilterChangerManager;
            }
            return true;
        }

        protected override void OnDeinit()
        {
            // WP_6.1.4: ReferenceService mitbenutzung des 'FilterChangerManager' ermöglichen.
            if (FilterChangerManager != null)
            {
                if (_oldUserInteractionTimeout.HasValue)
                {
                    FilterChangerManager.UserInteractionTimeout = _oldUserInteractionTimeout.Value;
                }
                if (_oldCurrentCancellationTokenSource != null)
                {
                    FilterChangerManager.CurrentCancellationTokenSource = _oldCurrentCancellationTokenSource;
                }
            }
            base.OnDeinit();
        }


        protected override IReferenceConditionProvider GetReferenceConditionProvider()
        {
            // Reuses an assigned provider, otherwise creates a TcReferenceConditionProvider, the
            // type that OnInit and GetTcReferenceConditionProvider look for.
            return ReferenceConditionProvider ?? new TcReferenceConditionProvider(InputManager);
        }

        public TcReferenceConditionProvider? GetTcReferenceConditionProvider()
        {
            return ReferenceConditionProvider as TcReferenceConditionProvider;
        }

    }
}
