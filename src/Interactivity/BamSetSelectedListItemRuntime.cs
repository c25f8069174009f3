namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    using Accessibility;
    using Binders.Interactivity;
    using Plugins;
    using BelveNex.Resources.Plugins.Dissection;
    using BelveNex.Plugins.Runtime;

    [ComVisible(false)]
    [ActivityRuntime(
        Executes = typeof(Dissection.Activities.Interactivity.BamSetSelectedListItemActivity)
        )]
    public class BamSetSelectedListItemRuntime : BamInteractivityRuntime
    {
        #region Overrides of ActivityRuntime

        /// <summary>
        /// Selects rows of a matching list view or grid by index, regex, first regex match, or all
        /// rows (blank mode).
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamSetSelectedListItemBinder)args.Binder;

            // The index stays -1 and the pattern stays null unless the chosen mode uses them, so
            // other modes never compare against them.
            int rIndex = -1;
            Regex rPattern = null;
            if (binder.SelectionMode == ListItemSelectionMode.INDEX)
                rIndex = binder.RIndex;
            else if (binder.SelectionMode == ListItemSelectionMode.SELECT_SUBSTRING
                     || binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT
                     || binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST)
            {
                rPattern = binder.RPattern;
            }

            using (var node = this.GetMatchingObject(binder))
            {
                if (this.IsTaskAborting) throw new AmAbortException();

                this.Progress = 65;

                // we need a list view or a grid
                if (node is IListView)
                {
                    IListView listView = node as IListView;
                    IListItem firstMatchingItem = null;

                    bool anyMatchFound = false;
                    bool anySelected = false;
                    bool itemMatches;

                    int index = 0;
                    // Items are copied to a list so the finally block can dispose every one, even
                    // when a selection throws partway.
                    var items = listView.Items.Select(sel => (IListItem)sel).ToList();
                    try
                    {
                        foreach (var item in items)
                        {
                            itemMatches = false;
                            // Incremented before the compare, so the index being matched is
                            // one-based: rIndex 1 selects the first item.
                            index++;

                            // set up add to selection
                            item.AddToSelection = binder.AddToSelection;

                            // check for a match
                            if (binder.SelectionMode == ListItemSelectionMode.SELECT_BLANK)
                                itemMatches = true;
                            else if (binder.SelectionMode == ListItemSelectionMode.INDEX)
                                itemMatches = (index == rIndex);
                            else if (binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT)
                                itemMatches = rPattern.IsMatch(item.Text ?? "");
                            else if (binder.SelectionMode == ListItemSelectionMode.SELECT_SUBSTRING)
                                itemMatches = rPattern.IsMatch(item.Text ?? "");
                            else if (binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST)
                            {
                                // First mode only remembers the first matching item here and
                                // selects it after the loop.
                                if (firstMatchingItem == null && rPattern.IsMatch(item.Text ?? ""))
                                {
                                    firstMatchingItem = item;
                                    anyMatchFound = true;
                                }
                            }

                            if (itemMatches)
                            {
                                anyMatchFound = true;

                                this.Muffle(() =>
                                {
                                    try
                                    {
                                        // Without add-to-selection, the first match replaces the
                                        // current selection, and any later matches in the same run
                                        // are added to it.
                                        if (!binder.AddToSelection && !anySelected)
                                        {
                                            listView.SelectedItem = item;
                                            anySelected = true;
                                        }
                                        else
                                        {
                                            item.AddToSelection = true;
                                            item.IsSelected = true;
                                        }
                                    }
                                    catch
                                    {
                                        throw new ActivityException(ActiveAccessibilityError.CANCEL, R.ErrorCannotSelect);
                                    }
                                });

                                // Exact mode stops after its first match, while substring and
                                // blank mode go on and select every match.
                                if (binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT)
                                {
                                    break;
                                }
                            }
                        }

                        // Blank mode never fails here, even on an empty list.
                        if (!anyMatchFound)
                        {
                            if (binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT
                                || binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST
                                || binder.SelectionMode == ListItemSelectionMode.SELECT_SUBSTRING)
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.NoMatchFound);
                            }

                            if (binder.SelectionMode == ListItemSelectionMode.INDEX)
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.IndexOutOFRange);
                            }
                        }


                        if (binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST && firstMatchingItem != null)
                        {
                            try
                            {
                                if (!binder.AddToSelection)
                                    listView.SelectedItem = firstMatchingItem;
                                else
                                {
                                    firstMatchingItem.AddToSelection = binder.AddToSelection;
                                    firstMatchingItem.IsSelected = true;
                                }
                            }
                            catch
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.ErrorCannotSelect);
                            }
                        }
                    }
                    finally
                    {
                        foreach (var listItem in items)
                            listItem.Dispose();
                    }
                }

                else if (node is IGrid && !(node is ITable))
                {
                    IGrid grid = node as IGrid;
                    IGridRow firstMatchingItem = null;

                    bool anyMatchFound = false;
                    bool anySelected = false;
                    bool rowMatches;
                    int row;

                    int index = 0;
                    var rows = grid.Items.Select(sel => (IGridRow)sel).ToList();
                    try
                    {
                        foreach (var item in rows)
                        {
                            rowMatches = false;
                            // row keeps the zero-based position used to read cells, while index
                            // becomes the one-based position compared with rIndex.
                            row = index;
                            index++;

                            // set up add to selection
                            item.AddToSelection = binder.AddToSelection;

                            // check for a match

                            // Match on Row index. No need to look at the column values
                            if (binder.SelectionMode == ListItemSelectionMode.SELECT_BLANK || (binder.SelectionMode == ListItemSelectionMode.INDEX && (rIndex == index)))
                            {
                                rowMatches = true;
                            }
                            // Get the Text from all columns and match against regex pattern
                            else
                            {
                                // A row matches when any one of its columns matches the pattern,
                                // and the check stops at the first matching column.
                                for (int c = 0; c < grid.ColumnCount; c++)
                                {
                                    // The pattern is null in index mode, so a row whose position
                                    // does not equal rIndex is simply skipped.
                                    if (rPattern != null)
                                    {
                                        if (rPattern.IsMatch(grid.GetItemName(row, c)))
                                        {
                                            rowMatches = true;
                                            if (binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST)
                                            {
                                                // In first mode the match is deferred, as in the
                                                // list branch, and the first matching row wins.
                                                rowMatches = false;
                                                firstMatchingItem = firstMatchingItem ?? item;
                                                anyMatchFound = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            if (rowMatches)
                            {
                                anyMatchFound = true;

                                this.Muffle(() =>
                                {
                                    try
                                    {
                                        if (!binder.AddToSelection && !anySelected)
                                        {
                                            grid.SelectedItem = item;
                                            anySelected = true;
                                        }
                                        else
                                        {
                                            item.AddToSelection = true;
                                            item.IsSelected = true;
                                        }
                                    }
                                    catch
                                    {
                                        throw new ActivityException(ActiveAccessibilityError.CANCEL, R.ErrorCannotSelect);
                                    }
                                });

                                if (binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT)
                                {
                                    break;
                                }
                            }
                        }

                        if (!anyMatchFound)
                        {
                            if (binder.SelectionMode == ListItemSelectionMode.SELECT_EXACT
                                || binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST
                                || binder.SelectionMode == ListItemSelectionMode.SELECT_SUBSTRING)
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.NoMatchFound);
                            }

                            if (binder.SelectionMode == ListItemSelectionMode.INDEX)
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.IndexOutOFRange);
                            }
                        }


                        if (binder.SelectionMode == ListItemSelectionMode.SELECT_FIRST && firstMatchingItem != null)
                        {
                            try
                            {
                                if (!binder.AddToSelection)
                                    grid.SelectedItem = firstMatchingItem;
                                else
                                {
                                    firstMatchingItem.AddToSelection = binder.AddToSelection;
                                    firstMatchingItem.IsSelected = true;
                                }
                            }
                            catch
                            {
                                throw new ActivityException(ActiveAccessibilityError.CANCEL, R.ErrorCannotSelect);
                            }
                        }
                    }
                    finally
                    {
                        // Rows are disposed on every path, including when no match is found or a
                        // selection throws.
                        foreach (var gridRow in rows)
                            gridRow.Dispose();
                    }
                }
                else
                {
                    // it is not valid
                    throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotValid);
                }
            }
        }
        #endregion
    }
}
