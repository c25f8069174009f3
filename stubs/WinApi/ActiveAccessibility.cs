// Stand-in for the maker's Win32 wrapper: its Active Accessibility (oleacc) part, the object at a
// screen point, working on the stand-in desktop.
using System.Drawing;
using System.Linq;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Utilities.WinApi.ActiveAccessibility
{
    public static class OleAcc
    {
        /// <summary>
        /// The innermost visible object under the screen point, in the topmost window there (an MDI
        /// child or other child window before its parent), with that window; null where there is none.
        /// </summary>
        public static DesktopObject AccessibleObjectFromPoint(Point point, out DesktopWindow window)
        {
            window = Desktop.Current.Windows.FirstOrDefault(w => Shows(w, point));
            for (var child = window; child != null; child = child.Children.FirstOrDefault(c => Shows(c, point)))
                window = child;
            if (window == null) return null;
            var origin = window.ScreenBounds.Location;
            var at = new Point(point.X - origin.X, point.Y - origin.Y);
            return window.Objects.SelectMany(o => o.SelfAndDescendants).LastOrDefault(o => o.Bounds.Contains(at) && o.IsShown);
        }

        private static bool Shows(DesktopWindow window, Point point) =>
            window.IsShown && window.State != WindowState.Minimized && window.ScreenBounds.Contains(point);
    }
}
