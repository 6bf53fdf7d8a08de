using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Tabbed page whose tabs show their icons.
    /// </summary>
    public class TabsWithImagePage : TabbedPage
    {
    }
}
