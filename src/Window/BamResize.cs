/*
 * Resizes each matching window to the binder's width and height and keeps its position.
 * ExecuteStep reads the size once, finds the matching handles and calls ResizeWindow for each one
 * through Muffle. It then writes variables from the first handle and a dataset from all of them.
 */
using System;
using System.Runtime.InteropServices;


using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.NativeMethods;
using BelveNex.Utilities.WinApi.Enum;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamResizeActivity))]
    public class BamResize : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamResizeBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);

            // The size is read before the windows are found, so every matched window gets the same
            // width and height.
            int width = binder.RWidth;
            int height = binder.RHeight;

            Progress = 15;
            Log(R.FindingMatchingWindows);
            var hwnds = GetMatchingWindows(binder);

            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.NoWindowFound, R.ErrorWindowNotFound);

            Progress = 65;
            Log(R.ResizingWindow);

            foreach (var hwnd in hwnds)
                Muffle(() => ResizeWindow(hwnd, width, height));

            Progress = 85;
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }

        private static void ResizeWindow(IntPtr hwnd, int width, int height)
        {
            // NOMOVE makes SetWindowPos ignore the 0,0 position, and NOZORDER makes it ignore the
            // null insert-after handle. A false return becomes a FailedToResizeWindow error.
            if (!Windows.SetWindowPos(hwnd, IntPtr.Zero, 0, 0,
                width, height,
                SWP.NOMOVE | SWP.NOZORDER | SWP.NOACTIVATE | SWP.NOOWNERZORDER))
            {
                throw new ActivityException(WindowError.FailedToResizeWindow, R.ErrorCannotResizeWindow);
            }
        }
    }
}
