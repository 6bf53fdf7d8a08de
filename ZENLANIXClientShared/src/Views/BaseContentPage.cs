using Xamarin.Forms;
using ZENLANIX.Client.Shared.Controls;

namespace ZENLANIX.Client.Shared.Views
{
    /// <summary>
    /// Base of the shared library's pages, with the pieces their forms are built from.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        protected static Entry Field(string placeholder, string path, bool isPassword = false)
        {
            var entry = new Entry { Placeholder = placeholder, IsPassword = isPassword };
            entry.SetBinding(Entry.TextProperty, path);
            return entry;
        }

        protected static Button CommandButton(string text, string commandPath)
        {
            var button = new Button { Text = text, TextColor = ColorResources.White, BackgroundColor = ColorResources.FCBlue };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        /// <summary>
        /// The form in a scroll view, under a busy indicator bound to IsBusy and BusyMessage.
        /// </summary>
        protected static View WithBusyIndicator(View form)
        {
            var busy = new BusyIndicator();
            busy.SetBinding(BusyIndicator.IsBusyProperty, "IsBusy");
            busy.SetBinding(BusyIndicator.BusyMessageProperty, "BusyMessage");
            return new Grid { Children = { new ScrollView { Content = form }, busy } };
        }
    }
}
