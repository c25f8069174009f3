using System;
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
    [ActivityRuntime(Executes = typeof(BamHideActivity))]
    public class BamHideRuntime : BamWindowRuntime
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
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Progress = 65;

            Log(R.HidingWindow);
            // Each hide is muffled so one failure does not stop the remaining windows from being
            // hidden.
            foreach (var window in hwnds)
                Muffle(() => Windows.ShowWindow(window, SW.HIDE));

            Progress = 85;

            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }
    }
}
