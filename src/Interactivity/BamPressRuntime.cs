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
        Executes = typeof(BamPressActivity)
        )]
    public class BamPressRuntime : BamInteractivityRuntime
    {
        #region Overrides of ActivityRuntime

        /// <summary>
        /// Presses every pressable object among the matches and fails only if none of them is
        /// pressable.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamInteractivityBinder)args.Binder;

            bool validNodeFound = false;
            var nodes = this.GetMatchingObjects(binder);
            try
            {
                foreach (var node in nodes)
                {
                    if (this.IsTaskAborting) throw new AmAbortException();

                    if (!(node is IPressable target))
                        continue;

                    validNodeFound = true;
                    this.Log(R.PressingButton);

                    // For windows of this class, a real left click at the object's centre is sent
                    // instead of the accessibility press.
                    if (node.Window != null
                        && node.Window.Class != null
                        && node.Window.Class.Equals("SunAwtFrame", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        BoundingRect bounds = node.BoundingRectangle;
                        Legacy.SetCursorPos(bounds.CenterX, bounds.CenterY);
                        Legacy.PerformActionOnMouse(true, false, false, ClickType.Left);
                    }
                    else
                    {
                        target.Press();
                    }
                }
            }
            finally
            {
                // The matched nodes are released, as the single-match steps do.
                foreach (var node in nodes) node.Dispose();
            }

            if (!validNodeFound)
            {
                throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotValid);
            }

        }

        #endregion
    }
}
