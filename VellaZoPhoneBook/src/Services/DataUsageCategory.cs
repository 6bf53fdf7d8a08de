namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// What a download is for; each but Settings has its own mobile-data setting.
    /// </summary>
    public enum DataUsageCategory
    {
        Settings,
        Contacts,
        News,
        Alerts
    }
}
