using System.Diagnostics;

namespace TelsaLio
{
    /// <summary>
    /// Writes logged lines, each with its flag, to the trace listeners (the debugger's output by default).
    /// </summary>
    public class Logger
    {
        public static Logger Default { get; } = new Logger();

        public void Log(LoggerFlags flag, string message)
        {
            Trace.WriteLine(message, flag.ToString());
        }
    }
}
