using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// List whose rows can be dragged to reorder them.
    /// </summary>
    public class CellReorderableListView : ListView
    {
    }
}
