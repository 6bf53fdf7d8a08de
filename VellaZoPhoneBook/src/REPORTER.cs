using System;
using Xamarin;

namespace VellaZo.PhoneBook
{
    /// <summary>
    /// Reports handled exceptions to Insights.
    /// </summary>
    public static class REPORTER
    {
        public static void Report(Exception ex, Insights.Severity severity = Insights.Severity.Error)
        {
            Insights.Report(ex, severity);
        }
    }
}
