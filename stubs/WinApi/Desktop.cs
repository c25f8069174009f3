// Stand-in for the desktop that the maker's Win32 wrapper and accessibility library work on: an
// in-memory desktop of windows and the UI objects inside them, loaded from and printed as XML.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace BelveNex.Utilities.WinApi.NativeMethods
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    /// <summary>
    /// The desktop: top-level windows in z-order (topmost first), the foreground window, the screen
    /// size and the mouse cursor.
    /// </summary>
    public class Desktop
    {
        /// <summary>The desktop that the Win32 and accessibility stand-ins work on.</summary>
        public static Desktop Current { get; set; } = new Desktop();

        public List<DesktopWindow> Windows { get; } = new List<DesktopWindow>();
        public DesktopWindow Foreground { get; set; }
        public Size Screen { get; set; } = new Size(1920, 1080);
        public Point Cursor { get; set; }

        private int nextHandle = 0x10000;
        private readonly HashSet<int> liveAtLoad = new HashSet<int>();
        private readonly List<KeyValuePair<DateTime, Action>> posted = new List<KeyValuePair<DateTime, Action>>();

        /// <summary>A posted message reaches its window's application a moment later, as a real one does.</summary>
        public void Post(Action deliver) => posted.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(50), deliver));

        /// <summary>
        /// Brings the desktop up to date: delivers the posted messages that are due (or all of them)
        /// and closes the windows of processes that have ended.
        /// </summary>
        public void Update(bool allPosted = false)
        {
            foreach (var message in posted.Where(m => allPosted || m.Key <= DateTime.UtcNow).ToList())
            {
                if (posted.Remove(message))
                    message.Value();
            }
            PruneEndedProcesses();
        }

        public IntPtr NewHandle() => new IntPtr(nextHandle += 0x10);

        /// <summary>Every window, top-level ones and their descendants, in z-order.</summary>
        public IEnumerable<DesktopWindow> AllWindows => Windows.SelectMany(w => w.SelfAndDescendants);

        public DesktopWindow Find(IntPtr hwnd)
        {
            Update();
            return hwnd == IntPtr.Zero ? null : AllWindows.FirstOrDefault(w => w.Handle == hwnd);
        }

        public DesktopWindow Add(DesktopWindow window, DesktopWindow parent = null)
        {
            window.Parent = parent;
            if (window.Handle == IntPtr.Zero) window.Handle = NewHandle();
            (parent?.Children ?? Windows).Insert(0, window);
            return window;
        }

        /// <summary>Destroys a window with its children.</summary>
        public void Remove(DesktopWindow window)
        {
            (window.Parent?.Children ?? Windows).Remove(window);
            if (Foreground != null && window.SelfAndDescendants.Contains(Foreground))
                Foreground = Windows.FirstOrDefault(w => w.Visible && w.State != WindowState.Minimized);
        }

        /// <summary>
        /// A window whose process was running when the desktop was loaded goes away once that
        /// process has ended, as a real window does with its application.
        /// </summary>
        private void PruneEndedProcesses()
        {
            foreach (var pid in liveAtLoad.ToList())
            {
                if (IsRunning(pid)) continue;
                liveAtLoad.Remove(pid);
                foreach (var window in Windows.Where(w => w.ProcessId == pid).ToList())
                    Remove(window);
            }
        }

        private static bool IsRunning(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }

        public void TrackProcess(int pid)
        {
            if (pid > 0 && IsRunning(pid)) liveAtLoad.Add(pid);
        }

        public static Desktop Load(string path) => Parse(XDocument.Load(path).Root);

        public static Desktop Parse(string xml) => Parse(XDocument.Parse(xml).Root);

        private static Desktop Parse(XElement root)
        {
            var desktop = new Desktop();
            if (root.Attribute("screen") != null)
            {
                var size = Ints(root.Attribute("screen").Value);
                desktop.Screen = new Size(size[0], size[1]);
            }
            if (root.Attribute("cursor") != null)
            {
                var at = Ints(root.Attribute("cursor").Value);
                desktop.Cursor = new Point(at[0], at[1]);
            }
            foreach (var element in root.Elements("window").Reverse())
                desktop.ReadWindow(element, null);
            return desktop;
        }

        private void ReadWindow(XElement element, DesktopWindow parent)
        {
            var window = new DesktopWindow
            {
                Handle = element.Attribute("handle") != null ? new IntPtr(ParseInt(element.Attribute("handle").Value)) : IntPtr.Zero,
                Title = (string)element.Attribute("title"),
                Class = (string)element.Attribute("class") ?? "",
                ProcessId = (int?)element.Attribute("pid") ?? parent?.ProcessId ?? 0,
                Visible = (bool?)element.Attribute("visible") ?? true,
                Enabled = (bool?)element.Attribute("enabled") ?? true,
                State = element.Attribute("state") != null
                    ? (WindowState)System.Enum.Parse(typeof(WindowState), element.Attribute("state").Value, true)
                    : WindowState.Normal,
                IsMdiChild = (bool?)element.Attribute("mdichild") ?? false,
            };
            if (element.Attribute("bounds") != null)
            {
                var b = Ints(element.Attribute("bounds").Value);
                window.Bounds = new Rectangle(b[0], b[1], b[2], b[3]);
            }
            window.RestoreBounds = window.Bounds;
            Add(window, parent);
            TrackProcess(window.ProcessId);
            if ((bool?)element.Attribute("foreground") == true) Foreground = window;
            foreach (var child in element.Elements("window").Reverse())
                ReadWindow(child, window);
            window.Objects.AddRange(element.Elements("object").Select(DesktopObject.Read));
        }

        public XElement ToXml()
        {
            Update(true);
            return new XElement("desktop",
                new XAttribute("screen", $"{Screen.Width},{Screen.Height}"),
                new XAttribute("cursor", $"{Cursor.X},{Cursor.Y}"),
                Windows.Select(w => w.ToXml(this)));
        }

        public override string ToString() => ToXml().ToString();

        internal static int ParseInt(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static int[] Ints(string text) => text.Split(',').Select(ParseInt).ToArray();
    }

    /// <summary>A window: top-level, an MDI client or an MDI child. Bounds of a child window are relative to its parent.</summary>
    public class DesktopWindow
    {
        public IntPtr Handle { get; set; }
        public string Title { get; set; }
        public string Class { get; set; } = "";
        public int ProcessId { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public WindowState State { get; set; }
        public bool IsMdiChild { get; set; }
        public Rectangle Bounds { get; set; } = new Rectangle(0, 0, 640, 480);

        /// <summary>The bounds that a restore gives back after a maximize.</summary>
        public Rectangle RestoreBounds { get; set; }

        public DesktopWindow Parent { get; set; }

        /// <summary>Child windows in z-order, topmost (for an MDI client, the active child) first.</summary>
        public List<DesktopWindow> Children { get; } = new List<DesktopWindow>();

        /// <summary>The UI objects inside the window.</summary>
        public List<DesktopObject> Objects { get; } = new List<DesktopObject>();

        public IEnumerable<DesktopWindow> SelfAndDescendants => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants));

        /// <summary>Visible when it and every window above it is.</summary>
        public bool IsShown => Visible && (Parent == null || Parent.IsShown);

        public Rectangle ScreenBounds
        {
            get
            {
                if (Parent == null) return Bounds;
                var origin = Parent.ScreenBounds.Location;
                return new Rectangle(origin.X + Bounds.X, origin.Y + Bounds.Y, Bounds.Width, Bounds.Height);
            }
        }

        internal XElement ToXml(Desktop desktop)
        {
            return new XElement("window",
                new XAttribute("handle", Handle.ToInt64()),
                Title != null ? new XAttribute("title", Title) : null,
                new XAttribute("class", Class),
                new XAttribute("pid", ProcessId),
                new XAttribute("visible", Visible ? "true" : "false"),
                new XAttribute("enabled", Enabled ? "true" : "false"),
                new XAttribute("state", State.ToString().ToLowerInvariant()),
                new XAttribute("bounds", $"{Bounds.X},{Bounds.Y},{Bounds.Width},{Bounds.Height}"),
                IsMdiChild ? new XAttribute("mdichild", "true") : null,
                desktop.Foreground == this ? new XAttribute("foreground", "true") : null,
                Children.Select(c => c.ToXml(desktop)),
                Objects.Select(o => o.ToXml()));
        }
    }

    /// <summary>
    /// A UI object inside a window: button, check box, text field, combo box, list view, data grid,
    /// tree, and their items, rows and cells. Bounds are relative to the window.
    /// </summary>
    public class DesktopObject
    {
        private static int nextHandle = 0x70000;

        public IntPtr Handle { get; } = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
        public string Type { get; set; } = "";
        public string Name { get; set; }
        public string Class { get; set; }
        public string Value { get; set; }
        public bool Visible { get; set; } = true;
        public Rectangle Bounds { get; set; }
        public bool Checked { get; set; }
        public bool Selected { get; set; }
        public bool Expanded { get; set; }
        public bool Focused { get; set; }
        public bool MultiSelect { get; set; }
        public int Presses { get; set; }

        /// <summary>A text field or combo box whose text cannot be typed over.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>Column headers of a list view or grid, or the cell texts of an item or row.</summary>
        public List<string> Columns { get; } = new List<string>();

        /// <summary>Items, rows or nested objects, in order.</summary>
        public List<DesktopObject> Children { get; } = new List<DesktopObject>();

        public DesktopObject Parent { get; set; }

        public IEnumerable<DesktopObject> SelfAndDescendants => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants));

        /// <summary>Visible when it and every object it lies in is.</summary>
        public bool IsShown => Visible && (Parent == null || Parent.IsShown);

        internal static DesktopObject Read(XElement element)
        {
            var o = new DesktopObject
            {
                Type = (string)element.Attribute("type") ?? "",
                Name = (string)element.Attribute("name"),
                Class = (string)element.Attribute("class"),
                Value = (string)element.Attribute("value"),
                Visible = (bool?)element.Attribute("visible") ?? true,
                Checked = (bool?)element.Attribute("checked") ?? false,
                Selected = (bool?)element.Attribute("selected") ?? false,
                Expanded = (bool?)element.Attribute("expanded") ?? false,
                Focused = (bool?)element.Attribute("focused") ?? false,
                MultiSelect = (bool?)element.Attribute("multiselect") ?? false,
                Presses = (int?)element.Attribute("presses") ?? 0,
                ReadOnly = (bool?)element.Attribute("readonly") ?? false,
            };
            if (element.Attribute("bounds") != null)
            {
                var b = Desktop.Ints(element.Attribute("bounds").Value);
                o.Bounds = new Rectangle(b[0], b[1], b[2], b[3]);
            }
            o.Columns.AddRange(element.Elements("column").Select(c => c.Value));
            foreach (var child in element.Elements("object").Select(Read))
            {
                child.Parent = o;
                o.Children.Add(child);
            }
            return o;
        }

        internal XElement ToXml()
        {
            return new XElement("object",
                new XAttribute("type", Type),
                Name != null ? new XAttribute("name", Name) : null,
                Class != null ? new XAttribute("class", Class) : null,
                Value != null ? new XAttribute("value", Value) : null,
                Visible ? null : new XAttribute("visible", "false"),
                Bounds.IsEmpty ? null : new XAttribute("bounds", $"{Bounds.X},{Bounds.Y},{Bounds.Width},{Bounds.Height}"),
                Checked ? new XAttribute("checked", "true") : null,
                Selected ? new XAttribute("selected", "true") : null,
                Expanded ? new XAttribute("expanded", "true") : null,
                Focused ? new XAttribute("focused", "true") : null,
                MultiSelect ? new XAttribute("multiselect", "true") : null,
                Presses > 0 ? new XAttribute("presses", Presses) : null,
                ReadOnly ? new XAttribute("readonly", "true") : null,
                Columns.Select(c => new XElement("column", c)),
                Children.Select(c => c.ToXml()));
        }
    }
}
