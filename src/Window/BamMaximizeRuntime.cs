/*
 * Maximizes every window the binder matches. ExecuteStep validates the binder variables and
 * collects the matching handles. It fails with NoWindowFound when there are none, otherwise
 * maximizes each handle through Muffle. It then writes variables from the first handle and a
 * dataset from the whole list.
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
    [ActivityRuntime(Executes = typeof(BamMaximizeActivity))]
    public class BamMaximizeRuntime : BamWindowRuntime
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
            Log(R.MaximizingWindow);
            foreach (var hwnd in hwnds)
                Muffle(() => MaximizeWindow(hwnd));

            Progress = 85;
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }

        private static void MaximizeWindow(IntPtr hwnd)
        {
            // An MDI child is maximized by asking its parent, the MDI client, with the child
            // handle as wParam. Any other window goes to ShowWindow.
            if (IsMdiChild(hwnd))
                Windows.SendMessage(Windows.GetParent(hwnd), WM.MDIMAXIMIZE, hwnd, IntPtr.Zero);
            else
                Windows.ShowWindow(hwnd, SW.SHOWMAXIMIZED);
        }
    }
}
