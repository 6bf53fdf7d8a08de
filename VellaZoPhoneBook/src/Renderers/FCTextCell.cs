using Xamarin.Forms;

namespace VellaZo.PhoneBook.Renderers
{
    /// <summary>
    /// Text cell that takes no room when its text is empty.
    /// </summary>
    public class FCTextCell : TextCell
    {
    }
}
