namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Share data interface.
    /// </summary>
    public interface ISharedData
    {
		/// <summary>
		/// Returns certificate data as a string.
		/// </summary>
		string GetCert();
    }
}
