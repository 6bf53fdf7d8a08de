/*
 * Wraps one AppDetails record for binding: the constructor copies its fields into properties that
 * raise change notifications, substitutes an embedded default image when the icon is missing, and
 * for two feature URIs wires delegates and App.Instance event handlers. Badge, description and
 * new-item values are never stored. BadgeValue, Description and IsNew call the delegates on every
 * read, and the event handlers only announce that those computed properties should be read again.
 * DefaultIcon loads its bytes through GetEmbeddedResource and caches them.
 */
using VellaZo.PhoneBook.Models.AppManagement;
using VellaZo.PhoneBook.Data.Models.Contacts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace VellaZo.PhoneBook.ViewModels
{
    public class AppDetailViewModel : BaseViewModel
    {

        public AppDetailViewModel() : base()
        {
        }

        /// <summary>
        /// Copies each field of appDetail, so a null appDetail throws on the first read. Feature
        /// URIs other than the two handled below leave all three delegates null, so BadgeValue
        /// reads 0, Description reads empty and IsNew reads false.
        /// </summary>
        public AppDetailViewModel(AppDetails appDetail) : this()
        {
            this.ID = appDetail.ID;
            this.AppName = appDetail.AppName;
            this.AppType = appDetail.AppType;
            this.Icon = appDetail.Icon;
            this.InstallUrliOS = appDetail.InstallUrliOS;
            this.LaunchUrliOS = appDetail.LaunchUrliOS;
            this.InstallUrlAndroid = appDetail.InstallUrlAndroid;
            this.AndroidPackageName = appDetail.AndroidPackageName;
            this.WebsiteURl = appDetail.WebsiteURl;
            this.TeamId = appDetail.TeamId;
            this.SelectedTeams = appDetail.SelectedTeams;
            this.T2Teams = appDetail.T2Teams;
            this.FeatureUri = appDetail.FeatureUri;
            // Set to true in every case, even when the icon falls back to the default image below.
            this.HasIcon = true;

            // The check reads appDetail.Icon, and a null icon is replaced by DefaultIcon.
            // DefaultIcon is itself null when the embedded resource is missing, so Icon can still
            // end up null.
            if (appDetail.Icon == null)
            {
                this.Icon = DefaultIcon;
            }

            // Only this URI turns on HasBadge, which BadgeValue requires before it calls
            // GetBadgeValue.
            if (appDetail.FeatureUri == "fcgraham://alerts")
            {
                this.HasBadge = true;
                this.GetBadgeValue = () => { return App.Instance.UnreadAlertCount; };
                this.GetDescriptionValue = () => { return App.Instance.Alerts.LauncherAlertDesc; };
                // BadgeValue and Description have no setters, so these handlers raise their change
                // notifications whenever the application's count or text changes. That prompts
                // bindings to call the delegates again.
                App.Instance.UnreadAlertCountChanged += (a, c) => this.NotifyPropertyChanged(() => BadgeValue);
                App.Instance.Alerts.LauncherAlertDescChanged += (a, c) => this.NotifyPropertyChanged(() => Description);
            }
            else if (appDetail.FeatureUri == "fcgraham://news")
            {
                this.GetDescriptionValue = () => { return App.Instance.News.LauncherNewsDesc; };
                this.GetIsNewValue = () => { return App.Instance.News.IsLauncherNewsUnRead; };
                // IsNew has no event of its own here, so it is announced again only when the news
                // description event fires.
                App.Instance.News.LauncherNewsDescChanged += (a, c) =>
                {
                    this.NotifyPropertyChanged(() => Description);
                    this.NotifyPropertyChanged(() => IsNew);
                };
            }
        }

        private long _id;

        public long ID
        {
            get { return _id; }
            // Raises a notification on every assignment, even with an unchanged value, through
            // BaseViewModel's OnPropertyChanged. The properties that use SetProperty go through
            // the base library's helper instead.
            set { _id = value; OnPropertyChanged(nameof(ID)); }
        }

        private string _appName;

        public string AppName
        {
            get { return _appName; }
            set { _appName = value; OnPropertyChanged(nameof(AppName)); }
        }

        private ApplicationType _appType;

        public ApplicationType AppType
        {
            get { return _appType; }
            set { _appType = value; OnPropertyChanged(nameof(AppType)); }
        }

        private byte[] _icon;

        public byte[] Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged(nameof(Icon)); }
        }

        private string _iconName;

        /// <summary>
        /// The constructor sets neither IconName nor HasIconName.
        /// </summary>
        public string IconName
        {
            get { return _iconName; }
            set { _iconName = value; OnPropertyChanged(nameof(IconName)); }
        }

        private bool _hasIconName;
        public bool HasIconName
        {
            get { return _hasIconName; }
            set { SetProperty(ref _hasIconName, value, () => HasIconName); }
        }

        private bool _hasIcon;
        public bool HasIcon
        {
            get { return _hasIcon; }
            set { SetProperty(ref _hasIcon, value, () => HasIcon); }
        }

        private string _installUrliOS;

        public string InstallUrliOS
        {
            get { return _installUrliOS; }
            set { _installUrliOS = value; OnPropertyChanged(nameof(InstallUrliOS)); }
        }

        private string _launchUrliOS;

        public string LaunchUrliOS
        {
            get { return _launchUrliOS; }
            set { _launchUrliOS = value; OnPropertyChanged(nameof(LaunchUrliOS)); }
        }

        private string _installUrlAndroid;

        public string InstallUrlAndroid
        {
            get { return _installUrlAndroid; }
            set { _installUrlAndroid = value; OnPropertyChanged(nameof(InstallUrlAndroid)); }
        }

        private string _androidPackageName;

        public string AndroidPackageName
        {
            get { return _androidPackageName; }
            set { _androidPackageName = value; OnPropertyChanged(nameof(AndroidPackageName)); }
        }

        private string _websiteURl;

        public string WebsiteURl
        {
            get { return _websiteURl; }
            set { _websiteURl = value; OnPropertyChanged(nameof(WebsiteURl)); }
        }
        private long? _teamId;
        public long? TeamId
        {
            get { return _teamId; }
            set { SetProperty(ref _teamId, value, () => TeamId); }
        }

        private string _selectedTeams;
        public string SelectedTeams
        {
            get { return _selectedTeams; }
            set { SetProperty(ref _selectedTeams, value, () => SelectedTeams); }
        }

        private List<Team> _t2Teams;
        public List<Team> T2Teams
        {
            get { return _t2Teams; }
            set { SetProperty(ref _t2Teams, value, () => T2Teams); }
        }

        private string _featureUri;
        public string FeatureUri
        {
            get { return _featureUri; }
            set { SetProperty(ref _featureUri, value, () => FeatureUri); }
        }

        private bool _hasBadge;

        public bool HasBadge
        {
            get { return _hasBadge; }
            set { SetProperty(ref _hasBadge, value, () => HasBadge); }
        }

        /// <summary>
        /// Returns 0 unless HasBadge is true and a delegate is present. With the alerts wiring it
        /// returns App.Instance.UnreadAlertCount as read at that moment, so 3 unread alerts yields
        /// 3.
        /// </summary>
        public int BadgeValue
        {
            get
            {
                if (this.HasBadge && this.GetBadgeValue != null)
                {
                    return this.GetBadgeValue();
                }
                else { return 0; }
            }
        }

        /// <summary>
        /// The constructor sets these for the alerts and news URIs. A caller can replace them, but
        /// only the constructor's handlers raise notifications for the values they feed.
        /// </summary>
        public Func<int> GetBadgeValue { get; set; }
        public Func<string> GetDescriptionValue { get; set; }

        public string Description
        {
            get
            {
                return GetDescriptionValue != null ? GetDescriptionValue() : String.Empty;
            }
        }

        public Func<bool> GetIsNewValue { get; set; }

        public bool IsNew
        {
            get
            {
                return GetIsNewValue != null ? GetIsNewValue() : false;
            }
        }

        private byte[] _defaultIcon;
        /// <summary>
        /// Loaded on first read and cached. When the resource is missing, _defaultIcon stays null,
        /// so each later read tries the lookup again.
        /// </summary>
        public byte[] DefaultIcon
        {
            get
            {
                if (_defaultIcon == null)
                {
                    _defaultIcon = GetEmbeddedResource("defaulticon.png");
                }

                return _defaultIcon;
            }
        }

        /// <summary>
        /// Reads a resource embedded in the assembly of this object's runtime type, adding the
        /// "VellaZo.PhoneBook.Resources." prefix. For example, "defaulticon.png" is looked up as
        /// "VellaZo.PhoneBook.Resources.defaulticon.png". Returns null when no resource has that
        /// name.
        /// </summary>
        public byte[] GetEmbeddedResource(string resourceName)
        {
            byte[] data = null;

            // The lookup uses the assembly of the runtime type, so a subclass declared in a
            // different assembly searches that assembly instead.
            using (Stream stream = this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream(String.Format("VellaZo.PhoneBook.Resources.{0}", resourceName)))
            {
                if (stream != null)
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, (int)stream.Length);
                }
            }

            return data;
        }
    }
}
