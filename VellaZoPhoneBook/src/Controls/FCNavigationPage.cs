using VellaZo.PhoneBook.Resources;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Navigation page in the app's colours.
    /// </summary>
    public class FCNavigationPage : NavigationPage
    {
        public FCNavigationPage(Page root) : base(root)
        {
            BarBackgroundColor = ColorResources.FCBlue;
            BarTextColor = ColorResources.White;
        }
    }
}
