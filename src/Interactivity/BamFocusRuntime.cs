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
        Executes = typeof(BamFocusActivity)
        )]
    public class BamFocusRuntime : BamInteractivityRuntime
    {
        #region Overrides of ActivityRuntime

        /// <summary>
        /// Finds the matching object and gives it keyboard focus, failing if it is not a node.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamInteractivityBinder)args.Binder;

            using (var node = this.GetMatchingObject(binder))
            {
                // An abort raised during the search is checked before focus changes.
                if (this.IsTaskAborting) throw new AmAbortException();

                if (node == null)
                    throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotValid);

                this.Log(R.FocusingItem);
                node.Focus();
            }
        }

        #endregion
    }
}
