/*
 * Renders an FCNavButton as a native Android button with its text left-aligned and its Image
 * placed as a left compound drawable. The image is reloaded whenever the element is attached or
 * its Image or ImagePadding changes. ResetImage picks a Forms image handler by source type and
 * loads a bitmap asynchronously. It sizes a drawable to that bitmap, or clears the drawable and
 * padding when nothing loads.
 */
using System;
using System.ComponentModel;

using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using VellaZo.PhoneBook.Droid.Renderers;

using VellaZo.PhoneBook;
using VellaZo.PhoneBook.Controls;

using System.Threading.Tasks;

[assembly: ExportRenderer(typeof(FCNavButton), typeof(FCNavButtonRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
	public class FCNavButtonRenderer : ButtonRenderer
	{
		public FCNavButton Source
		{
			get
			{
				return (FCNavButton) Element;
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged (e);
			ResetImage ();
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);

			// A null property name signals a change to every property, so it passes both checks
			// and reloads the image twice.
			if (e.PropertyName == null || e.PropertyName == "Image")
            {
				ResetImage();
            }

			if (e.PropertyName == null || e.PropertyName == "ImagePadding")
            {
				ResetImage();
            }
		}

		private async void ResetImage ()
		{
			var source = Source;
			var button = Control;

			if (source == null || button == null)
				return;

            button.Gravity = GravityFlags.CenterVertical| GravityFlags.Left;
			// A null bitmap, from an unsupported source type or a failed load, takes the else
			// branch and removes any previous image.
			using (var image = await GetBitmapAsync (source.Image)) {
				if (image != null) {
					var displayMetrics = new DisplayMetrics ();
					var width = image.GetScaledWidth (displayMetrics);
					var height = image.GetScaledHeight (displayMetrics);

					var drawable = new BitmapDrawable (image);
					// Bounds must be set explicitly, because SetCompoundDrawables draws a drawable
					// at its bounds rather than its intrinsic size.
					drawable.Bounds = new global::Android.Graphics.Rect (0, 0, width, height);
					button.CompoundDrawablePadding = source.ImagePadding;
					button.SetCompoundDrawables(drawable, null, null, null);
				} else {
					button.CompoundDrawablePadding = 0;
					button.SetCompoundDrawables(null, null, null, null);
				}
			}
		}

		private async Task<Bitmap> GetBitmapAsync (ImageSource source)
		{
			IImageSourceHandler handler = GetHandler (source);
			Bitmap bitmap = null;
			if (handler != null)
				bitmap = await handler.LoadImageAsync (source, Context);
			return bitmap;
		}

		/// <summary>
		/// Maps URI, file and stream sources to their Forms handlers. Any other source type, or a
		/// null source, yields null, and GetBitmapAsync then returns a null bitmap.
		/// </summary>
		private static IImageSourceHandler GetHandler (ImageSource source)
		{
			IImageSourceHandler returnValue = null;
			if (source is UriImageSource)
				returnValue = new ImageLoaderSourceHandler ();
			else if (source is FileImageSource)
				returnValue = new FileImageSourceHandler ();
			else if (source is StreamImageSource)
				returnValue = new StreamImagesourceHandler ();
			return returnValue;
		}
        
    }
}
