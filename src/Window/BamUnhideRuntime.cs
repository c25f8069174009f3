using System;
using System.Collections.Generic;
using System.Linq;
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
    [ActivityRuntime(Executes = typeof(BamUnhideActivity))]
    public class BamUnhideRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamWindowBinder)args.Binder;

            binder.ValidateVariables(this);

            Progress = 5;
            Log(R.FindingMatchingWindows);
            Progress = 15;

            var hwnds = new List<IntPtr>();
            // A single FindWindows call is made here, with none of the base class's retry loop or
            // its error swallowing, so a window that is still appearing is not waited for.
            var handles = Engine.FindWindows(binder.RWindowTitleSpec, binder.RWindowClassSpec, binder.RWindowHandleSpec,
                binder.IncludeHiddenWindows);


            if (!binder.MustContainObjects)
            {
                hwnds.AddRange(handles);
            }
            else
            {
                Log(R.FindingMatchingObjects);
                Progress = 35;

                foreach (var handle in handles)
                {
                    var matches = true;
                    var hasFilter = false;

                    // An AccessibilityException is not caught here, so one failing window fails
                    // the whole step.
                    using (var window = Engine.FromWindowHandle(handle))
                    {
                        foreach (var set in binder.ObjectPropertySets)
                        {
                            if (!set.IsFilteringEnabled) continue;

                            hasFilter = true;

                            var nodes = window.Find(set.RGetMatchRules(), node =>
                            {
                                PumpMessages();
                                return !IsTaskAborting;
                            }, true);
                            var matchingnodes = nodes.Where(tempNode => tempNode.IsVisible);

                            using (var node = matchingnodes.FirstOrDefault())
                            {
                                // A visible match lets the filter pass; any enabled filter without
                                // one rejects the window.
                                if (node != null) continue;
                                matches = false;
                                break;
                            }
                        }
                    }

                    // The rule is the same as in the base class: a window is kept only when at
                    // least one filter is enabled and every enabled filter matched.
                    if (matches & hasFilter)
                        hwnds.Add(handle);
                }
            }

            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Progress = 95;

            Log(R.UnhidingWindow);
            foreach (var window in hwnds)
                Muffle(() => Windows.ShowWindow(window, SW.SHOW));

            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }
    }
}
