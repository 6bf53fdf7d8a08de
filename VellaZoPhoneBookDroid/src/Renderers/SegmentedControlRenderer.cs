/*
 * Shows a SegmentedView as an Android radio button group and keeps the view's SelectedIndex in
 * step with the checked button. OnElementChanged builds the group once, hooks its change event and
 * checks the starting button. After that, each check of a button flows back through the handler
 * into SelectedIndex.
 */
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VellaZo.PhoneBook;
using VellaZo.PhoneBook.Droid.Renderers;

[assembly:ExportRenderer(typeof(VellaZo.PhoneBook.Controls.SegmentedView), typeof(VellaZo.PhoneBook.Droid.Renderers.SegmentedControlRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    public class SegmentedControlRenderer : ViewRenderer<Controls.SegmentedView, RadioGroup>
    {
        /// <summary>
        /// Holds the same group that is passed to SetNativeControl, so it and Control refer to one
        /// view.
        /// </summary>
        private RadioGroup _filters;

        protected override void OnElementChanged(ElementChangedEventArgs<Controls.SegmentedView> e)
        {
            base.OnElementChanged(e);

            // The first element gets the button group from its layout, with the button for its
            // SelectedIndex checked.
            if (e.OldElement == null && e.NewElement != null)
            {
                _filters = (RadioGroup)global::Android.Views.LayoutInflater.From(Context).Inflate(Resource.Layout.segmentedcontrol, null, false);
                // Hooked before the initial Check, so that check also raises CheckedChange and
                // writes the same index back to the element.
                _filters.CheckedChange += _filters_CheckedChange;
                SetNativeControl(_filters);
                var ids = new[] { Resource.Id.segment_all, Resource.Id.segment_favourites, Resource.Id.segment_recent };
                // An index outside 0 to 2, such as -1 or 3, checks nothing here.
                if (Element.SelectedIndex >= 0 && Element.SelectedIndex < ids.Length)
                    _filters.Check(ids[Element.SelectedIndex]);
            }
        }

        void _filters_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // The three checked ids map, in ascending order, to SelectedIndex 0, 1 and 2. Any
            // other id, including -1 when the selection is cleared, leaves SelectedIndex
            // unchanged.
            switch (e.CheckedId)
            {
                case 2131361903:
                {
                    this.Element.SelectedIndex = 0;
                    break;
                }
                case 2131361904:
                {
                    this.Element.SelectedIndex = 1;
                    break;
                }
                case 2131361905:
                {
                    this.Element.SelectedIndex = 2;
                    break;
                }
            }
            return;
        }
    }
}
