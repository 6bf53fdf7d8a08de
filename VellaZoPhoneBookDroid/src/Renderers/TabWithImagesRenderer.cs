/*
 * Registers an Android tabbed-page renderer for TabsWithImagePage, which keeps the hosting
 * Activity from the renderer's Context each time the element changes.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VellaZo.PhoneBook.Controls.TabsWithImagePage), typeof(VellaZo.PhoneBook.Droid.Renderers.TabWithImagesRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
	public class TabWithImagesRenderer : TabbedRenderer
	{
		Activity _activity;

		protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
		{
			base.OnElementChanged(e);
			// The as cast leaves _activity null when the Context is not an Activity.
			_activity = Context as Activity;
		}

		public override void OnWindowFocusChanged(bool hasWindowFocus)
		{
			base.OnWindowFocusChanged(hasWindowFocus);
		}
	}
}
