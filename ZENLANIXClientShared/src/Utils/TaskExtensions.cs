using System.Threading.Tasks;

namespace ZENLANIX.Client.Shared.Utils
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without waiting for it; a fault is observed so it goes no further.
        /// </summary>
        public static void Ignore(this Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
