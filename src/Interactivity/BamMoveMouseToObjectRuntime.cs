namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    using System.Runtime.InteropServices;

    using Accessibility;
    using Binders.Interactivity;
    using Dissection.Activities.Interactivity;
    using Plugins;
    using BelveNex.Resources.Plugins.Dissection;
    using BelveNex.Plugins.Runtime;

    [ComVisible(false)]
    [ActivityRuntime(
        Executes = typeof(BamMoveMouseToObjectActivity)
        )]
    public class BamMoveMouseToObjectRuntime : BamInteractivityRuntime
    {
        #region Overrides of ActivityRuntime

        /// <summary>
        /// Moves the cursor to the centre of the matching object, after bringing its window to the
        /// front.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamMoveMouseToObjectBinder)args.Binder;

            using (var node = this.GetMatchingObject(binder))
            {
                if (this.IsTaskAborting) throw new AmAbortException();

                // make sure the window is in focus
                this.FocusWindow(node.Window.Handle);

                // scroll into view
                if (binder.ScrollIntoView)
                {
                    // Scrolling happens only when the object reports itself not visible, so the
                    // view does not jump for objects already shown.
                    if (!node.IsVisible)
                        node.ScrollIntoView();
                }

                this.Log(R.RepositioningCursor);

                // The centre is read after any scroll, so it uses the object's new position.
                BoundingRect rect = node.BoundingRectangle;
                Legacy.SetCursorPos(rect.CenterX, rect.CenterY);
            }
        }

        #endregion
    }
}
