namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    using System;
    using System.Runtime.InteropServices;

    using Accessibility;
    using Binders.Interactivity;
    using Dissection.Activities.Interactivity;
    using Plugins;
    using BelveNex.Resources.Plugins.Dissection;
    using BelveNex.Plugins.Runtime;
    using Types;

    [ComVisible(false)]
    [ActivityRuntime(
        Executes = typeof(BamGetSelectedTreeItemActivity)
        )]
    public class BamGetSelectedTreeItemRuntime : BamInteractivityRuntime
    {
        #region Overrides of ActivityRuntime

        /// <summary>
        /// Reads the selected item of a matching tree view into an optional text variable, an
        /// optional indent variable and an optional one-row dataset.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamGetSelectedTreeItemBinder)args.Binder;

            if (!string.IsNullOrEmpty(binder.ResultVariable))
                this.ValidateVariable(binder.ResultVariable);

            // Stays null unless the indent option is on, and that null later decides whether the
            // indent variable is written.
            string indentVariable = null;
            if (binder.SetIndentVariable)
            {
                indentVariable = binder.IndentVariable;
                this.ValidateVariable(indentVariable);
            }

            string resultString;

            int selectedIndex = -1;
            int parentItemIndex = -1;
            string parentItemName = null;
            int indentLevel;
            bool expanded;

            // get the object
            using (var node = this.GetMatchingObject(binder))
            {
                // The window and object search can take a while, so an abort requested meanwhile
                // is honoured before the tree is touched.
                if (this.IsTaskAborting) throw new AmAbortException();

                // make sure it is a valid tree view object
                var treeView = node as ITreeView;
                if (treeView == null)
                    throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotValid);

                // get the selected item
                var selectedItem = treeView.SelectedItem;
                if (selectedItem == null)
                    throw new ActivityException(ActiveAccessibilityError.OBJECT_SELECT_NONE, R.ErrorNoneSelected);

                // Every value is copied out while the node is still open, because variables and
                // the dataset are written only after it is disposed.
                indentLevel = selectedItem.IndentLevel;
                selectedIndex = selectedItem.Index;
                resultString = selectedItem.Text;
                expanded = selectedItem.IsExpanded;

                // get the parent item
                using (var parentItem = selectedItem.ParentItem)
                {
                    // A root item has no parent, so the parent name stays null and the parent
                    // index stays -1.
                    if (parentItem != null)
                    {
                        parentItemIndex = parentItem.Index;
                        parentItemName = parentItem.Text;
                    }
                }
            }

            if (!string.IsNullOrEmpty(binder.ResultVariable))
                this.UpdateVariable(binder.ResultVariable, resultString);

            if (indentVariable != null)
                this.UpdateVariable(indentVariable, indentLevel);

            if (!string.IsNullOrEmpty(binder.ResultDataset))
            {
                var table = new DataSet(
                    new[]
                    {
                        "Level",
                        "Text",
                        "Index",
                        "ParentText",
                        "ParentIndex",
                        "IsExpanded"
                    });

                // Indexes are stored one-based, so a root item's missing parent shows as 0 and the
                // first child shows as 1.
                table.Rows.Add(
                    table.CreateRow(
                        new object[]
                        {
                            indentLevel,
                            resultString,
                            selectedIndex + 1,
                            parentItemName,
                            parentItemIndex + 1,
                            expanded == true ? "YES" : "NO"
                        }));

                this.CreateDataset(binder.ResultDataset, table);
            }
        }

        #endregion
    }
}
