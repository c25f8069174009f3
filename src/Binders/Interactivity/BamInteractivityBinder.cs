using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BelveNex.Accessibility;
using ObjectProperty = BelveNex.Plugins.Dissection.Binders.Window.ObjectProperty;
using BelveNex.Plugins.Dissection.Runtime.Utility;
using BelveNex.Plugins.Dissection.Text;
using BelveNex.Plugins.Livescribe;

namespace BelveNex.Plugins.Dissection.Binders.Interactivity
{
    /// <summary>
    /// Where a step's UI object is: the windows (title, class and handle with wildcards) and the
    /// object's properties (Name, Value, Type, Class, ParentPath with wildcards).
    /// </summary>
    public class BamObjectBinder : GenericBinder
    {
        public string WindowTitleSpec { get; set; }
        public string WindowClassSpec { get; set; }
        public string WindowHandleSpec { get; set; }
        public List<ObjectProperty> ObjectProperties { get; set; } = new List<ObjectProperty>();

        public string RWindowTitleSpec => BinderValue.Text(this, WindowTitleSpec);
        public string RWindowClassSpec => BinderValue.Text(this, WindowClassSpec);
        public string RWindowHandleSpec => BinderValue.Text(this, WindowHandleSpec);

        public IEnumerable<PropertyMatchRule> RGetMatchRules() =>
            ObjectProperties.Select(p => new PropertyMatchRule(p.Name, BinderValue.Text(this, p.Value))).ToList();
    }

    /// <summary>The settings of a step on one UI object, found with the host's engine setting.</summary>
    public class BamInteractivityBinder : BamObjectBinder
    {
        public BelveNex.Plugins.Types.AccessibilityEngine AccessibilityEngine { get; set; }
    }

    public class BamCheckBinder : BamInteractivityBinder
    {
        public CheckAction CheckType { get; set; }

        /// <summary>For IfTrue and IfFalse: true or false.</summary>
        public string Expression { get; set; }
    }

    public class BamSelectBinder : BamInteractivityBinder
    {
        public SelectAction SelectType { get; set; }

        /// <summary>For IfTrue: true or false.</summary>
        public string Expression { get; set; }
    }

    public class BamMoveMouseToObjectBinder : BamInteractivityBinder
    {
        /// <summary>Scrolls an object that is off screen into view first.</summary>
        public bool ScrollIntoView { get; set; }
    }

    public class BamGetTextBinder : BamInteractivityBinder
    {
        public TextProperty TextProperty { get; set; }
        public string ResultVar { get; set; }
    }

    public class BamSetTextBinder : BamInteractivityBinder
    {
        public string Text { get; set; }

        /// <summary>Sets the object's inner text (its name) instead of its value.</summary>
        public bool IsInnerText { get; set; }

        /// <summary>Brings the object's window to the front first.</summary>
        public bool IsFocusEnabled { get; set; }

        public string RText => BinderValue.Text(this, Text);
    }

    /// <summary>Reads the selected items of a list view or data grid into a variable (one row) or a dataset (all rows).</summary>
    public class BamGetSelectedListItemBinder : BamInteractivityBinder
    {
        public ListItemQueryMode QueryMode { get; set; }
        public ListItemQueryColumns Columns { get; set; }
        public string ResultVariable { get; set; }
        public bool PopulateItemIndexVariable { get; set; }
        public string IndexVariable { get; set; }
        public string ResultDataset { get; set; }
    }

    public class BamSetSelectedListItemBinder : BamInteractivityBinder
    {
        public ListItemSelectionMode SelectionMode { get; set; }
        public string Index { get; set; }

        /// <summary>The item text, with * and ? as wildcards.</summary>
        public string Pattern { get; set; }

        /// <summary>Keeps the items already selected in a multi-select list.</summary>
        public bool AddToSelection { get; set; }

        public int RIndex => BinderValue.Int(this, Index, nameof(Index));

        /// <summary>Fits the whole item text, or for SELECT_SUBSTRING any part of it.</summary>
        public Regex RPattern => BinderValue.Pattern(this, SelectionMode == ListItemSelectionMode.SELECT_SUBSTRING ? "*" + Pattern + "*" : Pattern);
    }

    public class BamGetSelectedTreeItemBinder : BamInteractivityBinder
    {
        public string ResultVariable { get; set; }
        public bool SetIndentVariable { get; set; }
        public string IndentVariable { get; set; }
        public string ResultDataset { get; set; }
    }

    public class BamSetSelectedTreeItemBinder : BamInteractivityBinder
    {
        public TreeItemSelectionMode SelectionMode { get; set; }

        /// <summary>The whole item text, with * and ? as wildcards.</summary>
        public string Pattern { get; set; }

        /// <summary>Considers only items at <see cref="IndentLevel"/> (0 for top-level items).</summary>
        public bool RequireIndent { get; set; }
        public string IndentLevel { get; set; }
        public bool SetIndentVariable { get; set; }
        public string IndentVariable { get; set; }

        public Regex RPattern => BinderValue.Pattern(this, Pattern);
        public int RIndentLevel => BinderValue.Int(this, IndentLevel, nameof(IndentLevel));
    }

    /// <summary>The settings of the loops over a list view's or grid's items and a tree's items.</summary>
    public class BamLoopBinder : BamObjectBinder
    {
        public enum AccessibilityEngine
        {
            Any,
            Java,
            Browser,
            Pdf,
            OpenOffice
        }

        public AccessibilityEngine Engine { get; set; }

        /// <summary>Item texts to loop over and to leave out, with * and ? as wildcards.</summary>
        public string IncludePattern { get; set; }
        public string ExcludePattern { get; set; }
        public LoopSort Sorting { get; set; }

        /// <summary>Receives the current item's text.</summary>
        public string ResultVariable { get; set; }
        public bool PopulateDataset { get; set; }
        public string ResultDataset { get; set; }

        public Regex RIncludePattern => BinderValue.Pattern(this, IncludePattern);
        public Regex RExcludePattern => BinderValue.Pattern(this, ExcludePattern);
    }

    public class BamLoopListBinder : BamLoopBinder { }

    public class BamLoopTreeBinder : BamLoopBinder
    {
        /// <summary>Loops over the items at this level only (0 for top-level items); empty for every level.</summary>
        public string ItemLevel { get; set; }
        public string ItemLevelVariable { get; set; }

        public bool IsItemLevelVariableSet => !string.IsNullOrEmpty(ItemLevelVariable);

        public int? RItemLevel => string.IsNullOrWhiteSpace(BinderValue.Text(this, ItemLevel)) ? (int?)null : BinderValue.Int(this, ItemLevel, nameof(ItemLevel));
    }
}
