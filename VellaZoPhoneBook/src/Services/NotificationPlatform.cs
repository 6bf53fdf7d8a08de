namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// The push service a device registers with for alert notifications.
    /// </summary>
    public enum NotificationPlatform
    {
        Apns,
        Gcm
    }
}
