/*
 * Builds a dataset of the windows that EnumWindows reports, skipping invisible ones unless hidden
 * windows are requested. Each row holds the title, class, handle, process id and process name.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;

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
    [ActivityRuntime(Executes = typeof(WindowListActivity))]
    public class WindowListRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (WindowListBinder)args.Binder;

            Log(R.GettingWindowList);

            DataSet ds = new DataSet("Title", "Class", "Handle", "ProcessId", "ProcessName");

            Windows.EnumWindows((hwnd, lp) =>
            {
                // Returning false ends the enumeration early. The abort exception is thrown once
                // EnumWindows has returned, so no dataset is written.
                if (IsTaskAborting) return false;
                if (Progress < 35) Progress++;

                if (!binder.IncludeHidden && !Windows.IsWindowVisible(hwnd))
                    return true;

                string title = Windows.GetWindowTextW(hwnd);

                uint pid = 0;
                Windows.GetWindowThreadProcessId(hwnd, out pid);
                string pname = null;
                if (pid != 0)
                {
                    // Any failure looking up the process, such as the process having exited,
                    // leaves the process name null but keeps the row.
                    try
                    {
                        var process = Process.GetProcessById((int)pid);
                        pname = process.ProcessName;
                    }
                    catch {}
                }

                ds.AddRow(title, Windows.GetWindowClassW(hwnd), hwnd, pid, pname);

                return true;
            }, System.IntPtr.Zero);

            
            if (IsTaskAborting) throw new AmAbortException();
            // Progress climbs by one per window only up to 35, then jumps to 50 before the dataset
            // is written.
            Progress = 50;

            CreateDataset(binder.ResultDataset, ds);
        }
    }
}
