/*
 * Page built from markup that only sets its navigation back-button title to "Back"; it has no
 * code-behind logic.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Resources;


namespace VellaZo.PhoneBook.Views
{
    public partial class EmailContact : BaseContentView
    {
        public EmailContact()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");
        }
    }
}
