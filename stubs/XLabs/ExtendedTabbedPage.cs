// Replacement for XLabs.Forms.Controls (not served by NuGet): the tabbed page with tab colours.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedTabbedPage : TabbedPage
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(ExtendedTabbedPage), Color.Default);

        public static readonly BindableProperty BarTintColorProperty = BindableProperty.Create(nameof(BarTintColor), typeof(Color), typeof(ExtendedTabbedPage), Color.Default);

        /// <summary>
        /// Colour of the selected tab.
        /// </summary>
        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        /// <summary>
        /// Colour of the tab bar.
        /// </summary>
        public Color BarTintColor
        {
            get { return (Color)GetValue(BarTintColorProperty); }
            set { SetValue(BarTintColorProperty, value); }
        }
    }
}
