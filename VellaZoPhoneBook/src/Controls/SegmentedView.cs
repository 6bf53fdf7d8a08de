using System;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// The All / Favourites / Recent switch; SelectedIndexChanged carries the new index.
    /// </summary>
    public class SegmentedView : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedView), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedView)bindable).SelectedIndexChanged?.Invoke(bindable, (int)newValue));

        public event EventHandler<int> SelectedIndexChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
    }
}
