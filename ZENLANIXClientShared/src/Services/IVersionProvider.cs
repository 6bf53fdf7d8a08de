namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// OS default version provider interface.
    /// </summary>
    public interface IVersionProvider
    {
		/// <summary>
		/// Returns the version as a string, not a parsed version.
		/// </summary>
		string GetVersion();

        string GetCertData();
    }
}
