// Stand-in for the host's plug-in SDK: a running task that runs steps through their runtimes.
using System;
using System.Collections.Generic;
using System.Linq;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Runtime
{
    /// <summary>
    /// A running task: its declared variables, datasets, sessions and log. It runs a step by making
    /// the runtime that the activity's <see cref="ActivityRuntimeAttribute"/> names.
    /// </summary>
    public class AmRuntime
    {
        public delegate void TaskExecutionEndedEventHandler();

        public event TaskExecutionEndedEventHandler OnTaskExecutionEnded;

        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();
        public Dictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>();
        public Dictionary<string, object> Sessions { get; } = new Dictionary<string, object>();
        public List<string> LogLines { get; } = new List<string>();

        /// <summary>Whether an error inside Muffle stops the step instead of being logged.</summary>
        public bool StopOnError { get; set; }
        public bool IsAborting { get; private set; }

        public void Abort() => IsAborting = true;

        public void DeclareVariable(string name, string value = "") => Variables[name] = value ?? "";

        internal void Write(LogType type, string text) => LogLines.Add($"{type}: {text}");

        /// <summary>
        /// Runs one step of the activity with its binder: a condition gives its outcome, a loop the
        /// number of its iterations (calling <paramref name="afterIteration"/> after each), a plain
        /// step null.
        /// </summary>
        public object RunStep(Type activity, GenericBinder binder, Action afterIteration = null)
        {
            var runtimeType = FindRuntime(activity);
            var runtime = (ActivityRuntime)Activator.CreateInstance(runtimeType);
            runtime.Runtime = this;
            binder.Context = runtime;
            return runtime.Run(binder, afterIteration);
        }

        /// <summary>The runtime class in the activity's assembly whose attribute executes it.</summary>
        public static Type FindRuntime(Type activity)
        {
            return activity.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract &&
                       t.GetCustomAttributes(typeof(ActivityRuntimeAttribute), false)
                           .Cast<ActivityRuntimeAttribute>().Any(a => a.Executes == activity))
                   ?? throw new InvalidOperationException($"No runtime executes {activity.FullName}.");
        }

        /// <summary>Ends the task: tells the runtimes that asked, and disposes the sessions left open.</summary>
        public void EndTask()
        {
            OnTaskExecutionEnded?.Invoke();
            foreach (var session in Sessions.Values.ToList())
                (session as IDisposable)?.Dispose();
            Sessions.Clear();
        }
    }
}
