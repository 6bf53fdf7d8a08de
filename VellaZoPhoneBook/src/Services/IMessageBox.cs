using System.Threading.Tasks;

namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// The device's message dialog; the task completes when it is dismissed.
    /// </summary>
    public interface IMessageBox
    {
        Task Show(string message, string title = null);
    }
}
