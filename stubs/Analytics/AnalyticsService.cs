// Stand-in for the app's analytics service, which can't be had here: it writes each event and page
// view to the debug log. Compiled into the Android head, which registers it.
using System.Diagnostics;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Droid
{
    public class AnalyticsService : IAnalyticsService
    {
        public void TrackEvent(string category, string action, string label)
        {
            Debug.WriteLine("Analytics event: {0} / {1} / {2}", category, action, label);
        }

        public void TrackPage(string pageName)
        {
            Debug.WriteLine("Analytics page: {0}", pageName);
        }
    }
}
