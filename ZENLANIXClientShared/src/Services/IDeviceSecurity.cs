using System;
using System.Threading.Tasks;

namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Device security contract; raise IsAuthenticatedChanged whenever IsAuthenticated is set.
    /// </summary>
    public interface IDeviceSecurity
    {
		string DeviceID { get; }

        bool HasOSPin { get; }

        Task<bool> ShowPin();

        bool IsAuthenticated { get; set; }

        event EventHandler IsAuthenticatedChanged;

        /// <summary>
        /// Runs the action each time the device becomes authenticated.
        /// </summary>
        void OnAuthenticated(Action action);
    }
}
