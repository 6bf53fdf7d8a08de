namespace ZENLANIX.Client.Shared.Auth
{
    /// <summary>
    /// Outcome of a password or PIN check. Failure is the default, so a response that carries no
    /// result never reads as a success.
    /// </summary>
    public enum LoginResult
    {
        Failure,
        Success,
        Locked
    }
}
