using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly:ExportRenderer(typeof(VellaZo.PhoneBook.Controls.CellReorderableListView), typeof(VellaZo.PhoneBook.Droid.Renderers.ReorderListViewRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    /// <summary>
    /// Reorder ListViewRenderer
    /// </summary>
    public class ReorderListViewRenderer : ListViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<global::Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            // The native list is kept across elements, so the handler is added for the first only.
            if (e.OldElement != null)
                return;

            // The pressed row's position is sent as plain text labelled "List", so a drop handler
            // reads it back as a string.
            Control.ItemLongClick += (sender, args) =>
            {
                var dragData = Android.Content.ClipData.NewPlainText("List", args.Position.ToString());
                var shadowBuilder = new ReorderDragShadowBuilder(args.View);

                // No local state and no flags are passed; only the clip data carries the position.
                args.View.StartDrag(dragData, shadowBuilder, null, 0);
            };
        }
    }
}
