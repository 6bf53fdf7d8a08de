/*
 * Describes one launchable entry: a website, app, live chat, feature or setting. It carries
 * install and launch targets per platform, links to teams, and an optional badge. The badge count
 * comes from a delegate that the caller assigns.
 */
using VellaZo.PhoneBook.Data.Models.Contacts;
using System;
using System.Collections.Generic;

namespace VellaZo.PhoneBook.Models.AppManagement
{
    public enum ApplicationType
    {
        Website,
        App,
        LiveChat,
        Feature,
        Setting
    }
    public class AppDetails
    {
        public long ID { get; set; }
        public string AppName { get; set; }
        public ApplicationType AppType { get; set; }
        public byte[] Icon { get; set; }
        public string InstallUrliOS { get; set; }
        public string LaunchUrliOS { get; set; }
        public string InstallUrlAndroid { get; set; }
        public string AndroidPackageName { get; set; }
        public string WebsiteURl { get; set; }
        public long? TeamId { get; set; }
        public string SelectedTeams { get; set; }
        public List<Team> T2Teams { get; set; }

        public string FeatureUri { get; set; }

        public bool HasBadge { get; set; }
        /// <summary>
        /// Gives 0 when HasBadge is false or when GetBadgeValue is unset. Otherwise the delegate
        /// runs on every read. For example, HasBadge true with a delegate that returns 3 gives 3.
        /// </summary>
        public int BadgeValue => HasBadge ? GetBadgeValue?.Invoke() ?? 0 : 0;
        public Func<int> GetBadgeValue { get; set; }
    }
}
