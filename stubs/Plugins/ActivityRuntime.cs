// Stand-in for the host's plug-in SDK: the base classes of step runtimes and what the host hands them.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Runtime
{
    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>Names the activity whose steps a runtime class runs.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    public class RuntimeEventArgs : EventArgs
    {
        public GenericBinder Binder { get; }
        public RuntimeEventArgs(GenericBinder binder) { Binder = binder; }
    }

    public class ExecuteArgs : RuntimeEventArgs
    {
        public ExecuteArgs(GenericBinder binder) : base(binder) { }
    }

    public class EvaluateArgs : RuntimeEventArgs
    {
        public EvaluateArgs(GenericBinder binder) : base(binder) { }
    }

    public class LoopArgs : RuntimeEventArgs
    {
        /// <summary>The loop's own state, set by Reset and handed to every later call.</summary>
        public object LoopParameter { get; set; }
        public LoopArgs(GenericBinder binder) : base(binder) { }
    }

    public class LoopState
    {
        public GenericBinder Binder { get; }
        public object LoopParameter { get; }
        public LoopState(GenericBinder binder, object loopParameter) { Binder = binder; LoopParameter = loopParameter; }
    }

    /// <summary>What a running step offers to the code that works for it.</summary>
    public interface IRuntimeContext
    {
        AmRuntime Runtime { get; }
        int Progress { get; set; }
        bool IsTaskAborting { get; }
        void Log(string format, params object[] args);
        void Log(LogType type, string text);
        void UpdateVariable(string name, object value);
        void ValidateVariable(string name);
        void CreateDataset(string name, DataSet dataset);
        string ExpandBelveNexString(string text);
        Regex GetRegexFromExpression(string expression);
        bool EvaluateIfExpression(string expression);
        void Muffle(Action action);
        void PumpMessages();
        void AddSession(string name, object value, bool replace);
        bool ContainsSession(string name);
        object GetSession(string name);
        void RemoveSession(string name);
    }

    /// <summary>Base of a step's runtime: the host makes one for each step and calls <see cref="ExecuteStep"/>.</summary>
    public abstract class ActivityRuntime : IRuntimeContext
    {
        public AmRuntime Runtime { get; internal set; }
        public int Progress { get; set; }
        public bool IsTaskAborting => Runtime.IsAborting;

        protected virtual void ExecuteStep(ExecuteArgs args) { }

        /// <summary>Runs the step; a condition gives its outcome, a loop the number of its iterations.</summary>
        internal virtual object Run(GenericBinder binder, Action afterIteration)
        {
            ExecuteStep(new ExecuteArgs(binder));
            return null;
        }

        public void Log(string format, params object[] args)
        {
            Runtime.Write(LogType.Info, args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Log(LogType type, string text) => Runtime.Write(type, text);

        public void UpdateVariable(string name, object value)
        {
            ValidateVariable(name);
            Runtime.Variables[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void ValidateVariable(string name)
        {
            if (string.IsNullOrEmpty(name) || !Runtime.Variables.ContainsKey(name))
                throw new ActivityException(1, $"The variable '{name}' is not declared in the task.");
        }

        public void CreateDataset(string name, DataSet dataset) => Runtime.Datasets[name] = dataset;

        /// <summary>Replaces each %name% of a declared variable with its value.</summary>
        public string ExpandBelveNexString(string text)
        {
            if (text == null) return null;
            return Regex.Replace(text, "%([^%]+)%",
                m => Runtime.Variables.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
        }

        /// <summary>An anchored, case-insensitive pattern with * and ? as wildcards; empty text gives null.</summary>
        public Regex GetRegexFromExpression(string expression) => BelveNex.Accessibility.Wildcard.ToRegex(ExpandBelveNexString(expression));

        public bool EvaluateIfExpression(string expression)
        {
            var text = ExpandBelveNexString(expression)?.Trim();
            if (bool.TryParse(text, out var value)) return value;
            throw new ActivityException(2, $"The expression '{text}' is not a boolean.");
        }

        /// <summary>Runs the action; an error is logged as a warning unless the task stops on errors.</summary>
        public void Muffle(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (Runtime.StopOnError) throw;
                Log(LogType.Warning, ex.Message);
            }
        }

        public void PumpMessages() => Application.DoEvents();

        public void AddSession(string name, object value, bool replace)
        {
            if (Runtime.Sessions.ContainsKey(name) && !replace)
                throw new SessionInUseException(name);
            Runtime.Sessions[name] = value;
        }

        public bool ContainsSession(string name) => name != null && Runtime.Sessions.ContainsKey(name);

        public object GetSession(string name)
        {
            if (name == null || !Runtime.Sessions.TryGetValue(name, out var value))
                throw new ActivityException(3, $"There is no session named '{name}'.");
            return value;
        }

        public void RemoveSession(string name)
        {
            if (name != null && Runtime.Sessions.TryGetValue(name, out var value))
            {
                Runtime.Sessions.Remove(name);
                (value as IDisposable)?.Dispose();
            }
        }
    }

    /// <summary>Base of a condition's runtime: the host calls <see cref="Evaluate"/>.</summary>
    public abstract class ConditionalActivityRuntime : ActivityRuntime
    {
        protected abstract bool Evaluate(EvaluateArgs args);

        internal override object Run(GenericBinder binder, Action afterIteration) => Evaluate(new EvaluateArgs(binder));
    }

    /// <summary>Base of a loop's runtime: Reset, then MoveNext and ExecuteIteration until MoveNext is false, then CleanUp.</summary>
    public abstract class LoopingActivityRuntime : ActivityRuntime
    {
        protected abstract void Reset(LoopArgs args);
        protected abstract bool MoveNext(LoopState state);
        protected abstract void ExecuteIteration(LoopState state);
        protected virtual void CleanUp(LoopState state) { }

        internal override object Run(GenericBinder binder, Action afterIteration)
        {
            var args = new LoopArgs(binder);
            Reset(args);
            var state = new LoopState(binder, args.LoopParameter);
            var iterations = 0;
            try
            {
                while (MoveNext(state))
                {
                    ExecuteIteration(state);
                    iterations++;
                    afterIteration?.Invoke();
                }
            }
            finally
            {
                CleanUp(state);
            }
            return iterations;
        }
    }
}
