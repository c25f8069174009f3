/*
 * Evaluates a condition on the matching windows: none exist, some exist, one has focus, or none
 * has focus. The matches come from BamWindowRuntime's static helpers. The list chosen for the
 * condition goes to variables and a dataset before the outcome is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;


using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamWindowExistsActivity))]
    public class BamWindowExistsRuntime : ConditionalActivityRuntime
    {
        protected override bool Evaluate(EvaluateArgs args)
        {
            var binder = (BamWindowExistsBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);

            Progress = 15;
            Log(R.FindingMatchingWindows);
            var results = BamWindowRuntime.GetMatchingWindows(this, binder);

            Progress = 65;
            Log(R.CheckingWindowState);

            List<IntPtr> windows = null;
            bool outcome = false;
            if (binder.WindowStateCondition == WindowStateCondition.DoesNotExist)
            {
                // With no windows there is nothing to describe, so an empty dataset is written and
                // no variables are updated.
                outcome = results.Count < 1;
                windows = new List<IntPtr>();
            }
            else if (binder.WindowStateCondition == WindowStateCondition.Exists)
            {
                outcome = results.Count > 0;
                windows = results;
            }
            else
            {
                // Focus is judged against the foreground window, or against its active MDI child
                // when the binder targets child windows.
                var focused = BamWaitRuntime.GetFocusedWindow(binder.IsChildWindow);

                if (binder.WindowStateCondition == WindowStateCondition.Focused)
                {
                        outcome = results.Any(w => w == focused);

                    // When the condition holds, the output describes only the focused window;
                    // otherwise it lists every match.
                    if (outcome)
                        windows = new List<IntPtr>(new[] { focused });
                    else
                        windows = results;
                }
                else if (binder.WindowStateCondition == WindowStateCondition.NotFocused)
                {
                    // This is also true when nothing matches at all, since no match can equal the
                    // focused window.
                    outcome = !results.Any(w => w == focused);
                    windows = results;
                }
            }

            Progress = 85;
            // windows stays null only for a condition value not handled above; then no
            // variables or dataset are written.
            if(windows != null && windows.Count > 0)
                BamWindowRuntime.UpdateVariables(this, binder, windows[0]);

            if(windows != null)
                BamWindowRuntime.CreateDataset(this, binder, windows);


            return outcome;
        }
    }
}
