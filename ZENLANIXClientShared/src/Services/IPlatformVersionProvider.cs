namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// OS default version provider interface.
    /// </summary>
    public interface IPlatformVersionProvider
    {
		/// <summary>
		/// Same members as IVersionProvider but a separate type, not interchangeable.
		/// </summary>
		string GetVersion();

        string GetCertData();
    }
}
