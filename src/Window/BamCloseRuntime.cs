using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.Enum;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamCloseActivity))]
    public class BamCloseRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamCloseBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);
            Progress = 15;

            Log(R.FindingMatchingWindows);
            var hwnds = GetMatchingWindows(binder);
            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Progress = 65;

            Log(R.ClosingWindow);
            // Each close is muffled so that one failing window does not stop the remaining windows
            // from being closed.
            foreach (var window in hwnds)
                Muffle(() => CloseWindow(window, binder.CloseType == CloseType.Forced));

            Progress = 85;

            // Variables describe only the first match, while the dataset lists every matched
            // handle.
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }

        private static void CloseWindow(IntPtr hwnd, bool force)
        {
            // For an MDI child, WM_MDIDESTROY is sent to its parent, which owns and tears down the
            // child; force has no effect on this path.
            if (IsMdiChild(hwnd))
            {
                // send close message to parent with the MDI hwnd, this is the simple/preferred way of closing an MDI child
                // (see https://docs.microsoft.com/en-us/windows/win32/winmsg/wm-mdidestroy)
                Windows.SendMessage(Windows.GetParent(hwnd), WM.MDIDESTROY, hwnd, IntPtr.Zero);
            }
            else
            {
                if (force)
                {
                    var className = Windows.GetWindowClassW(hwnd);
                    // Java AWT frames get WM_QUIT posted instead of having their process killed.
                    if (!string.IsNullOrWhiteSpace(className) &&
                        className.Equals("SunAwtFrame", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // post quit (WM_QUIT) message to Java Application to prevent halts in BelveNex
                        if (!Windows.PostMessage(hwnd, WM.QUIT, IntPtr.Zero, IntPtr.Zero))
                            throw new ActivityException(WindowError.CannotCloseWindow,
                                R.ErrorCannotCloseWindow_f, Marshal.GetLastWin32Error());
                    }
                    else
                    {
                        // kill process related to window, AM Dissection 9.5 also did this
                        try
                        {
                            uint pid = 0;
                            Windows.GetWindowThreadProcessId(hwnd, out pid);

                            // A zero pid means the window thread could not be resolved, so no
                            // process is killed and the close is reported as failed.
                            if (pid != 0)
                            {
                                using var process = Process.GetProcessById((int)pid);
                                // Killing the process ends every window it owns, not only the
                                // matched one.
                                process.Kill();
                            }
                            else
                            {
                                throw new ActivityException(WindowError.CannotCloseWindow,
                                R.ErrorCannotCloseWindow_f, Marshal.GetLastWin32Error());
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every failure in this block, including the exception thrown just
                            // above, is rewrapped as a CannotCloseWindow error.
                            throw new ActivityException(WindowError.CannotCloseWindow,
                                R.ErrorCannotCloseWindow_f, ex);
                        }
                    }
                }
                else
                {
                    // Non-forced close posts WM_CLOSE without waiting, so the application may
                    // still decline or show a prompt.
                    if (!Windows.PostMessage(hwnd, WM.CLOSE, IntPtr.Zero, IntPtr.Zero))
                        throw new ActivityException(WindowError.CannotCloseWindow,
                            R.ErrorCannotCloseWindow_f, Marshal.GetLastWin32Error());
                }
            }
        }
    }
}
