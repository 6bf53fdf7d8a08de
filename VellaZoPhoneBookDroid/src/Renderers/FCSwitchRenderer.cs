/*
 * Colours the track of every Forms Switch in the app: the app's on colour when checked, grey when
 * disabled, and the app's off colour otherwise.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VellaZo.PhoneBook.Droid.Renderers;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Switch), typeof(FCSwitchRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    public class FCSwitchRenderer : SwitchRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

			if (e.OldElement == null)
			{
                global::Android.Graphics.Color checkedColor = Resources.GetColor(Resource.Color.sip_switchcolour);
                global::Android.Graphics.Color uncheckedColor = Resources.GetColor(Resource.Color.sip_switchcolouroff);
                global::Android.Graphics.Color disabledColor = global::Android.Graphics.Color.Gray;

                StateListDrawable drawable = new StateListDrawable();

                // StateListDrawable uses the first entry whose states match, in the order added. A
                // checked but disabled switch therefore shows the checked colour, and only an
                // unchecked disabled one turns grey.
                drawable.AddState(new [] { global::Android.Resource.Attribute.StateChecked },
                    new ColorDrawable(checkedColor));
                // The negated attribute matches when the view is not enabled.
                drawable.AddState(new [] { -global::Android.Resource.Attribute.StateEnabled },
                    new ColorDrawable(disabledColor));
                
                // An empty state set matches every state, so it has to come last to act as the
                // fallback unchecked colour.
                drawable.AddState(new int[] { },
                    new ColorDrawable(uncheckedColor));

                Control.TrackDrawable = drawable;
			}
        }
    }
}
