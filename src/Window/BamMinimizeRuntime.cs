/*
 * Minimizes every window the binder matches. The step validates variables and finds the matching
 * handles, throwing NoWindowFound if there are none. It sends SW.MINIMIZE to each handle through
 * Muffle, then writes variables from the first handle and a dataset from the whole list.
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
    [ActivityRuntime(Executes = typeof(BamMinimizeActivity))]
    public class BamMinimizeRuntime : BamWindowRuntime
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
            Log(R.MinimizingWindow);

            // Unlike maximize and restore, MDI children get no special case here; every handle
            // goes straight to ShowWindow.
            foreach (var hwnd in hwnds)
                Muffle(() => Windows.ShowWindow(hwnd, SW.MINIMIZE));

            Progress = 85;
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }
    }
}
