/*
 * Restores every matching window from its minimized or maximized state. ExecuteStep validates,
 * finds the matching handles and throws NoWindowFound when none match. It restores each handle
 * through Muffle, then writes variables from the first handle and a dataset from the full list.
 */
using System;
using System.Runtime.InteropServices;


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
    [ActivityRuntime(Executes = typeof(BamRestoreActivity))]
    public class BamRestoreRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamWindowBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);

            Progress = 15;
            Log(R.FindingMatchingWindows);
            var hwnds = GetMatchingWindows(binder);

            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.NoWindowFound, R.ErrorWindowNotFound);

            Progress = 65;
            Log(R.RestoringWindow);

            foreach (var hwnd in hwnds)
                Muffle(() => RestoreWindow(hwnd));

            Progress = 85;
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }

        private static void RestoreWindow(IntPtr hwnd)
        {
            // An MDI child is restored by sending MDIRESTORE to its parent, the MDI client, with
            // the child as wParam. Any other window uses ShowWindow with SW.RESTORE.
            if (IsMdiChild(hwnd))
                Windows.SendMessage(Windows.GetParent(hwnd), WM.MDIRESTORE, hwnd, IntPtr.Zero);
            else
                Windows.ShowWindow(hwnd, SW.RESTORE);
        }
    }
}
