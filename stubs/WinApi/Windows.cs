// Stand-in for the maker's Win32 wrapper: the user32 functions that the plug-in calls, doing their
// work on the stand-in desktop (Desktop.Current) instead of a real window manager.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using BelveNex.Utilities.WinApi.Enum;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Utilities.WinApi
{
    public delegate bool EnumWindowsProc(IntPtr hwnd, int lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(Rectangle r)
        {
            left = r.Left;
            top = r.Top;
            right = r.Right;
            bottom = r.Bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWINFO
    {
        public uint cbSize;
        public RECT rcWindow;
        public RECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public ushort atomWindowType;
        public ushort wCreatorVersion;
    }

    public static class Windows
    {
        private static Desktop Desktop => Desktop.Current;

        private static DesktopWindow Get(IntPtr hwnd) => Desktop.Find(hwnd);

        /// <summary>Calls back for each top-level window in z-order until the callback gives false.</summary>
        public static bool EnumWindows(EnumWindowsProc callback, IntPtr lParam)
        {
            Desktop.Update();
            foreach (var window in Desktop.Windows.ToList())
                if (!callback(window.Handle, lParam.ToInt32()))
                    break;
            // Always true here, unlike Win32, where EnumWindows gives zero once the callback stops
            // it early.
            return true;
        }

        public static string GetWindowTextW(IntPtr hwnd) => Get(hwnd)?.Title ?? "";

        public static string GetWindowClassW(IntPtr hwnd) => Get(hwnd)?.Class ?? "";

        public static bool IsWindowVisible(IntPtr hwnd) => Get(hwnd)?.IsShown ?? false;

        public static bool IsWindowEnabled(IntPtr hwnd) => Get(hwnd)?.Enabled ?? false;

        public static bool IsIconic(IntPtr hwnd) => Get(hwnd)?.State == WindowState.Minimized;

        /// <summary>Gives whether the window was visible before.</summary>
        public static bool ShowWindow(IntPtr hwnd, SW command)
        {
            var window = Get(hwnd);
            if (window == null) return false;
            var wasVisible = window.Visible;
            switch (command)
            {
                case SW.HIDE:
                    window.Visible = false;
                    if (Desktop.Foreground == window) Desktop.Foreground = null;
                    break;
                case SW.SHOW:
                    window.Visible = true;
                    break;
                case SW.MINIMIZE:
                // Win32 activates the window for SHOWMINIMIZED; here it loses the foreground, as
                // with MINIMIZE.
                case SW.SHOWMINIMIZED:
                    window.Visible = true;
                    SetState(window, WindowState.Minimized);
                    if (Desktop.Foreground == window) Desktop.Foreground = null;
                    break;
                case SW.SHOWMAXIMIZED:
                    window.Visible = true;
                    SetState(window, WindowState.Maximized);
                    Activate(window);
                    break;
                case SW.RESTORE:
                case SW.SHOWNORMAL:
                    window.Visible = true;
                    SetState(window, WindowState.Normal);
                    Activate(window);
                    break;
            }
            return wasVisible;
        }

        /// <summary>A maximized window fills the screen, or its parent's client area; a restore gives back its bounds.</summary>
        private static void SetState(DesktopWindow window, WindowState state)
        {
            if (window.State == WindowState.Normal) window.RestoreBounds = window.Bounds;
            window.State = state;
            if (state == WindowState.Maximized)
                window.Bounds = window.Parent == null
                    ? new Rectangle(Point.Empty, Desktop.Screen)
                    : new Rectangle(Point.Empty, window.Parent.Bounds.Size);
            else
                window.Bounds = window.RestoreBounds;
        }

        /// <summary>Brings the window to the top of its siblings; a top-level window also becomes the foreground.</summary>
        private static void Activate(DesktopWindow window)
        {
            var siblings = window.Parent?.Children ?? Desktop.Windows;
            siblings.Remove(window);
            siblings.Insert(0, window);
            if (window.Parent == null) Desktop.Foreground = window;
        }

        public static bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, SWP flags)
        {
            var window = Get(hwnd);
            if (window == null) return false;
            var bounds = window.Bounds;
            if ((flags & SWP.NOMOVE) == 0) bounds.Location = new Point(x, y);
            if ((flags & SWP.NOSIZE) == 0) bounds.Size = new Size(cx, cy);
            window.Bounds = bounds;
            if (window.State == WindowState.Normal) window.RestoreBounds = bounds;
            // Only a zero insertAfter (the top) reorders the window; Win32 would also place it
            // after any other window given.
            if ((flags & SWP.NOZORDER) == 0 && insertAfter == IntPtr.Zero) Activate(window);
            if ((flags & SWP.NOACTIVATE) == 0 && window.Parent == null) Desktop.Foreground = window;
            return true;
        }

        public static bool GetWindowRect(IntPtr hwnd, out RECT rect)
        {
            var window = Get(hwnd);
            rect = window == null ? default(RECT) : new RECT(window.ScreenBounds);
            return window != null;
        }

        /// <summary>The client area is the whole window, so its rectangle starts at 0,0.</summary>
        public static bool GetClientRect(IntPtr hwnd, out RECT rect)
        {
            var window = Get(hwnd);
            rect = window == null ? default(RECT) : new RECT(new Rectangle(Point.Empty, window.Bounds.Size));
            return window != null;
        }

        public static bool ScreenToClient(IntPtr hwnd, ref POINT point)
        {
            var window = Get(hwnd);
            if (window == null) return false;
            var origin = window.ScreenBounds.Location;
            point = new POINT(point.X - origin.X, point.Y - origin.Y);
            return true;
        }

        public static IntPtr GetParent(IntPtr hwnd) => Get(hwnd)?.Parent?.Handle ?? IntPtr.Zero;

        public static IntPtr GetAncestor(IntPtr hwnd, GA flags)
        {
            var window = Get(hwnd);
            if (window == null) return IntPtr.Zero;
            // Any flag but PARENT climbs the parents to the top; unlike Win32, ROOTOWNER does not
            // go on through owners.
            if (flags == GA.PARENT) return window.Parent?.Handle ?? IntPtr.Zero;
            while (window.Parent != null) window = window.Parent;
            return window.Handle;
        }

        public static bool IsChild(IntPtr parent, IntPtr hwnd)
        {
            var window = Get(hwnd)?.Parent;
            for (; window != null; window = window.Parent)
                if (window.Handle == parent) return true;
            return false;
        }

        /// <summary>The first child after <paramref name="childAfter"/> whose class and title fit; null matches any.</summary>
        public static IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName)
        {
            var children = parent == IntPtr.Zero ? Desktop.Windows : Get(parent)?.Children;
            if (children == null) return IntPtr.Zero;
            var start = childAfter == IntPtr.Zero ? 0 : children.FindIndex(c => c.Handle == childAfter) + 1;
            return children.Skip(start).FirstOrDefault(c =>
                       (className == null || string.Equals(c.Class, className, StringComparison.OrdinalIgnoreCase)) &&
                       (windowName == null || c.Title == windowName))?.Handle ?? IntPtr.Zero;
        }

        public static bool GetWindowInfo(IntPtr hwnd, ref WINDOWINFO info)
        {
            var window = Get(hwnd);
            if (window == null) return false;
            info.rcWindow = new RECT(window.ScreenBounds);
            // The client rectangle equals the window rectangle here; in Win32 it leaves out
            // borders and caption.
            info.rcClient = info.rcWindow;
            info.dwExStyle = window.IsMdiChild ? (uint)ExtendedWindowStyles.MDICHILD : 0;
            info.dwStyle = (window.Visible ? 0x10000000u : 0) | (window.Enabled ? 0 : 0x08000000u);
            info.dwWindowStatus = Desktop.Foreground == window ? 1u : 0;
            return true;
        }

        public static IntPtr GetForegroundWindow()
        {
            Desktop.Update();
            return Desktop.Foreground?.Handle ?? IntPtr.Zero;
        }

        /// <summary>Refused for a window that does not exist, is hidden or is disabled.</summary>
        public static bool SetForegroundWindow(IntPtr hwnd)
        {
            var window = Get(hwnd);
            if (window == null || !window.IsShown || !window.Enabled) return false;
            while (window.Parent != null) window = window.Parent;
            Activate(window);
            return true;
        }

        public static IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            var window = Get(hwnd);
            if (window == null) return IntPtr.Zero;
            var child = Get(wParam);
            if (child != null && child.Parent != window) child = null;
            switch (msg)
            {
                case WM.CLOSE:
                    Desktop.Remove(window);
                    break;
                case WM.MDIDESTROY:
                    if (child != null) Desktop.Remove(child);
                    break;
                case WM.MDIACTIVATE:
                    if (child != null) Activate(child);
                    break;
                case WM.MDIRESTORE:
                    if (child != null) SetState(child, WindowState.Normal);
                    break;
                case WM.MDIMAXIMIZE:
                    if (child != null)
                    {
                        SetState(child, WindowState.Maximized);
                        Activate(child);
                    }
                    break;
                case WM.MDIGETACTIVE:
                    return window.Children.FirstOrDefault(c => c.IsMdiChild && c.Visible)?.Handle ?? IntPtr.Zero;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Queues the message for the window's application: WM_CLOSE closes the window, WM_QUIT ends
        /// the application, closing every window of its process.
        /// </summary>
        public static bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            var window = Get(hwnd);
            if (window == null) return false;
            if (msg != WM.QUIT)
                Desktop.Post(() => SendMessage(hwnd, msg, wParam, lParam));
            else
                Desktop.Post(() =>
                {
                    foreach (var w in Desktop.Windows.Where(w => w == window || (window.ProcessId != 0 && w.ProcessId == window.ProcessId)).ToList())
                        Desktop.Remove(w);
                });
            return true;
        }

        public static uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId)
        {
            var window = Get(hwnd);
            processId = (uint)(window?.ProcessId ?? 0);
            // Gives 1 for any found window, where Win32 gives the id of the thread that created
            // it.
            return window == null ? 0u : 1u;
        }
    }
}
