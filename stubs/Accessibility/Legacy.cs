// Stand-in for the maker's accessibility library: its legacy mouse calls, working on the stand-in
// desktop's cursor and on the object under it.
using System.Drawing;
using BelveNex.Utilities.WinApi.ActiveAccessibility;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Accessibility
{
    public enum ClickType
    {
        Left
    }

    public static class Legacy
    {
        /// <summary>Moves the mouse cursor to the screen point.</summary>
        public static void SetCursorPos(int x, int y) => Desktop.Current.Cursor = new Point(x, y);

        /// <summary>
        /// Clicks (twice for a double click) with the button at the cursor, unless the button is only
        /// held down. A left click acts on the object under the cursor as a user's click does: a
        /// button is pressed, a check box toggled, an item selected, anything else focused.
        /// </summary>
        public static void PerformActionOnMouse(bool click, bool doubleClick, bool holdDown, ClickType button)
        {
            if (!click || holdDown || button != ClickType.Left) return;
            var hit = OleAcc.AccessibleObjectFromPoint(Desktop.Current.Cursor, out var window);
            if (hit == null) return;
            var target = (ObjectNode)ObjectNode.Create(hit, new WindowNode(window));
            target.Click();
            if (doubleClick) target.Click();
        }
    }
}
