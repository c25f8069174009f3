// Stand-in for the maker's accessibility library: nodes over the stand-in desktop's windows and UI objects.
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Accessibility
{
    public class NodeProperty
    {
        public string Name { get; }
        public string Value { get; }

        public NodeProperty(string name, string value)
        {
            Name = name;
            Value = value ?? "";
        }
    }

    /// <summary>A rectangle in screen coordinates.</summary>
    public struct BoundingRect
    {
        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
        public int CenterX => Left + Width / 2;
        public int CenterY => Top + Height / 2;

        public BoundingRect(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public override string ToString() => $"{Left},{Top},{Width},{Height}";
    }

    public interface INode : IDisposable
    {
        IEnumerable<INode> Children { get; }
        IEnumerable<NodeProperty> Properties { get; }
        bool IsVisible { get; }
        BoundingRect BoundingRectangle { get; }
        IWindow Window { get; }
        bool Matches(IEnumerable<PropertyMatchRule> rules);
        IEnumerable<INode> Find(IEnumerable<PropertyMatchRule> rules, Func<INode, bool> visit, bool recursive);

        /// <summary>Gives the node the keyboard focus, bringing its window to the front.</summary>
        void Focus();

        /// <summary>Scrolls the node's container until the node is on screen.</summary>
        void ScrollIntoView();

        /// <summary>Chooses which text <see cref="IEditableText.Text"/> reads and sets: the inner text (the name) or the value.</summary>
        void SetInnerText(bool innerText);
    }

    public interface IWindow : INode
    {
        IntPtr Handle { get; }
        string Class { get; }
        string Title { get; }
    }

    /// <summary>What every node does: properties, matching and the depth-first search.</summary>
    public abstract class Node : INode
    {
        public abstract IEnumerable<INode> Children { get; }
        public abstract bool IsVisible { get; }
        public abstract BoundingRect BoundingRectangle { get; }
        public abstract IWindow Window { get; }
        public abstract IntPtr ObjectHandle { get; }
        protected abstract string Name { get; }
        protected abstract string Value { get; }
        protected abstract string Type { get; }
        protected abstract string ClassName { get; }
        protected abstract string ParentPath { get; }

        /// <summary>Whether the node's text is its inner text (see <see cref="SetInnerText"/>).</summary>
        protected bool InnerText { get; private set; }

        public void SetInnerText(bool innerText) => InnerText = innerText;

        public abstract void Focus();

        /// <summary>A window is not scrolled.</summary>
        public virtual void ScrollIntoView() { }

        public IEnumerable<NodeProperty> Properties => new[]
        {
            new NodeProperty("Name", Name),
            new NodeProperty("Value", Value),
            new NodeProperty("Type", Type),
            new NodeProperty("Class", ClassName),
            new NodeProperty("ParentPath", ParentPath)
        };

        /// <summary>Every rule names a property of the node whose value fits the rule's.</summary>
        public bool Matches(IEnumerable<PropertyMatchRule> rules)
        {
            var properties = Properties.ToList();
            return rules.All(rule => properties.Any(p =>
                string.Equals(p.Name, rule.Name, StringComparison.OrdinalIgnoreCase) && rule.IsMatch(p.Value)));
        }

        /// <summary>
        /// The descendants (only the children unless <paramref name="recursive"/>) that match, in
        /// depth-first order; the search stops when <paramref name="visit"/> gives false.
        /// </summary>
        public IEnumerable<INode> Find(IEnumerable<PropertyMatchRule> rules, Func<INode, bool> visit, bool recursive)
        {
            var ruleList = rules.ToList();
            var found = new List<INode>();
            Search(this, ruleList, visit, recursive, found);
            return found;
        }

        private static bool Search(INode node, List<PropertyMatchRule> rules, Func<INode, bool> visit, bool recursive, List<INode> found)
        {
            foreach (var child in node.Children)
            {
                if (visit != null && !visit(child)) return false;
                if (child.Matches(rules)) found.Add(child);
                if (recursive && !Search(child, rules, visit, true, found)) return false;
            }
            return true;
        }

        public virtual void Dispose() { }
    }

    /// <summary>A window of the desktop; its children are its child windows, then its UI objects.</summary>
    public class WindowNode : Node, IWindow
    {
        internal DesktopWindow Source { get; }

        public WindowNode(DesktopWindow source)
        {
            Source = source;
        }

        public IntPtr Handle => Source.Handle;
        public string Class => Source.Class;
        public string Title => Source.Title;
        public override IntPtr ObjectHandle => Source.Handle;
        public override IWindow Window => this;
        public override bool IsVisible => Source.IsShown && Source.State != WindowState.Minimized;

        public override BoundingRect BoundingRectangle
        {
            get
            {
                var b = Source.ScreenBounds;
                return new BoundingRect(b.X, b.Y, b.Width, b.Height);
            }
        }

        public override IEnumerable<INode> Children =>
            Source.Children.Select(c => (INode)new WindowNode(c))
                .Concat(Source.Objects.Select(o => ObjectNode.Create(o, this)));

        public override void Focus() => BelveNex.Utilities.WinApi.Windows.SetForegroundWindow(Handle);

        protected override string Name => Source.Title;
        protected override string Value => "";
        protected override string Type => "Window";
        protected override string ClassName => Source.Class;
        protected override string ParentPath => "";
    }

    /// <summary>A UI object inside a window.</summary>
    public class ObjectNode : Node
    {
        internal DesktopObject Source { get; }
        internal WindowNode Owner { get; }

        protected ObjectNode(DesktopObject source, WindowNode owner)
        {
            Source = source;
            Owner = owner;
        }

        /// <summary>The node of the object's kind, by its type (see <see cref="ControlTypes"/>).</summary>
        public static INode Create(DesktopObject source, WindowNode owner)
        {
            switch (source.Type.ToLowerInvariant())
            {
                case "button": case "pushbutton": case "splitbutton": case "menuitem":
                    return new ButtonNode(source, owner);
                case "checkbox": return new CheckBoxNode(source, owner);
                case "text": return new LabelNode(source, owner);
                case "edit": return new EditNode(source, owner);
                case "combobox": return new ComboBoxNode(source, owner);
                case "list": return new ListViewNode(source, owner);
                case "listitem": return new ListItemNode(source, owner);
                case "datagrid": return new GridNode(source, owner);
                case "table": return new TableNode(source, owner);
                case "dataitem": case "row": return new GridRowNode(source, owner);
                case "tree": return new TreeViewNode(source, owner);
                case "treeitem": return new TreeItemNode(source, owner);
                default: return new ObjectNode(source, owner);
            }
        }

        /// <summary>The object takes the focus from every other object of the desktop, and its window comes to the front.</summary>
        public override void Focus()
        {
            foreach (var o in Desktop.Current.AllWindows.SelectMany(w => w.Objects).SelectMany(o => o.SelfAndDescendants))
                o.Focused = false;
            Source.Focused = true;
            Owner.Focus();
        }

        /// <summary>A hidden (scrolled out) object comes on screen.</summary>
        public override void ScrollIntoView() => Source.Visible = true;

        /// <summary>A left click on the object: it takes the focus.</summary>
        internal virtual void Click() => Focus();

        /// <summary>
        /// Selects the object in its container: the others lose their selection unless the object is
        /// added to a multi-select container; a combo box shows its selected item.
        /// </summary>
        internal void Select(DesktopObject container, bool selected, bool add)
        {
            if (selected && !(add && container.MultiSelect))
                foreach (var other in container.SelfAndDescendants)
                    other.Selected = false;
            Source.Selected = selected;
            if (selected && string.Equals(container.Type, "ComboBox", StringComparison.OrdinalIgnoreCase))
                container.Value = Source.Name;
        }

        protected T Node<T>(DesktopObject source) where T : class => source == null ? null : Create(source, Owner) as T;

        protected IEnumerable<ISelectable> ItemsOf(DesktopObject container) => container.Children.Select(c => Create(c, Owner)).OfType<ISelectable>();

        public override IntPtr ObjectHandle => Source.Handle;
        public override IWindow Window => Owner;

        /// <summary>Visible when it, its containers and its window are.</summary>
        public override bool IsVisible => Source.IsShown && Owner.IsVisible;

        public override BoundingRect BoundingRectangle
        {
            get
            {
                var origin = Owner.Source.ScreenBounds.Location;
                var b = Source.Bounds;
                return new BoundingRect(origin.X + b.X, origin.Y + b.Y, b.Width, b.Height);
            }
        }

        public override IEnumerable<INode> Children => Source.Children.Select(c => Create(c, Owner));

        protected override string Name => Source.Name;
        protected override string Value => Source.Value;
        protected override string Type => Source.Type;
        protected override string ClassName => Source.Class;

        /// <summary>The UI Automation control type ids of the window and the containing objects, each followed by |.</summary>
        protected override string ParentPath
        {
            get
            {
                var path = "";
                for (var o = Source.Parent; o != null; o = o.Parent)
                    path = ControlTypeId(o.Type) + "|" + path;
                return ControlTypeId("Window") + "|" + path;
            }
        }

        private static readonly Dictionary<string, int> ControlTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Button"] = 50000, ["PushButton"] = 50000, ["CheckBox"] = 50002, ["ComboBox"] = 50003, ["Edit"] = 50004,
            ["Text"] = 50020, ["ListItem"] = 50007, ["List"] = 50008, ["Menu"] = 50009, ["MenuItem"] = 50011,
            ["Tree"] = 50023, ["TreeItem"] = 50024, ["Custom"] = 50025, ["Group"] = 50026, ["DataGrid"] = 50028,
            ["DataItem"] = 50029, ["Row"] = 50029, ["SplitButton"] = 50031, ["Window"] = 50032, ["Pane"] = 50033,
            ["ClientArea"] = 50033, ["Table"] = 50036
        };

        internal static int ControlTypeId(string type) => ControlTypes.TryGetValue(type ?? "", out var id) ? id : 50025;
    }
}
