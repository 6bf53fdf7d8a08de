/*
 * Contacts list page: binds its collapsible table to the view model's grouped summaries and
 * rebinds it whenever the view model reports that property changed. The segmented control sets the
 * view model's filter, and search text changes ask the view model to refresh the list. The list
 * height is sized to the space left under the search bar and segment control.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;

using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Data.Models.Core;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Controls;
using XLabs.Forms.Mvvm;

using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class ContactsView : BaseContentView
    {
        public ContactsView()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            // The view model arrives later via BindingContext, so the list binding is set up in
            // this handler instead of the constructor.
            BindingContextChanged += ContactsView_BindingContextChanged;
        }

        void OnSelectedSegmentChanged(object sender, int e)
        {
            (BindingContext as ContactsViewModel).SelectedFilter = e;
        }

        /// <summary>
        /// Exposes the table control named `list` in the markup to code outside the page.
        /// </summary>
        public CollapsoTableView ContactList
        {
            get { return list; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var listHeight = base.Height;
            var searchHeight = searchBar.Height;
            var segmentHeight = segment.Height;
            // The list takes whatever height the search bar and segment leave; for example, a
            // 600-high page with a 44-high search bar and a 30-high segment gives the list 526.
            list.HeightRequest = listHeight - searchHeight - segmentHeight;
        }

        void ContactsView_BindingContextChanged(object sender, EventArgs e)
        {
            // A null context, such as when the page is unbound, is skipped so no view model cast
            // is made.
            if (BindingContext != null)
            {
                ((BindingContext as ContactsViewModel)).PropertyChanged += ViewModel_PropertyChanged;
                list.ItemsSource = (BindingContext as ContactsViewModel).SummariesGrouped;
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to SummariesGrouped swaps the list source; other property changes
            // leave the list alone.
            if (e.PropertyName == "SummariesGrouped")
            {
                var vm = BindingContext as ContactsViewModel;
                list.ItemsSource = vm.SummariesGrouped;
            }
        }

        void OnSearchTextChanged(object sender, EventArgs args)
        {
            var vm = BindingContext as ContactsViewModel;
            // With the All filter and some search text typed, no refresh happens here; for
            // example, typing "ann" under All returns early, while clearing the text or typing
            // under Favs or Recents refreshes.
            if (vm.SelectedFilter == (int)ContactFilter.All && !string.IsNullOrEmpty(vm.SearchText))
                return;

            vm.RefreshContactList();
        }
    }
}
