namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// The device's folders the app may keep files in.
    /// </summary>
    public interface IDeviceFolders
    {
        IFileSystem AppData { get; }
    }
}
