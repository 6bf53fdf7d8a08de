using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Controls
{
    /// <summary>
    /// Takes a PIN with the device's number pad, showing dots for the digits.
    /// </summary>
    public class PinPad : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PinPad), null, BindingMode.TwoWay);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PinPad), 20d);

        public PinPad()
        {
            var entry = new Entry
            {
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            Content = entry;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
    }
}
