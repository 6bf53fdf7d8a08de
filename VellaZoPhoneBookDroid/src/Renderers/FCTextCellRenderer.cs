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
            var res = base.GetCellCore(item, convertView?.Visibility == ViewStates.Gone ? null : convertView, parent, context) as ViewGroup;
            // Rows whose TextCell text is null or empty collapse to nothing. If the base view is
            // not a ViewGroup, res is null and is returned unchanged.
            if (item is TextCell && string.IsNullOrEmpty((item as TextCell).Text) && res != null)
            {
                res.Visibility = ViewStates.Gone;
                // Each removal shifts the remaining children down, so index 0 is removed until
                // none remain.
                while (res.ChildCount > 0)
                    res.RemoveViewAt(0);

                res.SetMinimumHeight(0);
                res.SetPadding(0, 0, 0, 0);
            }

            return res;
        }
    }
}
