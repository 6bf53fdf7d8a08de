using VellaZo.PhoneBook.ViewModels;

namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// Opens another app on the device from its launcher tile.
    /// </summary>
    public interface IAppService
    {
        void LaunchApp(AppDetailViewModel app);
    }
}
