using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace VellaZo.PhoneBook.Views
{
    /// <summary>
    /// Base of the app's pages: the view model it shows gets the page's navigation and is told
    /// when the page appears, however the page was made.
    /// </summary>
    public class BaseContentView : ContentPage
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as ViewModel;
            if (viewModel != null)
                viewModel.Navigation = new ViewModelNavigation(Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModel)?.OnViewAppearing();
        }

        /// <summary>
        /// Opens an item's page: pushed on phones and Android tablets; iOS tablets show it in the tab
        /// shell's detail pane, which listens for the message.
        /// </summary>
        public static void OpenDetail<T>(INavigation navigation, T item, string message, Func<Page> createPage) where T : class
        {
            if (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.iOS)
                MessagingCenter.Send(item, message);
            else
                navigation.PushAsync(createPage());
        }
    }

    /// <summary>
    /// A page shown as a menu: the side menu, or More.
    /// </summary>
    public class BaseMasterView : BaseContentView
    {
    }
}
