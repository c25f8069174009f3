// Stand-in for the host's plug-in SDK: the exceptions that a step raises to the host.
using System;
using System.Globalization;
using System.Linq;

namespace BelveNex.Plugins
{
    /// <summary>Base of every error that the host reports as a step failure.</summary>
    public class BelveNexException : Exception
    {
        public BelveNexException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace BelveNex.Plugins.Runtime
{
    /// <summary>A step failure with an error code; the message is a format string filled with the arguments.</summary>
    public class ActivityException : BelveNexException
    {
        public int ErrorCode { get; }

        public ActivityException(Enum code, string format, params object[] args)
            : this(Convert.ToInt32(code, CultureInfo.InvariantCulture), format, args) { }

        public ActivityException(int code, string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args),
                args?.OfType<Exception>().FirstOrDefault())
        {
            ErrorCode = code;
        }
    }

    /// <summary>Raised when the task is being aborted.</summary>
    public class AmAbortException : BelveNexException
    {
        public AmAbortException() : base("The task was aborted.") { }
    }

    public class SessionInUseException : BelveNexException
    {
        public SessionInUseException(string sessionName) : base($"The session '{sessionName}' is already in use.") { }
    }

    public class MissingRequiredParameterException : BelveNexException
    {
        public MissingRequiredParameterException(string parameter) : base($"The required parameter '{parameter}' is missing.") { }
    }
}
