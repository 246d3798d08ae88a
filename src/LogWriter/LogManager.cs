using System.Diagnostics;

namespace Velneto.RISr2.Lib.LogWriter
{
    /// <summary>
    /// Writes log lines to System.Diagnostics.Trace, with the level and category in front.
    /// </summary>
    public static class LogManager
    {
        public static void Info(string category, string message)
        {
            Trace.WriteLine(message, "Info " + category);
        }

        public static void Debug(string category, string message)
        {
            Trace.WriteLine(message, "Debug " + category);
        }

        public static void Error(string category, string message)
        {
            Trace.WriteLine(message, "Error " + category);
        }
    }
}
