/*
 * Picks the configured device slot this program instance runs on, claims it, and places the main
 * window on that slot's monitor. It builds a label for every slot and works out which supported
 * slots are still free. It then takes a preferred or single candidate, or lets the user choose. If
 * another instance claimed the slot in the meantime, it asks again. When no slot is free, the
 * application shuts down. On success it sets the view model, the logger and the window bounds for
 * the chosen slot.
 */
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Babel;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Generic;
using CALREFEN.UI.WPF.Win32Interop;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Versioning;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using System;
using CALREFEN.UI.WPF;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("SelectSlotForMultiInstance")]
    public class TcTaskSelectSlotForMultiInstance : TcTaskRegistrar
    {
        #region Construction and Destruction
        public TcTaskSelectSlotForMultiInstance()
        {
        }
        #endregion

        #region Methods

        public override TcTaskResult ExecuteOperations()
        {
            var mi = App.MultiInstance;

            // A missing multi-instance object, or a maximum of one instance, leaves nothing to
            // choose, so the task fails.
            if ((mi?.MaxInstanceCounter ?? 0) <= 1)
            {
                LogWarn($"mi?.MaxInstanceCounter = {mi?.MaxInstanceCounter}");
                return TcTaskResult.Failed;
            }

            var repeatSelection = false;
            // The preferred index is used on the first pass only; it is cleared if that slot
            // cannot be activated.
            var preferredIndex = mi.PreferredSlotIndex>=0 ? mi.PreferredSlotIndex : -1;

            do
            {
                var supportedSlots = new List<string>();
                var freeSlots = new List<string>();
                // freeSlots gets a label for every slot, so its positions match AllSlots indices.
                // supportedSlots keeps only supported slots whose index no running instance uses.
                for (var slotIndex = 0; slotIndex < mi.AllSlots.Count; slotIndex++)
                {
                    var s = mi.AllSlots[slotIndex];
                    var label = $"{s.Name}: {s.DeviceAddress}";
                    freeSlots.Add(label);
                    if (mi.SupportedSlots.Contains(s) && !mi.UsedIndizees.Contains(slotIndex))
                    {
                        supportedSlots.Add(label);
                    }
                }

                // With no slot left, the force-exit message shows how many slots are in use, and
                // the application shuts down on the UI thread.
                if (supportedSlots.Count == 0)
                {
                    MainViewModel.Instance.MainViewForceExitMessage = string.Format("ViewStartUpPrepareConfigData_TooManyInstances_Error{0}".Localize(), mi.UsedIndizees.Count);
                    MainViewModel.Instance.MainViewForceExit = true;
                    CALREFEN.UI.WPF.ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                    {
                        System.Windows.Application.Current.Shutdown(-1);
                    });
                    return TcTaskResult.AbortAndShutdown;
                }


                string selection;
                // A preferred index picks from all slots, not only the free supported ones. A
                // single candidate is taken without asking.
                if (preferredIndex >= 0)
                {
                    selection = freeSlots[preferredIndex];
                }
                else if (supportedSlots.Count == 1)
                {
                    selection = supportedSlots[0];
                }
                else
                {
                    selection = UILink.ShowListSelector("Select slot for program instance", supportedSlots);
                }
                // Labels are compared without regard to case. A selection that matches no label
                // shows UnknownSlot and fails the task.
                var selectedIndex = freeSlots.FindIndex(x=> string.Compare(x, selection, StringComparison.InvariantCultureIgnoreCase) == 0);
                if(selectedIndex < 0 )
                {
                    this.UILink.ShowUserMessage("UnknownSlot", "", UserMessageType.Ok, null, 0, new [] {selection});
                    return TcTaskResult.Failed;
                }

                // When ActivateSlotIndex returns false, the slot was not claimed. The loop then
                // shows a status, waits two seconds and asks again without the preferred index.
                repeatSelection = !mi.ActivateSlotIndex(selectedIndex, true);
                if (repeatSelection)
                {
                    UILink.ShowStatusMessage("Selection already in use. Please select again.");
                    preferredIndex = -1;
                    Thread.Sleep(2000);
                }
                else
                {
                    var selectedSlot = mi.AllSlots[selectedIndex];
                    MainViewModel.Instance.SlotName = selectedSlot.Name;
                    MainViewModel.Instance.SlotAddress = selectedSlot.DeviceAddress;
                    MainViewModel.Instance.MultiInstanceFrame = true;
                    App.ConfigureAppLogger(mi.ActiveSlotIndex);

                    // MonitorIndex is used as one-based against Screens. slotIndexForMonitor is
                    // the slot's position among the slots on the same monitor.
                    var screen = mi.Screens[selectedSlot.MonitorIndex - 1];
                    var slotsOfSameMonitor = mi.AllSlots.Where(x => x.MonitorIndex == selectedSlot.MonitorIndex).ToList();
                    var slotNumbForMonitor = slotsOfSameMonitor.Count();
                    var slotIndexForMonitor = slotsOfSameMonitor.LastIndexOf(selectedSlot);
                    CALREFEN.UI.WPF.ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                    {
                        var appWindow = System.Windows.Application.Current.MainWindow;
                        var minHeight = Convert.ToInt32(Math.Floor(appWindow.MinHeight));
                        var minWidth = Convert.ToInt32(Math.Floor(appWindow.MinWidth));
                        // These give how many minimum-size windows fit across and down the working
                        // area. If the monitor has more slots than that, the window keeps its size
                        // and is only activated.
                        var colsMax = screen.WorkingArea.Width / minWidth;
                        var rowsMax = screen.WorkingArea.Height / minHeight;
                        if (slotNumbForMonitor <= colsMax * rowsMax)
                        {
                            var callsNeeded = 0;
                            var cols = 0;
                            // cols ends up as the slot count divided by colsMax, rounded up, and
                            // it divides the height; rows divides the width. Example: 1920x1080
                            // with a 600x400 minimum gives colsMax 3 and rowsMax 2. Four slots
                            // then give cols 2 and rows 2, so each window is 960x540, and slot
                            // position 3 sits at left 960, top 540.
                            while (callsNeeded < slotNumbForMonitor)
                            {
                                cols++;
                                callsNeeded += colsMax;
                            }

                            // Example: two slots with colsMax 3 and rowsMax 3 give cols 2 and rows
                            // 1. Each window then spans the full width and half the height.
                            if(cols==1 && rowsMax > 2)
                            {
                                cols = 2; // two rows at least.
                            }
                            var rows = (slotNumbForMonitor + cols - 1) / cols;

                            appWindow.Height = screen.WorkingArea.Height;
                            appWindow.Height /= cols;
                            appWindow.Width = screen.WorkingArea.Width;
                            appWindow.Width /= rows;
                            appWindow.Left = screen.WorkingArea.Left;
                            appWindow.Left += appWindow.Width * (slotIndexForMonitor % rows);
                            appWindow.Top = screen.WorkingArea.Top;
                            appWindow.Top += appWindow.Height * (slotIndexForMonitor / rows);

                            var window = new System.Windows.Forms.NativeWindow();
                            window.AssignHandle(new System.Windows.Interop.WindowInteropHelper(appWindow).Handle);
                            NativeFunctions.ShowWindow(window.Handle, SW.RESTORE);
                            appWindow.WindowState = WindowState.Normal;
                        }
                        appWindow.Activate();
                        appWindow.Focus();

                    });
                }
            } while (repeatSelection);

            return TcTaskResult.Continue;
        }
        protected override bool InitializeProperties()
        {
            return true;
        }
        #endregion
    }
}
