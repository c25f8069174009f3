using System;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.WinApi.NativeMethods;
using Xunit;

// The stand-in desktop is one for the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelveNex.Plugins.Dissection.Tests
{
    /// <summary>Runs steps as the host does: a task with declared variables, on a desktop given as XML.</summary>
    internal static class TestTask
    {
        public static AmRuntime Start(string desktopXml, params string[] variables)
        {
            Desktop.Current = Desktop.Parse(desktopXml);
            var runtime = new AmRuntime();
            foreach (var name in variables)
                runtime.DeclareVariable(name);
            return runtime;
        }

        public static object Run<TActivity>(this AmRuntime runtime, GenericBinder binder, Action afterIteration = null)
            => runtime.RunStep(typeof(TActivity), binder, afterIteration);

        public static DesktopWindow Window(string title)
        {
            Desktop.Current.Update(true);
            foreach (var window in Desktop.Current.AllWindows)
                if (window.Title == title) return window;
            return null;
        }
    }
}
