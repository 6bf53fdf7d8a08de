/*
 * Overrides every Forms Picker in the app so its native control shows black text and highlight on
 * a white background.
 */
using Android.Graphics.Drawables;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VellaZo.PhoneBook.Droid.Renderers;
using Android.Graphics;

[assembly: ExportRenderer(typeof(Picker), typeof(FCPickerRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    internal class FCPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

			// The colours are applied once, on first attachment, and stay while the control is
			// reused.
			if (e.OldElement == null)
			{
                Control.SetHighlightColor(Resources.GetColor(global::Android.Resource.Color.Black));
                Control.SetTextColor(Resources.GetColor(global::Android.Resource.Color.Black));
                Control.SetBackgroundColor(global::Android.Graphics.Color.White);
			}
        }
    }
}
