/*
 * Runs a loop over the items of a tree view found through accessibility, one item per iteration.
 * Reset locates the first visible matching node and requires it to be a tree view. FlattenItems
 * then walks it depth first into a list of CachedTreeItem snapshots, filtered by the include and
 * exclude patterns and an optional indent level, and Reset may sort them by text. MoveNext and
 * ExecuteIteration share the StateData index to publish each item's text, its optional level and a
 * one-row dataset. CleanUp disposes the tree items that the snapshots hold.
 */
using BelveNex.Accessibility;
using BelveNex.Plugins;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using BelveNex.Plugins.Dissection.Runtime.Utility;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Utilities.WinApi.ActiveAccessibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamLoopTreeActivity))]
    public class BamLoopTreeRuntime : LoopingActivityRuntime
    {
        /// <summary>
        /// Loop state: Index starts at -1, and Items holds the flattened, filtered items in loop
        /// order.
        /// </summary>
        private class StateData
        {
            public int Index;
            public List<CachedTreeItem> Items;
        }

        /// <summary>
        /// Copies an item's text, level, index and parent details at construction, so they stay
        /// readable after sorting and after the tree node is disposed; only IsExpanded is read live
        /// from the wrapped item. Owns the wrapped ITreeItem and disposes it.
        /// </summary>
        public class CachedTreeItem : IDisposable
        {
            public string Text { get; set; }
            public int IndentLevel { get; set; }
            public int Index { get; set; }
            public string ParentItemText { get; set; }
            public int ParentItemIndex { get; set; }

            /// <summary>
            /// Queried on each read, so it gives the item's expansion at that moment, as YES or NO.
            /// </summary>
            public string IsExpanded { get { return _treeItem.IsExpanded ? "YES" : "NO"; } }

            private ITreeItem _treeItem;

            public CachedTreeItem(ITreeItem item)
            {
                this.Text = item.Text;
                this.IndentLevel = item.IndentLevel;
                this.Index = item.Index;

                this.ParentItemText = item.ParentItem?.Text;
                // An item with no parent records null parent text and -1 as its parent index.
                this.ParentItemIndex = item.ParentItem == null ? -1 : item.ParentItem.Index;

                _treeItem = item;
            }

            public void Dispose()
            {
                _treeItem.Dispose();
            }
        }


        #region Private/Internal Methods

        /// <summary>
        /// Walks the children of node depth first, parent before children, appending accepted items
        /// to flatList. Example with neededLevel 2: items at lower levels are descended into but
        /// not added, and items at level 2 are added but not descended into, so deeper items are
        /// never visited. With neededLevel null, every item is visited and only the patterns
        /// filter.
        /// </summary>
        private void FlattenItems(ISelectableContainer node, List<CachedTreeItem> flatList, Regex include, Regex exclude, int? neededLevel)
        {
            // For a tree view this starts as its selected item; if none is selected, or the node
            // is a tree item, the first child tree item is taken.
            ITreeItem activeItem = null;

            if (node is ITreeView)
                activeItem = ((ITreeView)node).SelectedItem;

            foreach (ISelectable item in node.Items)
            {
                if (item is ITreeItem)
                {
                    if (activeItem == null)
                        activeItem = item as ITreeItem;

                    // Filter item to see if it matches the parameters
                    bool shouldAddItem = true;
                    // A null Text is matched as an empty string; an item must match include when
                    // it is set and must not match exclude when it is set.
                    if (include != null && !include.IsMatch((item as ITreeItem).Text ?? String.Empty))
                        shouldAddItem = false;

                    if (shouldAddItem && exclude != null && exclude.IsMatch((item as ITreeItem).Text ?? String.Empty))
                        shouldAddItem = false;

                    if (shouldAddItem && neededLevel != null && neededLevel != (item as ITreeItem).IndentLevel)
                        shouldAddItem = false;

                    if (shouldAddItem)
                    {
                        // Accepted items are wrapped rather than disposed, and the wrapper owns
                        // them until CleanUp.
                        flatList.Add(new CachedTreeItem(item as ITreeItem));
                    }

                    // Recurse
                    if (neededLevel == null || neededLevel > (item as ITreeItem).IndentLevel)
                        FlattenItems(item as ITreeItem, flatList, include, exclude, neededLevel);

                    // A rejected item is released once walked, unless the selection goes back to it.
                    if (!shouldAddItem && !(node is ITreeView && item == activeItem))
                        item.Dispose();
                }
            }

            // Runs only after every child of this node has been walked and filtered.
            if (node is ITreeView && activeItem != null)
            {
                ((ITreeView)node).SelectedItem = activeItem;
            }
            else if (node is ITreeItem)
            {
                ((ITreeItem)node).RestoreExpansionState();
            }
        }

        /// <summary>
        /// Maps the binder's engine choice to the accessibility library's value; any value not
        /// listed falls back to AccessibilityEngine.Default.
        /// </summary>
        protected AccessibilityEngine GetAccessibilityEngine(BamLoopTreeBinder.AccessibilityEngine engine)
        {
            switch (engine)
            {
                case BamLoopTreeBinder.AccessibilityEngine.Any:
                    return AccessibilityEngine.Any;
                case BamLoopTreeBinder.AccessibilityEngine.Java:
                    return AccessibilityEngine.Java;
                case BamLoopTreeBinder.AccessibilityEngine.Browser:
                    return AccessibilityEngine.Browser;
                case BamLoopTreeBinder.AccessibilityEngine.Pdf:
                    return AccessibilityEngine.Pdf;
                case BamLoopTreeBinder.AccessibilityEngine.OpenOffice:
                    return AccessibilityEngine.OpenOffice;
            }
            return AccessibilityEngine.Default;
        }

        /// <summary>
        /// Performs the same window and node search as the list loop, but the node must be a tree
        /// view. Sorting happens outside the node's using block, which works because each
        /// CachedTreeItem has already copied its Text.
        /// </summary>
        protected override void Reset(LoopArgs args)
        {
            var binder = (BamLoopTreeBinder)args.Binder;
            ValidateVariable(binder.ResultVariable);

            // The level variable is optional and is validated only when the binder marks it as
            // set.
            if (binder.IsItemLevelVariableSet)
                ValidateVariable(binder.ItemLevelVariable);

            Regex include = binder.RIncludePattern;
            Regex exclude = binder.RExcludePattern;
            // Null means items of every level are collected.
            int? requiredLevel = binder.RItemLevel;

            // Find
            Progress = 5;
            Log(R.FindingMatchingWindows);
            Progress = 15;

            // We have to pump messages while initializing the engine
            Engine.Initialize();
            System.Windows.Forms.Application.DoEvents();

            IList<IntPtr> windowHandles = Engine.FindWindows(binder.RWindowTitleSpec, binder.RWindowClassSpec, binder.RWindowHandleSpec);
            if (windowHandles.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Log(R.FindingMatchingObjects);
            Progress = 35;

            INode rootNode = null;
            foreach (IntPtr hWnd in windowHandles)
            {
                using (IWindow window = Engine.FromWindowHandle(GetAccessibilityEngine(binder.Engine), hWnd))
                {
                    if (window == null)
                    {
                        continue;
                    }

                    IEnumerable<INode> nodes = window.Find(
                        binder.RGetMatchRules(),
                        node => !IsTaskAborting,
                        true);

                    IEnumerable<INode> vNodes = nodes.Where(tempNode => tempNode.IsVisible);

                    rootNode = vNodes.FirstOrDefault();

                    if (rootNode != null)
                    {
                        break; // foreach window
                    }
                }
            }

            if (rootNode == null)
                throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotFound);

            // Extract
            Progress = 95;

            // Stays empty when nothing passes the filters; MoveNext then returns false on its
            // first call.
            List<CachedTreeItem> items = new List<CachedTreeItem>();

            // We can reuse the using from Find, but it complains of accessing a disposed window
            using (rootNode)
            {
                var tree = rootNode as ITreeView;
                if (tree == null)
                {
                    rootNode.Dispose();
                    throw new ActivityException(ActiveAccessibilityError.ElementNotFound, R.ErrorObjectNotValid);
                }

                if (IsTaskAborting) throw new AmAbortException();

                FlattenItems(tree, items, include, exclude, requiredLevel);
            }

            if (binder.Sorting != LoopSort.NotSorted)
            {
                Log(R.SortingItems);
                Progress = 65;

                // Sorting replaces the depth-first order, while Index and ParentItemIndex still
                // give tree positions, not loop positions. Any setting other than Forward negates
                // String.Compare, which gives descending text order.
                items.Sort((left, right) =>
                {
                    int ret = String.Compare(left.Text, right.Text);
                    return binder.Sorting == LoopSort.Forward ? ret : -ret;
                });
            }

            args.LoopParameter = new StateData() { Index = -1, Items = items };
        }

        protected override bool MoveNext(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            // Pre-increments from -1, so the first call checks index 0.
            return ++s.Index < s.Items.Count;
        }

        protected override void ExecuteIteration(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            var binder = (BamLoopTreeBinder)state.Binder;

            var item = s.Items[s.Index];

            UpdateVariable(binder.ResultVariable, item.Text);

            // The level variable receives IndentLevel as a number.
            if (binder.IsItemLevelVariableSet)
                UpdateVariable(binder.ItemLevelVariable, item.IndentLevel);

            if (binder.PopulateDataset)
            {
                // One row per iteration with six fixed columns; IsExpanded is read from the live
                // item at this point.
                DataSet dataSet = new DataSet(new[] { "Level", "Text", "Index", "ParentText", "ParentIndex", "IsExpanded" });
                dataSet.AddRow(item.IndentLevel, item.Text, item.Index, item.ParentItemText, item.ParentItemIndex, item.IsExpanded);

                CreateDataset(binder.ResultDataset, dataSet);
            }
        }


        protected override void CleanUp(LoopState state)
        {
            var s = (StateData)state.LoopParameter;
            // Disposing each snapshot disposes the tree item it wraps.
            foreach (var item in s.Items) item.Dispose();
        }

        #endregion
    }
}
