// Stand-in for the host's application log: writes to standard error.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("log error: " + exception.Message);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("log info: " + string.Format(format, args));
    }
}
