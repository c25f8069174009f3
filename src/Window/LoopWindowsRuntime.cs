/*
 * Iterates over windows, one per loop pass. Reset enumerates the windows, skipping invisible ones
 * unless hidden windows are included, and filters titles through the include and exclude patterns.
 * It can then sort by title, and stores the list with an index and a progress step in a LoopParam.
 * MoveNext advances the index, and ExecuteIteration publishes the current window's title, handle
 * and a one-row dataset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(LoopWindowsActivity))]
    public class LoopWindowsRuntime : LoopingActivityRuntime
    {

        class LoopParam
        {
            public List<WindowInfo> Items { get; set; }
            public int Increment { get; set; }
            public int Index { get; set; }
        }

        class WindowInfo
        {
            public IntPtr Handle { get; set; }
            public string Class { get; set; }
            public string Title { get; set; }
        }

        protected override void Reset(LoopArgs args)
        {
            var binder = (LoopWindowsBinder)args.Binder;

            if(binder.IsWindowHandleVariableSet)
                ValidateVariable(binder.WindowHandleVariable);
            
            Log(R.GettingWindowList);
            var include = binder.RIncludePattern;
            var exclude = binder.RExcludePattern;
            List<WindowInfo> windows = new List<WindowInfo>();
            Windows.EnumWindows((hwnd, lp) =>
            {
                // Returning false stops the enumeration; the abort itself is raised after
                // EnumWindows returns.
                if (IsTaskAborting) return false;
                if (Progress < 35) Progress++;

                if (!binder.IncludeHidden && !Windows.IsWindowVisible(hwnd))
                    return true;

                string title = Windows.GetWindowTextW(hwnd);

                // A null title is matched as an empty string, so it can still pass an include
                // pattern that accepts empty text.
                if (include != null && !include.IsMatch(title ?? string.Empty))
                    return true;

                if (exclude != null && exclude.IsMatch(title ?? string.Empty))
                    return true;

                windows.Add(new WindowInfo
                {
                    Handle = hwnd,
                    Class = Windows.GetWindowClassW(hwnd),
                    Title = title,
                });

                return true;
            }, System.IntPtr.Zero);

            if (IsTaskAborting) throw new AmAbortException();
            Progress = 35;

            if (binder.Sorting != LoopSort.None)
            {
                Log(R.SortingItems);
                Progress = 65;

                windows.Sort((w1, w2) =>
                {
                    // String.Compare orders a null title before any non-null one; descending order
                    // negates the result.
                    int comp = String.Compare(w1.Title, w2.Title);
                    return (binder.Sorting == LoopSort.Ascending ? comp : -comp);
                });
            }

            Progress = 60;
            int incr = 1;
            // Spreads the remaining 40 progress points over the windows in whole steps: 16 windows
            // give 2 each, while more than 40 windows give 0.
            if (windows.Count != 0) incr = (100 - Progress) / windows.Count;
            
            // Index starts at -1 so that the first MoveNext moves it to 0. ExecuteIteration relies
            // on MoveNext having run first.
            args.LoopParameter = new LoopParam { Index = -1, Items = windows, Increment = incr };
        }

        protected override bool MoveNext(LoopState state)
        {
            LoopParam param = (LoopParam)state.LoopParameter;
            return ++param.Index < param.Items.Count;
        }

        protected override void ExecuteIteration(LoopState state)
        {
            LoopParam param = (LoopParam)state.LoopParameter;
            LoopWindowsBinder binder = (LoopWindowsBinder)state.Binder;

            Progress += param.Increment;
            var window = param.Items[param.Index];
            if (binder.ResultVariable != null)
                UpdateVariable(binder.ResultVariable, window.Title);

            if(binder.IsWindowHandleVariableSet)
                UpdateVariable(binder.WindowHandleVariable, window.Handle);

            if (binder.PopulateDataset)
            {
                // The dataset is rebuilt with a single row on each pass, so it describes only the
                // current window.
                DataSet ds = new DataSet("Title", "Class", "Handle");
                ds.AddRow(window.Title, window.Class, window.Handle);
                CreateDataset(binder.ResultDataset, ds);
            }
        }
    }
}
