/*
 * Empty view model on the XLabs base, with no state or commands.
 */
using XLabs.Forms.Mvvm;

namespace VellaZo.PhoneBook.ViewModels
{
    public class LiveChatViewModel : ViewModel
    {

        public LiveChatViewModel()
        {
            
        }

    }
}
