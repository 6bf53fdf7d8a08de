using System;
using System.Collections.Generic;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Contacts grouped under collapsible headers; each group is a key of ItemsSource.
    /// </summary>
    public class CollapsoTableView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>>), typeof(CollapsoTableView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CollapsoTableView)bindable).ItemsSourceChanged?.Invoke(bindable, EventArgs.Empty));

        public event EventHandler ItemsSourceChanged;

        public Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> ItemsSource
        {
            get { return (Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Opens the contact's page; iOS tablets show it in the tab shell's detail pane instead.
        /// </summary>
        public void ContactSelected(ContactBase entity)
        {
            BaseContentView.OpenDetail(Navigation, entity, "OpenContact", () => entity is Person
                ? ViewFactory.CreatePage<ContactPersonViewModel, ContactPersonView>((vm, v) => vm.Initialise(entity)) as Page
                : ViewFactory.CreatePage<ContactTeamViewModel, ContactTeamView>((vm, v) => vm.Initialise(entity)) as Page);
        }
    }
}
