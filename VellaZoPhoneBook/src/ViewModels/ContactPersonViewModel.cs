/*
 * Presents one Person for a detail view. Initialise stores the model and adds it to the recent
 * list in the background, and OnViewAppearing reloads it by ID and announces the bound values
 * again. The favourite command flips the flag locally and then saves it through the service. Most
 * properties read straight from the stored model, so Initialise must run before they are read.
 */
using System;
using System.Collections.Generic;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Data.Models;

using XLabs.Forms;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Windows.Input;
using System.Linq.Expressions;
namespace VellaZo.PhoneBook.ViewModels
{
    class ContactPersonViewModel : BaseViewModel
    {
        private Person _model;

        public ContactPersonViewModel()
        {
        }

        public void Initialise(ContactBase model)
        {
            // A ContactBase that is not a Person leaves _model null, and OnViewAppearing then
            // skips its reload.
            this._model = model as Person;

            // Asynchronous (and non-blocking) call to add it to recents (doesn't need to block UI!)
            App.Instance.Svc
                .AddToRecent(model)
                .ContinueWith(x =>
                {
                    // The recent-list call is not awaited, so faults are reported here instead of
                    // reaching the caller.
                    if (x.IsFaulted)
                        Xamarin.Insights.Report(x.Exception, Xamarin.Insights.Severity.Error);
                });
        }

        public override void OnViewAppearing()
        {
            base.OnViewAppearing();

            if (_model != null)
            {
                // Replaces the model with a fresh copy from the service so that saved changes show
                // up. It then notifies only Entity, IsFavourite, AddRemoveFavouriteText and Team.
                _model = App.Instance.Svc.GetPerson(_model.ID);

                this.NotifyPropertyChanged(() => Entity);
                this.NotifyPropertyChanged(() => IsFavourite);
                this.NotifyPropertyChanged(() => AddRemoveFavouriteText);
                this.NotifyPropertyChanged(() => Team);
            }
        }

        public string Name
        {
            get { return $"{_model.FirstName} {_model.LastName}"; }
        }

        public string Role
        {
            get { return _model.Role; }
        }

        public Team Team
        {
            get { return _model.Team; }
        }

        public bool IsFavourite
        {
            get { return _model.IsFavourite; }
            set
            {
                _model.IsFavourite = value;

                this.NotifyPropertyChanged(() => AddRemoveFavouriteText);
                this.NotifyPropertyChanged(() => IsFavourite);
            }
        }

        public string AddRemoveFavouriteText
        {
            get
            {
                if (!IsFavourite)
                    return "Add to favourites";
                else
                    return "Remove from favourites";
            }
        }

        public List<ContactMethod> Contacts
        {
            get { return _model.ContactMethods; }
        }

        /// <summary>
        /// Each contact method gets 50 units of height, or 70 on Android. Three methods on Android
        /// give 3 × 70 = 210, and an empty list gives 0.
        /// </summary>
        public int ContactsHeight
        {
            get
            {
                int height = 50;

                if (Device.OS == TargetPlatform.Android)
                    height += 20;

                return _model.ContactMethods.Count * height;
            }
        }

        public Person Entity { get { return _model; } }

        public ICommand ToggleFavouriteCommand
        {
            get
            {
                if (_toggleFavouriteCommand == null)
                {
                    // Created once and reused. It flips IsFavourite first so the text updates at
                    // once, then saves the current _model, which may be the instance reloaded by
                    // OnViewAppearing.
                    _toggleFavouriteCommand = new Command(async () =>
                    {
                        // Toggle Fav
                        this.IsFavourite = !this.IsFavourite;

                        await App.Instance.Svc.UpdateFavourite(_model);
                    });
                }

                return _toggleFavouriteCommand;
            }
        }

        private ICommand _toggleFavouriteCommand;
    }
}
