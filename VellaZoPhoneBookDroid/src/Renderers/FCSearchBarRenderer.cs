/*
 * Restyles every Forms SearchBar in the app by giving the native SearchView's magnifier icon the
 * sip_search_field drawable as its background. The icon is found by resolving Android framework
 * view ids from their names at run time.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VellaZo.PhoneBook.Droid.Renderers;

[assembly: ExportRenderer(typeof(SearchBar), typeof(FCSearchBarRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    public class FCSearchBarRenderer : SearchBarRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

			const string searchIconName = "android:id/search_mag_icon";
			const string clearIconName = "android:id/search_button";

			if (e.OldElement == null)
			{
				var searchView = Control;
				var searchPlate = searchView.FindViewById (Resource.Id.search_plate);

				// A fully qualified "package:type/name" string lets GetIdentifier resolve the id
				// with null type and package arguments.
				var clearIconId = Resources.GetIdentifier (clearIconName, null, null);
				var searchIconId = Resources.GetIdentifier (searchIconName, null, null);

				var submissionArea = FindViewById (Resource.Id.submit_area);

				var searchEdit = FindViewById (Resource.Id.search_src_text);

				var imgSearch = FindViewById<ImageView>(searchIconId);
				var imgClear = FindViewById<ImageView>(clearIconId);

				// The drawable goes behind the magnifier image rather than replacing it.
				imgSearch.SetBackgroundResource(Resource.Drawable.sip_search_field); 
			}
        }
    }
}
