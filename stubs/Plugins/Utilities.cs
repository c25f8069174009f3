// Stand-in for the host's plug-in SDK: polling with a time limit, and running work on its own thread.
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Utilities
{
    /// <summary>Calls a function every <see cref="Delay"/> until it gives a non-default value or <see cref="Timeout"/> passes.</summary>
    public class TimeConstrainedRepeater
    {
        public TimeSpan Delay { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        public TimeConstrainedRepeater(TimeSpan delay)
        {
            Delay = delay;
        }

        /// <summary>Gives the first non-default result, or the default one when the time is up.</summary>
        public T DoWhile<T>(Func<T> function)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var result = function();
                if (!Equals(result, default(T)) || watch.Elapsed >= Timeout)
                    return result;
                Thread.Sleep(Delay);
            }
        }
    }
}

namespace BelveNex.Plugins.Runtime
{
    public static class ThreadExecution
    {
        /// <summary>Runs the action on its own STA thread, keeps the step responsive while waiting, and rethrows its error.</summary>
        public static void Execute(Action action, IRuntimeContext runtime)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            while (!thread.Join(50))
                runtime?.PumpMessages();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
