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
    using Text;

    [ComVisible(false)]
    [ActivityRuntime(
        Executes = typeof(BamGetTextActivity)
        )]
    public class BamGetTextRuntime : BamInteractivityRuntime
    {
        private const string PName = "Name";
        private const string PValue = "Value";
        private const string PText = "Text";

        #region Overrides of ActivityRuntime

        /// <summary>
        /// Puts an element's name or value into a variable, choosing by the text-property setting.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (BamGetTextBinder)args.Binder;

            // get the variable to update
            string resultVariable = binder.ResultVar;

            // validate the variables
            this.ValidateVariable(resultVariable);

            using (var node = this.GetMatchingObject(binder))
            {
                if (this.IsTaskAborting) throw new AmAbortException();

                this.Log(R.GettingText);

                // The object must expose readable text even when its properties supply the result.
                if (!(node is IReadOnlyText target))
                    throw new ActivityException(ActiveAccessibilityError.INVALID_OBJECT, R.ErrorObjectNotValid);

                string name = string.Empty;
                string value = string.Empty;
                string result = string.Empty;

                // Property names are compared ignoring case, and if a name repeats, its last value
                // wins.
                foreach (var prop in node.Properties)
                {
                    if (prop.Name.Equals(PValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = prop.Value;
                    }

                    if (prop.Name.Equals(PName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        name = prop.Value;
                    }
                }

                // The element's own text stands in only when no non-empty Value property was
                // found.
                if(string.IsNullOrEmpty(value))
                {
                    value = target.Text;
                }

                // Auto mode prefers the name and uses the value only when the name is empty.
                if (binder.TextProperty == TextProperty.AUTO)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        result = name;
                    }
                    else
                    {
                        result = value;
                    }
                }
                else if (binder.TextProperty == TextProperty.ELEMENT_NAME)
                {
                    result = name;
                }
                else if (binder.TextProperty == TextProperty.ELEMENT_VALUE)
                {
                    result = value;
                }


                this.UpdateVariable(resultVariable, result);
            }
        }

        #endregion
    }
}
