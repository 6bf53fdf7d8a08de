/*
 * Registers this NavigationRenderer subclass through the assembly attribute, so Xamarin.Forms uses
 * it whenever an FCNavigationPage is shown on Android.
 */
using Xamarin.Forms;
using VellaZo.PhoneBook;
using VellaZo.PhoneBook.Droid;
using Android.Views;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VellaZo.PhoneBook.Controls.FCNavigationPage), typeof(VellaZo.PhoneBook.Droid.Renderers.FCNavigationPageRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    /// <summary>
    /// Adds nothing over NavigationRenderer; the override only calls the base.
    /// </summary>
    internal class FCNavigationPageRenderer : NavigationRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            // Any override here must keep this base call so the navigation renderer's own setup
            // for the new element still runs.
            base.OnElementChanged(e);
        }
    }
}
