using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Binders;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.Enum;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    public abstract class BamWindowRuntime : ActivityRuntime
    {
        protected List<IntPtr> GetMatchingWindows(BamWindowBinder binder)
        {
            return GetMatchingWindows(this, binder);
        }

        /// <summary>
        /// Maps the binder's engine choice onto the accessibility engine enum; any value not listed
        /// maps to None.
        /// </summary>
        protected static Accessibility.AccessibilityEngine GetAccessibilityEngine(Binders.AccessibilityEngine engine)
        {
            switch (engine)
            {
                case Binders.AccessibilityEngine.All:
                    return Accessibility.AccessibilityEngine.All;
                case Binders.AccessibilityEngine.JavaAccessBridge:
                    return Accessibility.AccessibilityEngine.JavaAccessBridge;
                case Binders.AccessibilityEngine.Automation:
                    return Accessibility.AccessibilityEngine.Automation;
                case Binders.AccessibilityEngine.ActiveAccessibility:
                    return Accessibility.AccessibilityEngine.ActiveAccessibility;
                case Binders.AccessibilityEngine.OverrideActiveAccessibility:
                    return Accessibility.AccessibilityEngine.OverrideActiveAccessibility;
                default:
                    return Accessibility.AccessibilityEngine.None;
            }
        }

        public static List<IntPtr> GetMatchingWindows(IRuntimeContext context, BamWindowBinder binder)
        {
            // Engine.Initialize runs on every call before windows are looked up.
            Engine.Initialize();

            Application.DoEvents();
            var results = new List<IntPtr>();
            var handles = FindMatchingWindows(binder);

            if (!binder.MustContainObjects)
            {
                results.AddRange(handles);
            }
            else
            {
                context.Log(Resources.Plugins.Dissection.R.FindingMatchingObjects);

                foreach (var handle in handles)
                {
                    // A window is kept only when at least one filter is enabled and every enabled
                    // filter finds a visible object. With MustContainObjects set but no filter
                    // enabled, hasFilter stays false and nothing is returned.
                    var matches = true;

                    var hasFilter = false;

                    // hack to prevent application re-entrancy issues in AM
                    // see AM-119101
                    Thread.Sleep(10);

                    try
                    {
                        using (var window = Engine.FromWindowHandle(GetAccessibilityEngine(binder.AccessibilityEngine),
                            handle))
                        {
                            // when a window no longer exists, `window` will be `null`

                            if (window == null) continue;

                            foreach (var set in binder.ObjectPropertySets)
                            {
                                if (!set.IsFilteringEnabled) continue;

                                hasFilter = true;

                                var nodes = window.Find(set.RGetMatchRules(),
                                    node =>
                                    {
                                        // Messages are pumped during the object search so the host
                                        // stays responsive, and returning false stops the search
                                        // once the task is aborting.
                                        context.PumpMessages();
                                        return !context.IsTaskAborting;
                                    }, true);
                                var matchingnodes = nodes.Where(tempNode => tempNode.IsVisible);
                                // Only the first visible match is needed; disposing it releases
                                // the node, and a null result fails this window.
                                using (var node = matchingnodes.FirstOrDefault())
                                {
                                    if (node == null)
                                    {
                                        matches = false;
                                        break;
                                    }
                                }

                                if (context.IsTaskAborting) throw new AmAbortException();
                            }
                        }
                    }
                    catch (AccessibilityException)
                    {
                        // An accessibility failure on one window excludes that window instead of
                        // failing the whole step.
                        matches = false;
                    }

                    // Non-short-circuit & is used, and with two bools it gives the same result as
                    // &&.
                    if (matches & hasFilter)
                        results.Add(handle);
                }
            }

            return results;
        }

        private static IList<IntPtr> FindMatchingWindows(BamWindowBinder binder)
        {
            IList<IntPtr> handles = null;

            try
            {
                // loop for several iterations as some activities that include an
                // opening action do not return correct results

                for (var i = 0; i < 10; i++)
                {
                    handles = Engine.FindWindows(binder.RWindowTitleSpec, binder.RWindowClassSpec,
                        binder.RWindowHandleSpec, binder.IncludeHiddenWindows);

                    if (handles.Count > 0)
                    {
                        return handles;
                    }
                    //sleep and allow the pump to do its actions
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
            }
            catch
            {
                // A failed lookup fails the step instead of counting as no window found.
                throw;
            }

            return new List<IntPtr>();
        }

        protected virtual void UpdateVariables(BamWindowBinder binder, IntPtr handle)
        {
            UpdateVariables(this, binder, handle);
        }

        public static void UpdateVariables(IRuntimeContext context, BamWindowBinder binder, IntPtr handle)
        {
            if (binder.PopulateWindowTitle)
                context.UpdateVariable(binder.WindowTitleVariable, Windows.GetWindowTextW(handle));
            if (binder.PopulateWindowClass)
                context.UpdateVariable(binder.WindowClassVariable, Windows.GetWindowClassW(handle));
            if (binder.PopulateWindowHandle)
                context.UpdateVariable(binder.WindowHandleVariable, handle);
        }

        protected virtual void CreateDataset(BamWindowBinder binder, List<IntPtr> handles)
        {
            CreateDataset(this, binder, handles);
        }

        public static void CreateDataset(IRuntimeContext context, BamWindowBinder binder, List<IntPtr> handles)
        {
            if (binder.PopulateDataset)
            {
                // Columns are Title, Class and Handle, one row for each handle in match order.
                var dataset = new DataSet("Title", "Class", "Handle");

                foreach (var hwnd in handles)
                {
                    var title = Windows.GetWindowTextW(hwnd);
                    var wndClass = Windows.GetWindowClassW(hwnd);
                    dataset.Rows.Add(dataset.CreateRow(title, wndClass, hwnd));
                }

                context.CreateDataset(binder.ResultDataset, dataset);
            }
        }

        public static bool IsMdiChild(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return false;

            var wi = new WINDOWINFO();
            wi.cbSize = (uint)Marshal.SizeOf(wi);
            // If GetWindowInfo fails, dwExStyle stays 0, so the window is treated as not an MDI
            // child.
            Windows.GetWindowInfo(hwnd, ref wi); // ignoring errors, so we just assume it is not

            // WS_EX_MDICHILD marks an MDI child window
            return (wi.dwExStyle & (uint)ExtendedWindowStyles.MDICHILD) != 0;
        }

        public static IntPtr GetTopVisibleWindow(IntPtr hwnd)
        {
            var wi = new WINDOWINFO();
            wi.cbSize = (uint)Marshal.SizeOf(wi);
            Windows.GetWindowInfo(hwnd, ref wi);

            // an MDI child window (WS_EX_MDICHILD) is returned as it is
            if ((wi.dwExStyle & (uint)ExtendedWindowStyles.MDICHILD) != 0)
                return hwnd;

            var parent = hwnd;
            // A window anywhere inside an MDI child is returned unchanged, so callers act on the
            // window itself and not on the MDI frame.
            while ((parent = Windows.GetParent(parent)) != IntPtr.Zero)
            {
                // cbSize is set again before each call because the struct is reused.
                wi.cbSize = (uint)Marshal.SizeOf(wi);
                Windows.GetWindowInfo(parent, ref wi);

                if ((wi.dwExStyle & (uint)ExtendedWindowStyles.MDICHILD) != 0)
                {
                    // nested in an MDI child window, keep the original window
                    return hwnd;
                }
            }

            parent = Windows.GetAncestor(hwnd, GA.ROOT);

            // The root ancestor is returned when it is enabled or contains hwnd; otherwise hwnd
            // itself is returned.
            if (Windows.IsWindowEnabled(parent) || Windows.IsChild(parent, hwnd))
                return parent;

            return hwnd;
        }

        public static IntPtr GetMdiClientFromTopWindow(IntPtr hwnd)
        {
            // Looks for a direct child of class MDIClient; the result is IntPtr.Zero when none
            // exists.
            return Windows.FindWindowEx(hwnd, IntPtr.Zero, "MDIClient", null);
        }

        public static bool FocusWindow(IntPtr hwnd)
        {
            // determines if the hwnd is a child of an MDI Window... if so we have do more work
            if (IsMdiChild(hwnd))
            {
                var parent = Windows.GetParent(hwnd);
                // The parent of an MDI child is the MDI client area, so the visible frame above it
                // is looked up for restoring and for foreground activation.
                var topwindow = GetTopVisibleWindow(parent);

                // test if the top level is minimized, if so restore it
                if (Windows.IsIconic(topwindow))
                    Windows.ShowWindow(topwindow, SW.RESTORE);

                // see if the Hwnd has been minimized, if so restore it to normal state
                if (Windows.IsIconic(hwnd))
                    Windows.SendMessage(parent, WM.MDIRESTORE, hwnd, IntPtr.Zero);
                // The MDI client is asked to activate the child, since the child cannot be brought
                // forward on its own.
                Windows.SendMessage(parent, WM.MDIACTIVATE, hwnd, IntPtr.Zero);

                // MDI child focused do foreground window
                return Windows.SetForegroundWindow(topwindow);
            }

            // test if the window is minimized, if so restore it
            if (Windows.IsIconic(hwnd))
                Windows.ShowWindow(hwnd, SW.RESTORE);

            // The return value is whether SetForegroundWindow succeeded, which Windows can refuse
            // under its foreground rules.
            return Windows.SetForegroundWindow(hwnd);
        }
    }
}
