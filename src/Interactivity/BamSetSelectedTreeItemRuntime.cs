/*
 * Finds a tree view item whose text matches a pattern, optionally at a required indent level,
 * selects it and can store its indent level in a variable. ExecuteStep flattens the whole tree
 * with FlattenItems into one depth-first list. It then scans that list in order to pick the first
 * or last match, and selects the chosen item inside Muffle. Every flattened item is disposed in a
 * finally block.
 */
using System.Runtime.InteropServices;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins;
using BelveNex.Plugins.Livescribe;
using BelveNex.Resources.Plugins.Dissection;
using System.Collections.Generic;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    /// <summary>
    /// This is the runtime of the <see cref="BamSetSelectedTreeItemActivity"/>.  It is responsible for actually "running" the activity.
    /// </summary>
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamSetSelectedTreeItemActivity))]
    public class BamSetSelectedTreeItemRuntime : BamInteractivityRuntime
    {
        /// <summary>
        /// Walks the tree depth-first and adds each item before its children: items A (with
        /// children A1 and A2) and B give A, A1, A2, B.
        /// </summary>
        private void FlattenItems(ISelectableContainer parent, List<ITreeItem> flatList)
        {
            foreach (ITreeItem item in parent.Items)
            {
                flatList.Add(item);
                FlattenItems(item, flatList);
            }
        }

        /// <summary>
        ///Selects a matching tree item.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamSetSelectedTreeItemBinder)args.Binder;
            var pattern = binder.RPattern;
            int? indent = null;
            string indentVariable = null;
            if (binder.SetIndentVariable)
            {
                indentVariable = binder.IndentVariable;
                // The variable name is checked before the element lookup, so an invalid name fails
                // before the tree is read.
                ValidateVariable(indentVariable);
            }

            // Without RequireIndent, indent stays null and items at any level can match; otherwise
            // an item matches only if its IndentLevel equals RIndentLevel.
            if (binder.RequireIndent)
                indent = binder.RIndentLevel;
            using (var node = GetMatchingObject(binder))
            {
                if (IsTaskAborting) throw new AmAbortException();

                var treeView = node as ITreeView;
                if (treeView == null)
                    throw new ActivityException((int)ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotValid);

                ITreeItem lastMatch = null;
                var flatTree = new List<ITreeItem>();

                try
                {
                    FlattenItems(treeView, flatTree);
                    foreach (var item in flatTree)
                    {
                        var level = item.IndentLevel;
                        // Null Text is matched as an empty string. First stops at the earliest
                        // match in depth-first order, while Last lets later matches replace
                        // lastMatch.
                        if (binder.SelectionMode == TreeItemSelectionMode.First && pattern.IsMatch(item.Text ?? "") && (indent == null || indent == level))
                        {
                            lastMatch = item;
                            break;
                        }
                        if (binder.SelectionMode == TreeItemSelectionMode.Last && pattern.IsMatch(item.Text ?? "") && (indent == null || indent == level))
                        {
                            lastMatch = item;
                        }
                    }
                    // Reached when nothing matched, which includes any SelectionMode other than
                    // First or Last.
                    if (lastMatch == null)
                        throw new ActivityException((int) ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotFound);

                    Muffle(() =>
                    {
                        try
                        {
                            lastMatch.IsSelected = true;
                        }
                        catch
                        {
                            throw new ActivityException((int)ActiveAccessibilityError.CannotSelect, R.ErrorCannotSelect);
                        }
                    });

                    if(indentVariable != null)
                        UpdateVariable(indentVariable, lastMatch.IndentLevel);
                }
                finally
                {
                    // Disposes all flattened items, including the selected one, after its
                    // IndentLevel has been read. Items collected before a failure in FlattenItems
                    // are disposed too.
                    foreach (var item in flatTree)
                        item.Dispose();
                    flatTree.Clear();
                    lastMatch = null;
                }
            }
        }
    }
}
