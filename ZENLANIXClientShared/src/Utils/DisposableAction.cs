using System;

namespace ZENLANIX.Client.Shared.Utils
{
    /// <summary>
    /// Runs an action once when disposed.
    /// </summary>
    public class DisposableAction : IDisposable
    {
        private Action action;

        public DisposableAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            action?.Invoke();
            action = null;
        }
    }
}
