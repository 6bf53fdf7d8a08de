namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// Opens the device's email app.
    /// </summary>
    public interface IEmailLauncher
    {
        void LaunchEmail();
    }
}
