using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using VellaZo.PhoneBook.Data.Models.Settings;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace VellaZo.PhoneBook.ViewModels
{
    /// <summary>
    /// The user's settings: which downloads may use mobile data, which contact group shows first,
    /// and changing the PIN. Each change is saved on the device and sent, or queued while offline.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// The contact list's groups, named as the search results group them.
        /// </summary>
        private static readonly List<string> Groups = new List<string> { "Employees", "Teams (T3)" };

        public SettingsViewModel()
        {
            ChangePinCommand = new Command(async () => await ChangePin());
        }

        public bool DownloadContactsUsingMobileData
        {
            get { return GetFlag(SettingsKeys.DownloadContactsUsingMobileData); }
            set { Save(SettingsKeys.DownloadContactsUsingMobileData, value); }
        }

        public bool DownloadNewsUsingMobileData
        {
            get { return GetFlag(SettingsKeys.DownloadNewsUsingMobileData); }
            set { Save(SettingsKeys.DownloadNewsUsingMobileData, value); }
        }

        public bool DownloadAlertsUsingMobileData
        {
            get { return GetFlag(SettingsKeys.DownloadAlertsUsingMobileData); }
            set { Save(SettingsKeys.DownloadAlertsUsingMobileData, value); }
        }

        public List<string> ContactGroups
        {
            get { return Groups; }
        }

        /// <summary>
        /// The index in ContactGroups of the group shown first; the other follows it.
        /// </summary>
        public int SelectedPriorityIndex
        {
            get
            {
                int index;
                int.TryParse(App.Instance.Svc.GetSetting(SettingsKeys.SelectedPriorityIndex, "0"), out index);
                return index;
            }
            set
            {
                if (value < 0 || value == SelectedPriorityIndex)
                    return;
                Save(SettingsKeys.SelectedPriorityIndex, value);
                Save(SettingsKeys.ContactGroup0, Groups[value]);
                Save(SettingsKeys.ContactGroup1, Groups[1 - value]);
            }
        }

        public ICommand ChangePinCommand { get; private set; }

        /// <summary>
        /// The PIN pages take the whole screen, so the page shown before comes back afterwards.
        /// </summary>
        private async Task ChangePin()
        {
            var shown = Authenticator.CurrentPage;
            await Authenticator.Shared.WaitForUpdatePin();
            Authenticator.CurrentPage = shown;
        }

        /// <summary>
        /// A missing setting reads as true, as the network rules read it.
        /// </summary>
        private static bool GetFlag(string key)
        {
            bool value;
            bool.TryParse(App.Instance.Svc.GetSetting(key, "True"), out value);
            return value;
        }

        private void Save(string key, object value)
        {
            App.Instance.Svc.SaveSetting(key, value.ToString()).Ignore();
            NotifyPropertyChanged(key);
        }
    }
}
