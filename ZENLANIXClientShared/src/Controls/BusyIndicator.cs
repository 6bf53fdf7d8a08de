using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Controls
{
    /// <summary>
    /// A spinner with a message, shown over the page while IsBusy is true.
    /// </summary>
    public class BusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), false);

        public static readonly BindableProperty BusyMessageProperty = BindableProperty.Create(nameof(BusyMessage), typeof(string), typeof(BusyIndicator), null);

        public BusyIndicator()
        {
            var spinner = new ActivityIndicator { Color = ColorResources.FCBlue };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            var message = new Label { TextColor = ColorResources.FCDarkGray, HorizontalOptions = LayoutOptions.Center };
            message.SetBinding(Label.TextProperty, new Binding(nameof(BusyMessage), source: this));
            SetBinding(IsVisibleProperty, new Binding(nameof(IsBusy), source: this));
            BackgroundColor = ColorResources.FCLightGray60;
            Content = new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { spinner, message } };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public string BusyMessage
        {
            get { return (string)GetValue(BusyMessageProperty); }
            set { SetValue(BusyMessageProperty, value); }
        }
    }
}
