/*
 * Selects the element matched by the binder, optionally only when a parsed expression is true.
 * ExecuteStep resolves the element, stops if the task is aborting, requires ISelectable and sets
 * IsSelected to true; any failure while setting it is reported as CannotSelect.
 */
using System.Runtime.InteropServices;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Binders.Interactivity;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Dissection.Activities.Interactivity;
using BelveNex.Plugins;
using BelveNex.Resources.Plugins.Dissection;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Interactivity
{
    /// <summary>
    /// Selects an Item.
    /// </summary>
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamSelectActivity))]
    public class BamSelectRuntime : BamInteractivityRuntime
    {
        /// <summary>
        ///Selects an item.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamSelectBinder)args.Binder;

            using (var node = GetMatchingObject(binder))
            {
                if (IsTaskAborting) throw new AmAbortException();

                var selectable = node as ISelectable;
                if (selectable == null) throw new ActivityException((int) ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotValid);
                Log(R.SelectingItem);
                try
                {   
                    if (binder.SelectType == SelectAction.IfTrue)
                    {
                        bool value;
                        // bool.TryParse accepts only "true" or "false", in any case and with
                        // surrounding whitespace. Null or any other text leaves value false, so
                        // the step returns without selecting and without an error.
                        bool.TryParse(binder.Expression, out value);
                        if (!value)
                        {
                            //don't run this activity, we're false
                            return;
                        }
                    }

                    selectable.IsSelected = true;
                }
                catch
                {
                    // The original exception is dropped, and callers see only the CannotSelect
                    // error.
                    throw new ActivityException((int) ActiveAccessibilityError.CannotSelect, R.ErrorCannotSelect);
                }
            }
        }
    }
}
