/*
 * Exposes UserModel.Current as CurrentUser, read afresh on each access, and nothing else.
 */
using Xamarin.Forms;
using VellaZo.PhoneBook.Data.Models.Contacts;
using System.Net.Http;

namespace VellaZo.PhoneBook.ViewModels
{
	public class MainViewMasterDetailViewModel : BaseViewModel
	{

		public MainViewMasterDetailViewModel()
		{
		}

        public UserModel CurrentUser { get { return UserModel.Current; } }
	}
}
