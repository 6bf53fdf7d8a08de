using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Master-detail page with a search box in its bar, shown while SearchVisible.
    /// </summary>
    public class ExtendedMasterDetailPage : MasterDetailPage
    {
        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(ExtendedMasterDetailPage), null);

        public static readonly BindableProperty SearchVisibleProperty = BindableProperty.Create(nameof(SearchVisible), typeof(bool), typeof(ExtendedMasterDetailPage), false);

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public bool SearchVisible
        {
            get { return (bool)GetValue(SearchVisibleProperty); }
            set { SetValue(SearchVisibleProperty, value); }
        }
    }
}
