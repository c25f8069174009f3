/*
 * Moves each matching window, without resizing it, to a corner or the center of the primary
 * screen, or to custom coordinates. ExecuteStep runs the same find-then-act sequence as the other
 * window steps and calls MoveWindow for each handle through Muffle. MoveWindow computes a screen
 * position. For an MDI child it converts that position into the MDI client's coordinates, using
 * GetMdiMainWindowFromChild, GetMdiClientFromTopWindow and GetRelativeCoordinates, before
 * SetWindowPos.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;


using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Utilities.WinApi;
using BelveNex.Utilities.WinApi.NativeMethods;
using BelveNex.Utilities.WinApi.Enum;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamMoveActivity))]
    public class BamMoveRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamMoveBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);

            Progress = 15;
            Log(R.FindingMatchingWindows);
            var hwnds = GetMatchingWindows(binder);

            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.NoWindowFound, R.ErrorWindowNotFound);

            Progress = 65;
            Log(R.MovingWindow);

            foreach (var hwnd in hwnds)
                Muffle(() => MoveWindow(hwnd, binder));

            Progress = 85;
            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);
        }

        private static void MoveWindow(IntPtr hwnd, BamMoveBinder binder)
        {
            var placement = binder.Placement;
            // A placement value that none of the branches below handles leaves the target at 0,0.
            int x = 0;
            int y = 0;
            

            if (placement == WindowPlacement.TopLeft)
            {
                x = y = 0;
            }
            else if (placement == WindowPlacement.Custom)
            {
                x = binder.RX;
                y = binder.RY;
            }
            else
            {
                int width = (int)SystemParameters.PrimaryScreenWidth;   //primary monitor width
                int height = (int)SystemParameters.PrimaryScreenHeight; //primary monitor height


                RECT rect;
                if (!Windows.GetWindowRect(hwnd, out rect))
                    throw new ActivityException(WindowError.FailedToMoveWindow, R.ErrorCannotMoveWindow);
                
                int winWidth = rect.right - rect.left;      // width of window
                int winHeight = rect.bottom - rect.top;     // height of window
                // Example on a 1920x1080 primary screen with an 800x600 window: TopRight gives
                // 1120,0, BottomRight 1120,480, BottomLeft 0,480 and Center 560,240. A window
                // larger than the screen gets negative coordinates.
                if (placement == WindowPlacement.TopRight)
                {
                    x = width - winWidth;       //Actual screen position
                    y = 0;
                }
                else if (placement == WindowPlacement.BottomRight)
                {
                    x = width - winWidth;
                    y = height - winHeight;
                }
                else if (placement == WindowPlacement.BottomLeft)
                {
                    x = 0;
                    y = height - winHeight;
                }
                else if (placement == WindowPlacement.Center)
                {
                    x = (width - winWidth) / 2;
                    y = (height - winHeight) / 2;
                }
            }

            POINT pt;
            if (!IsMdiChild(hwnd))
            {
                pt = new POINT(x, y);
            }
            else
            {
                IntPtr mainWindow = GetMdiMainWindowFromChild(hwnd);
                IntPtr mdiclient = GetMdiClientFromTopWindow(mainWindow);
                // For an MDI child the screen position is translated into the MDI client's area; a
                // point that falls outside it becomes 0,0.
                pt = GetRelativeCoordinates(mdiclient, x, y);
            }

            // NOSIZE makes the zero width and height ignored, and NOZORDER makes the null
            // insert-after handle ignored, so only the position changes. NOACTIVATE leaves focus
            // where it is.
            if (!Windows.SetWindowPos(hwnd, IntPtr.Zero, pt.X,
                pt.Y, 0, 0,
                SWP.NOSIZE | SWP.NOZORDER | SWP.NOACTIVATE | SWP.NOOWNERZORDER))
            {
                throw new ActivityException(WindowError.FailedToMoveWindow, R.ErrorCannotMoveWindow);
            }
        }

        /// <summary>
        /// Climbs from an MDI child through its parents while they are MDI children too. It stops
        /// at the first parent that is zero or not an MDI child, and passes that window to
        /// GetTopVisibleWindow. Handles that are not MDI children come back unchanged. current is
        /// only replaced by non-zero parents, so the final return is reached only when hwnd itself
        /// is zero.
        /// </summary>
        public static IntPtr GetMdiMainWindowFromChild(IntPtr hwnd)
        {
            if (!IsMdiChild(hwnd))
                return hwnd;

            bool end = false;
            IntPtr current = hwnd;

            while (!end)
            {
                IntPtr parent = Windows.GetParent(current);

                if (parent == IntPtr.Zero || !IsMdiChild(parent))
                    end = true;

                if (parent != IntPtr.Zero)
                    current = parent;
            }

            if (current != IntPtr.Zero)
                return GetTopVisibleWindow(current);
            
            return hwnd;
        }

        /// <summary>
        /// Turns screen point x,y into an offset from the outer top-left corner of hwnd. Example: a
        /// window at screen 100,50 with its client area at 102,52; for 300,200, ScreenToClient
        /// gives 198,148 and the corner -2,-2, so the result is 200,150. The result is 0,0 if the
        /// offset lies outside the window's width or height, or if right and bottom are both zero.
        /// </summary>
        public static POINT GetRelativeCoordinates(IntPtr hwnd, int x, int y)
        {
            RECT cr;
            Windows.GetClientRect(hwnd, out cr);
            RECT wr;
            Windows.GetWindowRect(hwnd, out wr);

            POINT corner = new POINT(wr.left, wr.top);
            Windows.ScreenToClient(hwnd, ref corner);

            int cornerx = corner.X;
            int cornery = corner.Y;
            int w = wr.right - wr.left;
            int h = wr.bottom - wr.top;

            POINT pt = new POINT(x, y);
            Windows.ScreenToClient(hwnd, ref pt);

            int ptx = pt.X - cornerx;
            int pty = pt.Y - cornery;
            bool nomax = wr.right != 0 || wr.bottom != 0;

            return nomax && ptx >= 0 && ptx <= w && pty >= 0 && pty <= h
                ? new POINT(ptx, pty)
                : new POINT(0, 0);
        }
    }
}
