// Stand-in for Xamarin.Insights, a crash-reporting service that can't be had here: it writes what
// would be reported to the debug log.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Xamarin
{
    public static class Insights
    {
        public enum Severity
        {
            Warning,
            Error,
            Critical
        }

        public static void Report(Exception exception, Severity severity = Severity.Warning)
        {
            Debug.WriteLine("Insights {0}: {1}", severity, exception);
        }

        public static void Identify(string uid, IDictionary<string, string> table)
        {
            Debug.WriteLine("Insights user {0}: {1}", uid, string.Join(", ", table));
        }
    }
}
