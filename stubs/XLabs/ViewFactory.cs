// Replacement for XLabs.Forms.Mvvm (not served by NuGet): pages made for view models, and navigation by view model.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XLabs.Forms.Mvvm
{
    public static class ViewFactory
    {
        private static readonly Dictionary<Type, Type> Views = new Dictionary<Type, Type>();

        public static void Register<TView, TViewModel>() where TView : Page where TViewModel : ViewModel
        {
            Views[typeof(TViewModel)] = typeof(TView);
        }

        /// <summary>
        /// Creates the page registered for the view model (else a TPage), runs the initialiser on
        /// both, then binds the view model to the page (as XLabs does, so bindings read an
        /// initialised view model). The page hands the view model its navigation and tells it when
        /// it appears.
        /// </summary>
        public static object CreatePage<TViewModel, TPage>(Action<TViewModel, TPage> initialiser = null)
            where TViewModel : ViewModel, new() where TPage : Page
        {
            Type viewType;
            var page = (TPage)Activator.CreateInstance(Views.TryGetValue(typeof(TViewModel), out viewType) ? viewType : typeof(TPage));
            var viewModel = new TViewModel();
            initialiser?.Invoke(viewModel, page);
            page.BindingContext = viewModel;
            return page;
        }
    }

    public class ViewModelNavigation
    {
        private readonly INavigation _navigation;

        public ViewModelNavigation(INavigation navigation)
        {
            _navigation = navigation;
        }

        public Task PushAsync<TViewModel>(Action<TViewModel, Page> initialiser = null) where TViewModel : ViewModel, new()
        {
            return _navigation.PushAsync((Page)ViewFactory.CreatePage(initialiser));
        }

        public Task PushAsync(Page page)
        {
            return _navigation.PushAsync(page);
        }

        public Task PopToRootAsync()
        {
            return _navigation.PopToRootAsync();
        }
    }
}
