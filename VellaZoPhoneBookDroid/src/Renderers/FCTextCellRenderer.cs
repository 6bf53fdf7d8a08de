using Android.Content;
using Android.Graphics;
using Android.Views;
using VellaZo.PhoneBook.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;



[assembly: ExportRenderer(typeof(FCTextCell), typeof(VellaZo.PhoneBook.Droid.Renderers.FCTextCellRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    public class FCTextCellRenderer : TextCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // convertView contains the cell view; one collapsed for an empty cell is not reused.
            var cellView = base.GetCellCore(item, convertView?.Visibility == ViewStates.Gone ? null : convertView, parent, context) as ViewGroup;
            // Rows whose TextCell text is null or empty collapse to nothing. If the base view is
            // not a ViewGroup, cellView is null and is returned unchanged.
            if (item is TextCell textCell && string.IsNullOrEmpty(textCell.Text) && cellView != null)
            {
                cellView.Visibility = ViewStates.Gone;
                // Each removal shifts the remaining children down, so index 0 is removed until
                // none remain.
                while (cellView.ChildCount > 0)
                    cellView.RemoveViewAt(0);

                cellView.SetMinimumHeight(0);
                cellView.SetPadding(0, 0, 0, 0);
            }

            return cellView;
        }
    }
}
