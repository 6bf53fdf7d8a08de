using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace VellaZo.PhoneBook.Droid.Renderers
{
    public class ReorderDragShadowBuilder : View.DragShadowBuilder
    {
        Drawable _shadow;

        public ReorderDragShadowBuilder(View view)
            : base(view)
        {
			// The view's drawing cache is turned on so that it exists, since it is the only bitmap
			// the shadow draws.
			view.DrawingCacheEnabled = true;
			_shadow = new BitmapDrawable (view.DrawingCache);

			// Multiply darkens the row copy toward dark gray.
			_shadow.SetColorFilter(Color.DarkGray, PorterDuff.Mode.Multiply);
        }

        public override void OnProvideShadowMetrics(Point size, Point touch)
        {
            var width = View.Width;
            var height = View.Height;

			// The copy is drawn into the area below the top 5 px of a full-size shadow.
			_shadow.SetBounds(0, 5, width , height);

            size.Set(width, height);

            // The touch point sits 20 px in from the right edge and halfway down, so a 300 x 80
            // view gives (280, 40).
            touch.Set(width - 20, height / 2);

        }

        public override void OnDrawShadow(Canvas canvas)
        {
            base.OnDrawShadow(canvas);

            _shadow.Draw(canvas);
        }


    }
}
