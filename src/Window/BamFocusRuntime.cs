using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using BelveNex.Accessibility;
using BelveNex.Plugins.Dissection.Activities.Window;
using BelveNex.Plugins.Dissection.Binders.Window;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Dissection;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.Window
{
    [ComVisible(false)]
    [ActivityRuntime(Executes = typeof(BamFocusActivity))]
    public class BamFocusRuntime : BamWindowRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (FocusBinder)args.Binder;

            Progress = 5;
            binder.ValidateVariables(this);
            Progress = 15;

            Log(R.FindingMatchingWindows);
            var hwnds = GetMatchingWindows(binder);
            if (hwnds.Count < 1)
                throw new ActivityException(ActiveAccessibilityError.ObjectNotFound, R.ErrorWindowNotFound);

            Progress = 65;

            Log(R.FocusingWindow);

            // Only the first matching window is focused, even when several match.
            if (!FocusWindow(hwnds[0]))
                throw new ActivityException(WindowError.CannotFocusWindow, R.ErrorCannotFocusWindow);

            Progress = 85;

            UpdateVariables(binder, hwnds[0]);
            CreateDataset(binder, hwnds);

            if (binder.PopulateJavaAppletDataset)
            {
                var appletnodes = new List<INode>();
                // This lookup uses the single-argument overload with no engine selection, unlike
                // the filtering in the base class.
                var window = Engine.FromWindowHandle(hwnds[0]);
                LoadJavaAppletNodes(appletnodes, window);

                var dataset = new DataSet("Index", "Handle", "Location");
                var index = 0;

                foreach (var child in appletnodes)
                {
                    if (child == null) continue;

                    // ObjectHandle and BoundingRectangle are read by reflection from the runtime
                    // node type, so a node type lacking either property throws here.
                    var handleProperty = child.GetType().GetProperty("ObjectHandle");
                    var locationProperty = child.GetType().GetProperty("BoundingRectangle");

                    dataset.Rows.Add(dataset.CreateRow(index, handleProperty.GetValue(child, null), locationProperty.GetValue(child, null)));
                    index++;
                }

                CreateDataset(binder.JavaAppletDataset, dataset);
            }
        }

        /// <summary>
        /// Depth-first walk collecting every descendant that matches the Java client-area rules; it
        /// checks for abort at each child.
        /// </summary>
        private void LoadJavaAppletNodes(List<INode> appletNodes, INode node)
        {
            foreach (var child in node.Children)
            {
                if (IsTaskAborting) throw new AmAbortException();

                // A node must satisfy both rules, Type ClientArea and Class SunAwtFrame, to be
                // added.
                if (child.Matches(GetMatchRules()))
                {
                    appletNodes.Add(child);
                }

                LoadJavaAppletNodes(appletNodes, child);
            }
        }

        public static IEnumerable<PropertyMatchRule> GetMatchRules()
        {
            yield return new PropertyMatchRule("Type", "ClientArea");
            yield return new PropertyMatchRule("Class", "SunAwtFrame");
        }
    }
}
