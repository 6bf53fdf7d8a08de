namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Usage analytics: events by category and action, and pages viewed.
    /// </summary>
    public interface IAnalyticsService
    {
        void TrackEvent(string category, string action, string label);

        void TrackPage(string pageName);
    }
}
