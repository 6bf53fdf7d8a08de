/*
 * Constant key names for settings entries. Most keys equal their own identifier through nameof.
 * The two contact-group keys use separate hyphenated text.
 */
namespace VellaZo.PhoneBook.Data.Models.Settings
{
    public static class SettingsKeys
    {
        public const string DownloadContactsUsingMobileData = nameof(DownloadContactsUsingMobileData);
        public const string SelectedPriorityIndex = nameof(SelectedPriorityIndex);
        /// <summary>
        /// These values differ from their identifiers, unlike the nameof keys, so renaming the
        /// constant does not change the stored key.
        /// </summary>
        public const string ContactGroup0 = "ContactGroup-0";
        public const string ContactGroup1 = "ContactGroup-1";
        public const string DownloadAlertsUsingMobileData = nameof(DownloadAlertsUsingMobileData);
        public const string FirstRun = nameof(FirstRun);
        public const string DownloadNewsUsingMobileData = nameof(DownloadNewsUsingMobileData);
    }
}
