/*
 * Blocks until matching windows open, close, gain focus or lose focus, polling every 100
 * milliseconds. ExecuteStep logs the kind of wait and gives an empty list to MainWaitLoop, which
 * fills it with the handles that matter when the wait ends. Afterwards the step can focus the
 * first handle and, except for close waits, writes variables and a dataset from that list.
 * GetFocusedWindow returns the foreground window or its active MDI child, and the window-exists
 * check uses it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;


using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.Enum;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamWaitActivity))]
    public class BamWaitRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamWaitBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);

            Progress = 15;
            switch (binder.WaitType)
            {
                case WaitType.WaitWindowOpen:
                    Log(R.WaitingForWindowOpen);
                    break;

                case WaitType.WaitWindowClose:
                    Log(R.WaitingForWindowClose);
                    break;

                case WaitType.WaitWindowGainFocus:
                    Log(R.WaitingForWindowGainFocus);
                    break;

                case WaitType.WaitWindowLoseFocus:
                    Log(R.WaitingForWindowLoseFocus);
                    break;
            }

            var hwnds = new List<IntPtr>();
            MainWaitLoop(binder, hwnds);

            // An abort ends MainWaitLoop with a plain break. It is turned into an abort exception
            // here, before any focusing or output.
            if (IsTaskAborting)
                throw new AmAbortException();

            Progress = 90;
            if (binder.FocusWindow && 
                binder.WaitType != WaitType.WaitWindowClose)
            {
                // For a lose-focus wait the list holds the previous poll's matches. If focus was
                // already elsewhere on the first poll, the list is empty and this throws.
                if (hwnds.Count < 1)
                    throw new ActivityException(ActiveAccessibilityError.NoWindowFound, R.ErrorWindowNotFound);

                if (!FocusWindow(hwnds[0]))
                    throw new ActivityException(WindowError.FailedToActivateWindow, R.ErrorCannotFocusWindow);
            }

            Progress = 95;
            // Close waits write their variables and dataset inside the loop, while the windows
            // still exist.
            if (binder.WaitType != WaitType.WaitWindowClose)
            {
                if (hwnds.Count > 0)
                    UpdateVariables(binder, hwnds[0]);

                CreateDataset(binder, hwnds);
            }
        }

        /// <summary>
        /// Each poll queries the matching windows again and checks the wait condition. An open wait
        /// stores all matches and a gain-focus wait stores only the focused window before breaking.
        /// Close and lose-focus waits break without storing, so matches keeps the list from the
        /// poll before. A poll that does not end the wait overwrites matches with the current list.
        /// </summary>
        protected void MainWaitLoop(BamWaitBinder binder, List<IntPtr> matches)
        {
            double exactProgress = Progress;
            Log(R.FindingMatchingWindows);
            try
            {
                while (true)
                {
                    if (IsTaskAborting)
                    {
                        break;
                    }
                    
                    PumpMessages();

                    var hwnds = GetMatchingWindows(binder);

                    //close window
                    if (binder.WaitType == WaitType.WaitWindowClose)
                    {
                        if (hwnds.Count > 0)
                        {
                            UpdateVariables(binder, hwnds[0]);
                            CreateDataset(binder, hwnds);
                        }
                        
                        if (hwnds.Count < 1)
                        {
                            break;
                        }
                    }
                    
                    //open window 
                    else if (binder.WaitType == WaitType.WaitWindowOpen)
                    {
                        if (hwnds.Count > 0)
                        {
                            matches.Clear();
                            matches.AddRange(hwnds);
                            break;
                        }
                    }
                    else
                    {
                        var focused = GetFocusedWindow(binder.IsChildWindow);

                        if (binder.WaitType == WaitType.WaitWindowGainFocus)
                        {
                            if (hwnds.Any(w => w == focused))
                            {
                                matches.Clear();
                                matches.Add(focused);
                                break;
                            }
                        }
                        else if (binder.WaitType == WaitType.WaitWindowLoseFocus)
                        {
                            if (!hwnds.Any(w => w == focused))
                            {
                                break;
                            }
                        }
                    }

                    matches.Clear();
                    matches.AddRange(hwnds);

                    if (Progress < 90)
                    {
                        // Progress is kept as a double so the 0.15 steps add up. Starting from 15,
                        // seven polls reach 16.05 and show 16, and growth stops once 90 is
                        // reached.
                        exactProgress += .15;
                        Progress = (int)exactProgress;
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the wait. It is logged, and the step fails with it.
                AmPluginComponent.WriteToWindowsLog(1000,ex.StackTrace);
                throw;
            }
        }


        /// <summary>
        /// With isChildWindow false, returns the foreground window. Otherwise it asks the
        /// foreground window's MDI client for its active child. It falls back to the foreground
        /// window when there is no MDI client or no active child.
        /// </summary>
        public static IntPtr GetFocusedWindow(bool isChildWindow)
        {
            //
            // FOREGROUND WINDOW (ie TOP MOST)
            //
            IntPtr hwnd = Windows.GetForegroundWindow();

            //
            // MDI CHILD WINDOW
            //
            if (!isChildWindow)
            {
                return hwnd;
            }
            
            //
            // GET MDI CLIENT FROM FOREGROUND
            //
            IntPtr mdi = GetMdiClientFromTopWindow(hwnd);
            if (mdi == IntPtr.Zero)
                return hwnd;

            //
            // MDI ACTIVE CHILD
            //
            IntPtr active = Windows.SendMessage(mdi, WM.MDIGETACTIVE, IntPtr.Zero, IntPtr.Zero);
            return (active == IntPtr.Zero ? hwnd : active);
        }
    }
}
