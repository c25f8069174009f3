// Stand-in for the maker's accessibility library: the kinds of UI object that its nodes expose (what
// the runtimes cast to), each doing its work on the stand-in desktop's DesktopObject.
using System.Collections.Generic;
using System.Linq;
using BelveNex.Utilities.WinApi.NativeMethods;

namespace BelveNex.Accessibility
{
    public interface IReadOnlyText : INode
    {
        string Text { get; }
    }

    public interface IEditableText : IReadOnlyText
    {
        new string Text { get; set; }
    }

    public interface ICheckable : INode
    {
        bool IsChecked { get; set; }
    }

    public interface IPressable : INode
    {
        void Press();
    }

    public interface ISelectable : IReadOnlyText
    {
        bool IsSelected { get; set; }
    }

    public interface ISelectableContainer : INode
    {
        IEnumerable<ISelectable> Items { get; }
    }

    public interface IComboBox : ISelectableContainer, IEditableText { }

    public interface IListView : ISelectableContainer
    {
        IEnumerable<string> ColumnHeaders { get; }
        bool CanMultipleSelect { get; }
        IListItem SelectedItem { set; }
    }

    public interface IListItem : ISelectable
    {
        /// <summary>The item's text in each column of its list.</summary>
        IEnumerable<string> Columns { get; }

        /// <summary>Whether selecting the item keeps the list's other selected items (multi-select lists only).</summary>
        bool AddToSelection { get; set; }

        /// <summary>The list that holds the item; null for a combo box's item.</summary>
        IListView ListView { get; }
    }

    public interface IGrid : ISelectableContainer
    {
        int ColumnCount { get; }
        IEnumerable<string> ColumnHeaders { get; }

        /// <summary>The text of the cell in the row and column (both from 0).</summary>
        string GetItemName(int row, int column);
        IGridRow SelectedItem { set; }
    }

    public interface IGridRow : ISelectable
    {
        bool AddToSelection { get; set; }

        /// <summary>The row's position in its grid, from 0.</summary>
        int Index { get; }
        IGrid Grid { get; }
    }

    /// <summary>A grid that is a document table rather than a data grid.</summary>
    public interface ITable : IGrid { }

    public interface ITreeView : ISelectableContainer
    {
        ITreeItem SelectedItem { get; set; }
    }

    public interface ITreeItem : ISelectable, ISelectableContainer
    {
        /// <summary>The item's depth: 0 for a top-level item.</summary>
        int IndentLevel { get; }

        /// <summary>The item's position among its siblings, from 0.</summary>
        int Index { get; }
        ITreeItem ParentItem { get; }
        bool IsExpanded { get; }

        /// <summary>Puts back the expansion state the item had before its items were read.</summary>
        void RestoreExpansionState();
    }

    /// <summary>An object whose text is its name: a label (Text), and the base of buttons, check boxes and items.</summary>
    public class LabelNode : ObjectNode, IReadOnlyText
    {
        internal LabelNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public string Text => Source.Name;
    }

    public class ButtonNode : LabelNode, IPressable
    {
        internal ButtonNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public void Press() => Source.Presses++;

        internal override void Click() => Press();
    }

    public class CheckBoxNode : LabelNode, ICheckable
    {
        internal CheckBoxNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public bool IsChecked
        {
            get => Source.Checked;
            set => Source.Checked = value;
        }

        internal override void Click() => IsChecked = !IsChecked;
    }

    /// <summary>A text field: its text is its value, or its name when the inner text is chosen; a read-only one refuses a new text.</summary>
    public class EditNode : ObjectNode, IEditableText
    {
        internal EditNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public string Text
        {
            get => InnerText ? Source.Name : Source.Value;
            set
            {
                if (Source.ReadOnly) throw new AccessibilityException("The object's text cannot be set.");
                if (InnerText) Source.Name = value;
                else Source.Value = value;
            }
        }
    }

    /// <summary>A combo box: a text field with list items; a read-only one changes only by selecting an item.</summary>
    public class ComboBoxNode : EditNode, IComboBox
    {
        internal ComboBoxNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public IEnumerable<ISelectable> Items => ItemsOf(Source);
    }

    public class ListViewNode : ObjectNode, IListView
    {
        internal ListViewNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public IEnumerable<ISelectable> Items => ItemsOf(Source);
        public IEnumerable<string> ColumnHeaders => Source.Columns;
        public bool CanMultipleSelect => Source.MultiSelect;

        public IListItem SelectedItem
        {
            set => ((ObjectNode)value).Select(Source, true, false);
        }
    }

    /// <summary>An item of a list view or combo box; it is checked through its selection.</summary>
    public class ListItemNode : LabelNode, IListItem, ICheckable
    {
        internal ListItemNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public bool AddToSelection { get; set; }
        public IListView ListView => Node<IListView>(Source.Parent);

        /// <summary>The item's column texts, its name standing for the first when it has none, filled with empty texts up to its list's columns.</summary>
        public IEnumerable<string> Columns
        {
            get
            {
                var cells = Source.Columns.Count > 0 ? Source.Columns.ToList() : new List<string> { Source.Name };
                while (cells.Count < (Source.Parent?.Columns.Count ?? 0)) cells.Add("");
                return cells;
            }
        }

        public bool IsSelected
        {
            get => Source.Selected;
            set => Select(Source.Parent, value, AddToSelection);
        }

        public bool IsChecked
        {
            get => IsSelected;
            set => IsSelected = value;
        }

        internal override void Click() => IsSelected = true;
    }

    /// <summary>A data grid: its columns are its headers, its children the rows.</summary>
    public class GridNode : ObjectNode, IGrid
    {
        internal GridNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public IEnumerable<ISelectable> Items => ItemsOf(Source);
        public int ColumnCount => Source.Columns.Count;
        public IEnumerable<string> ColumnHeaders => Source.Columns;

        /// <summary>An empty text for a cell that the row does not have.</summary>
        public string GetItemName(int row, int column)
        {
            var cells = row < Source.Children.Count ? Source.Children[row].Columns : new List<string>();
            return column < cells.Count ? cells[column] : "";
        }

        public IGridRow SelectedItem
        {
            set => ((ObjectNode)value).Select(Source, true, false);
        }
    }

    public class TableNode : GridNode, ITable
    {
        internal TableNode(DesktopObject source, WindowNode owner) : base(source, owner) { }
    }

    /// <summary>A row of a data grid: its columns are its cells, and its text is its first cell.</summary>
    public class GridRowNode : ObjectNode, IGridRow
    {
        internal GridRowNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public string Text => Source.Columns.FirstOrDefault() ?? Source.Name;
        public bool AddToSelection { get; set; }
        public int Index => Source.Parent.Children.IndexOf(Source);
        public IGrid Grid => Node<IGrid>(Source.Parent);

        public bool IsSelected
        {
            get => Source.Selected;
            set => Select(Source.Parent, value, AddToSelection);
        }

        internal override void Click() => IsSelected = true;
    }

    public class TreeViewNode : ObjectNode, ITreeView
    {
        internal TreeViewNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public IEnumerable<ISelectable> Items => ItemsOf(Source).OfType<ITreeItem>();

        public ITreeItem SelectedItem
        {
            get => Node<ITreeItem>(Source.SelfAndDescendants.FirstOrDefault(o => o.Selected && TreeItemNode.IsItem(o)));
            set => value.IsSelected = true;
        }
    }

    /// <summary>
    /// An item of a tree; its children are its items. As in a real tree, reading the items of a
    /// collapsed item expands it, and <see cref="RestoreExpansionState"/> collapses it again.
    /// </summary>
    public class TreeItemNode : LabelNode, ITreeItem
    {
        private bool? expandedBefore;

        internal TreeItemNode(DesktopObject source, WindowNode owner) : base(source, owner) { }

        public int IndentLevel => Ancestors.Count(IsItem);
        public int Index => Source.Parent.Children.Where(IsItem).ToList().IndexOf(Source);
        public ITreeItem ParentItem => IsItem(Source.Parent) ? Node<ITreeItem>(Source.Parent) : null;
        public bool IsExpanded => Source.Expanded;

        public IEnumerable<ISelectable> Items
        {
            get
            {
                var items = Source.Children.Where(IsItem).ToList();
                if (items.Count > 0 && !Source.Expanded)
                {
                    expandedBefore ??= false;
                    Source.Expanded = true;
                }
                return items.Select(i => (ISelectable)Create(i, Owner));
            }
        }

        public void RestoreExpansionState()
        {
            if (expandedBefore != null) Source.Expanded = expandedBefore.Value;
            expandedBefore = null;
        }

        /// <summary>Selecting an item of a tree takes the selection from every other item.</summary>
        public bool IsSelected
        {
            get => Source.Selected;
            set => Select(Ancestors.First(o => !IsItem(o)), value, false);
        }

        internal override void Click() => IsSelected = true;

        private IEnumerable<DesktopObject> Ancestors
        {
            get
            {
                for (var o = Source.Parent; o != null; o = o.Parent)
                    yield return o;
            }
        }

        internal static bool IsItem(DesktopObject o) => o != null && string.Equals(o.Type, "TreeItem", System.StringComparison.OrdinalIgnoreCase);
    }
}
