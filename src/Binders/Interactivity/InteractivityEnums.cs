// The loop runtimes import both the accessibility library and the host's Types namespace, which each
// have an AccessibilityEngine; the one those runtimes name is the accessibility library's.
global using AccessibilityEngine = BelveNex.Accessibility.AccessibilityEngine;

namespace BelveNex.Plugins.Dissection.Binders.Interactivity
{
    public enum CheckAction
    {
        Check,
        Uncheck,
        Toggle,

        /// <summary>Checks the object when the expression is true.</summary>
        IfTrue,

        /// <summary>Unchecks the object when the expression is true.</summary>
        IfFalse
    }

    public enum SelectAction
    {
        Select,

        /// <summary>Selects the object when the expression is true.</summary>
        IfTrue
    }

    public enum ListItemSelectionMode
    {
        /// <summary>The item at <see cref="BamSetSelectedListItemBinder.Index"/>, from 1.</summary>
        INDEX,

        /// <summary>The first item whose whole text fits the pattern.</summary>
        SELECT_EXACT,

        /// <summary>Every item whose text holds the pattern.</summary>
        SELECT_SUBSTRING,

        /// <summary>The first item whose whole text fits the pattern, selected once all are seen.</summary>
        SELECT_FIRST,

        /// <summary>Every item.</summary>
        SELECT_BLANK
    }
}

namespace BelveNex.Plugins.Dissection.Runtime.Utility
{
    public enum LoopSort
    {
        NotSorted,
        Forward,
        Reverse
    }
}

namespace BelveNex.Plugins.Dissection.Text
{
    /// <summary>Which text of an object the get-text step reads: the name, else the value (AUTO), the name or the value.</summary>
    public enum TextProperty
    {
        AUTO,
        ELEMENT_NAME,
        ELEMENT_VALUE
    }
}
