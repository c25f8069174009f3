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
    /// This is the runtime of the <see cref="BamCheckActivity"/>.  It is responsible for actually "running" the activity.
    /// </summary>
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamCheckActivity))]
    public class BamCheckRuntime : BamInteractivityRuntime
    {
        /// <summary>
        /// This method "runs" the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The abort check runs after the lookup because finding the object can take time, so a
            // stop request made meanwhile is honoured before anything is changed.
            var binder = (BamCheckBinder)args.Binder;

            using (var node = GetMatchingObject(binder))
            {
                if (IsTaskAborting) throw new AmAbortException();

                var checkable = node as ICheckable;
                if (checkable == null) throw new ActivityException((int) ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotValid);

                Log(R.PerformingAction);
                // Any failure inside this block, including one from reading the current state, is
                // reported as CannotCheck, and the original exception is dropped.
                try
                {
                    //The following check tests if the element is already in the desired state (checked) for each
                    //of the possible actions. If it is, then nothing is done so we don't accidentally toggle.
                    if (!((binder.CheckType != CheckAction.Check || checkable.IsChecked)
                        && (binder.CheckType != CheckAction.Uncheck || !checkable.IsChecked)
                        && (binder.CheckType != CheckAction.IfTrue || checkable.IsChecked)
                        && (binder.CheckType != CheckAction.IfFalse || !checkable.IsChecked))
                        || binder.CheckType == CheckAction.Toggle)
                    {
                        //the state has to change, so just invert the checkedness here
                        var check = !checkable.IsChecked;

                        // For IfTrue and IfFalse the expression is only parsed as a literal
                        // boolean. Text that fails to parse, or is null, leaves value false, and
                        // the step does nothing.
                        if (binder.CheckType == CheckAction.IfTrue || binder.CheckType == CheckAction.IfFalse)
                        {
                            //optionally evaluate an expression
                            bool value;
                            bool.TryParse(binder.Expression, out value);
                            if (!value)
                            {
                                //don't run this activity, we're false
                                return;
                            }
                        }

                        // List items are checked through selection, not IsChecked. AddToSelection
                        // is set first so that a multi-select list keeps its other selected items.
                        if (checkable is IListItem)
                        {
                            if (((IListItem)checkable).ListView != null && ((IListItem)checkable).ListView.CanMultipleSelect)
                                ((IListItem)checkable).AddToSelection = check;
                            ((IListItem)checkable).IsSelected = check;
                        }
                        else
                            checkable.IsChecked = check;
                    }
                }
                catch
                {
                    throw new ActivityException((int) ActiveAccessibilityError.CannotCheck, R.ErrorCannotCheck);
                }
            }
        }
    }
}
