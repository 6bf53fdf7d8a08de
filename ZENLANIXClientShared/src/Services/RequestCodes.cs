/*
 * Holds a compile-time integer constant identifying pin requests.
 */
namespace ZENLANIX.Client.Shared.Services
{
    public static class RequestCodes
    {		
		public const int PinRequestId = 101;
    }
}
