/*
 * Writes text into the matched element and, if that fails, falls back to choosing a matching combo
 * box item. ExecuteStep resolves the element, applies the binder's IsInnerText setting to it,
 * requires IEditableText, optionally focuses its window and then assigns the text. If the
 * assignment throws, the step searches the element's combo box items instead and succeeds when one
 * matches.
 */
using System;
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
    /// This is the runtime of the <see cref="BamSetTextActivity"/>.  It is responsible for actually "running" the activity.
    /// </summary>
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamSetTextActivity))]
    public class BamSetTextRuntime : BamInteractivityRuntime
    {
        /// <summary>
        /// This method "runs" the activity.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamSetTextBinder)args.Binder;
            var text = binder.RText;
            using (var node = GetMatchingObject(binder))
            {
                if (IsTaskAborting) throw new AmAbortException();

                // This runs before the IEditableText check, so it is applied even when the step
                // then fails with ObjectNotValid.
                node.SetInnerText(binder.IsInnerText);

                var editable = node as IEditableText;
                if (editable == null) throw new ActivityException((int) ActiveAccessibilityError.ObjectNotValid, R.ErrorObjectNotValid);

                if (binder.IsFocusEnabled)
                    FocusWindow(node.Window.Handle);

                Log(R.SettingText);
                try
                {
                    editable.Text = text;
                }
                catch
                {
                    //check if combo
                    try
                    {
                        var cbo = node as IComboBox;
                        if (cbo != null)
                        {
                            foreach (var item in cbo.Items)
                            {
                                // The comparison uses the invariant culture and ignores case, so
                                // "yes" matches an item "YES". The first matching item is
                                // selected, and the step returns successfully.
                                if (item.Text.Equals(text, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    item.IsSelected = true; //hax
                                    //we found a match, we're OK
                                    return;
                                }
                            }
                        }
                    }
                    catch { }

                    // Errors in the combo box fallback are swallowed. If the element is not a
                    // combo box or no item matched, this error replaces the original one.
                    throw new ActivityException((int) ActiveAccessibilityError.CannotSetState, R.ErrorCannotSetValue);
                }
            }
        }
    }
}
