using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Menu button with its Image left of the text, ImagePadding apart.
    /// </summary>
    public class FCNavButton : Button
    {
        public static readonly BindableProperty ImagePaddingProperty = BindableProperty.Create(nameof(ImagePadding), typeof(int), typeof(FCNavButton), 0);

        public int ImagePadding
        {
            get { return (int)GetValue(ImagePaddingProperty); }
            set { SetValue(ImagePaddingProperty, value); }
        }
    }
}
