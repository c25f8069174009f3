namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    using Accessibility;
    using Binders.Interactivity;
    using Plugins;
    using BelveNex.Resources.Plugins.Dissection;
    using BelveNex.Plugins.Runtime;

    [ComVisible(false)]
    public abstract class BamInteractivityRuntime : ActivityRuntime
    {
        #region Static Constructors
        /// <summary>
        /// The engine list is built once per process, before any interactivity step runs.
        /// </summary>
        static BamInteractivityRuntime()
        {
            // Generate the Accessibility Engine list
            Engine.Initialize();
            Application.DoEvents();
        }

        #endregion

        #region Protected Helpers

        protected virtual void FocusWindow(IntPtr hwnd)
        {
            this.Log(R.BringingWindowToFront);
            BelveNex.Utilities.WinApi.Windows.SetForegroundWindow(hwnd);
        }

        #region Object Helpers

        /// <summary>
        /// Maps the plugin's engine setting to the accessibility library's engine, and an unknown
        /// value gets that enum's default.
        /// </summary>
        protected AccessibilityEngine GetAccessibilityEngine(Types.AccessibilityEngine engine)
        {
            switch (engine)
            {
                case Types.AccessibilityEngine.ALL_ENGINES:
                    return AccessibilityEngine.ALL_ENGINES;
                case Types.AccessibilityEngine.JACOB:
                    return AccessibilityEngine.UIA3;
                case Types.AccessibilityEngine.UIA2:
                    return AccessibilityEngine.UIA2;
                case Types.AccessibilityEngine.IACCESSIBLE:
                    return AccessibilityEngine.MSAA;
                case Types.AccessibilityEngine.IACCESSIBLE2:
                    return AccessibilityEngine.IACCESSIBLE2;
                default:
                    return default(AccessibilityEngine);
            }
        }

        /// <summary>
        /// Returns the first matching object on the first window that has one, and prefers visible
        /// matches there.
        /// </summary>
        protected INode GetMatchingObject(BamInteractivityBinder binder)
        {
            this.Progress = 5;
            this.Log(R.FindingMatchingWindows);

            this.Progress = 15;
            var windowList = FindMatchingWindows(binder);
            if (windowList.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.WINDOW_NOT_FOUND, R.ErrorWindowNotFound);

            this.Log(R.FindingMatchingObjects);

            this.Progress = 35;

            INode target = null;

            foreach (var handle in windowList)
            {
                // A window the engine cannot open is skipped, not treated as a failure.
                using (var window = Engine.FromWindowHandle(GetAccessibilityEngine(binder.AccessibilityEngine), handle))
                {
                    if (window == null)
                    {
                        continue;
                    }

                    // The predicate keeps the search running only while the task is not aborting.
                    var matches = window.Find(binder.RGetMatchRules(), (node) => !this.IsTaskAborting, true).ToList();

                    var visibleMatches = matches.Where(tempNode => tempNode.IsVisible).ToList();
                    // When every match reports itself invisible, matches whose parent path holds
                    // one of these marked segments are accepted as on screen.
                    if (matches.Any() && !visibleMatches.Any())
                        visibleMatches = matches.Where(n=>n.Properties.FirstOrDefault(a=>a.Name=="ParentPath" && (a.Value.Contains("50003|") || a.Value.Contains("50011|") || a.Value.Contains("50031|")|| a.Value.Contains("50008|"))) != null).ToList();

                    var foundOnScreenTarget = visibleMatches.FirstOrDefault();

                    if (foundOnScreenTarget != null)
                    {
                        if (binder is BamMoveMouseToObjectBinder
                            && ((BamMoveMouseToObjectBinder)binder).ScrollIntoView)
                        {
                            foundOnScreenTarget.ScrollIntoView();
                        }
                        
                        target = foundOnScreenTarget;
                        break;
                    }

                    // An off-screen match is used only when the move-mouse step asks to scroll it
                    // into view, and the search then goes on to later windows, which can replace
                    // it.
                    var foundOffScreenTarget = matches.FirstOrDefault();

                    if (foundOffScreenTarget != null)
                    {
                        if (binder is BamMoveMouseToObjectBinder
                            && ((BamMoveMouseToObjectBinder)binder).ScrollIntoView)
                        {
                            foundOffScreenTarget.ScrollIntoView();
                            target = foundOffScreenTarget;
                        }
                    }
                }
            }

            this.Progress = 95;

            if (target == null)
                throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotFound);

            return target;
        }

        /// <summary>
        /// Returns the visible matches of the first window that has any, for steps that act on
        /// several objects.
        /// </summary>
        protected List<INode> GetMatchingObjects(BamInteractivityBinder binder)
        {
            this.Progress = 5;
            this.Log(R.FindingMatchingWindows);

            this.Progress = 15;
            var windowList = FindMatchingWindows(binder);
            if (windowList.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.WINDOW_NOT_FOUND, R.ErrorWindowNotFound);

            this.Log(R.FindingMatchingObjects);

            this.Progress = 35;

            List<INode> targets = null;

            foreach (var handle in windowList)
            {
                using (var window = Engine.FromWindowHandle(GetAccessibilityEngine(binder.AccessibilityEngine), handle))
                {
                    if (window == null)
                    {
                        continue;
                    }

                    var matches = window.Find(binder.RGetMatchRules(), (node) => !this.IsTaskAborting, true).ToList();

                    var visibleMatches = matches.Where(tempNode => tempNode.IsVisible).ToList();
                    // This list of parent-path markers is shorter than the one used by
                    // GetMatchingObject.
                    if (matches.Any() && !visibleMatches.Any())
                        visibleMatches = matches.Where(n => n.Properties.FirstOrDefault(a => a.Name == "ParentPath" && (a.Value.Contains("50003|") || a.Value.Contains("50011|") || a.Value.Contains("50031|"))) != null).ToList();

                    targets = visibleMatches;
                    if (targets.Count == 0)
                    {
                        INode foundOffScreenTarget = null;
                        if ((foundOffScreenTarget = matches.FirstOrDefault()) != null)
                        {
                            if (binder is BamMoveMouseToObjectBinder
                                && ((BamMoveMouseToObjectBinder)binder).ScrollIntoView)
                            {
                                foundOffScreenTarget.ScrollIntoView();
                                targets.Add(foundOffScreenTarget);
                            }
                        }
                    }
                    if (targets.Count > 0)
                        break;
                }
            }

            this.Progress = 95;

            // targets is still null when every window failed to open.
            if (targets == null || targets.Count == 0)
                throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotFound);

            return targets;

        }

        /// <summary>
        /// Polls up to 10 times, 50 ms apart, so a window gets about half a second to appear.
        /// </summary>
        private static IList<IntPtr> FindMatchingWindows(
            BamInteractivityBinder binder)
        {
            // repeatedly try to find the matching window
            try
            {
                for (var i = 0; i < 10; i++)
                {
                    // build the list of matches
                    var list = Engine.FindWindows(binder.RWindowTitleSpec, binder.RWindowClassSpec, binder.RWindowHandleSpec);

                    // return list if we are done
                    if (list.Count > 0) return list;

                    Thread.Sleep(50);
                    Application.DoEvents();
                }
            }
            catch
            {
                // ignored
            }

            // did not find object
            return new List<IntPtr>();
        }

        #endregion

        #endregion
    }
}
