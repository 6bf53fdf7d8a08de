/*
 * An empty view model with no behaviour beyond BaseViewModel.
 */
using Xamarin.Forms;

namespace VellaZo.PhoneBook.ViewModels
{
    class MoreViewModel : BaseViewModel
    {
        public MoreViewModel()
        {
        }


    }
}
