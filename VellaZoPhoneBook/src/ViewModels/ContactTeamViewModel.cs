/*
 * Presents one team's details, contact methods and members, and lets the user mark the team as a
 * favourite. Initialise must run first. It stores the passed contact as the Team model, loads the
 * team's members from the service and records the team as recent. Every property reads from that
 * model. OnViewAppearing later replaces it with a fresh copy fetched by ID, and
 * ToggleFavouriteCommand flips the flag and sends the model back to the service.
 */
using System;
using VellaZo.PhoneBook.Data.Models.Core;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using VellaZo.PhoneBook.Data.Models.Contacts;
using System.Windows.Input;

namespace VellaZo.PhoneBook.ViewModels
{
    internal class ContactTeamViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until Initialise runs, and the property getters dereference it without a check.
        /// </summary>
        private Team _model;

        private ICommand _toggleFavouriteCommand;


        public ContactTeamViewModel()
        {

        }

        public override void OnViewAppearing()
        {
            base.OnViewAppearing();

            // Before Initialise there is nothing to reload. Afterwards the team is re-read by ID
            // so that the favourite flag and its label show what the service now holds.
            if (_model != null)
            {
                _model = App.Instance.Svc.GetTeam(_model.ID);
                NotifyPropertyChanged("IsFavourite");
                NotifyPropertyChanged("AddRemoveFavouriteText");
            }
        }

        public void Initialise(ContactBase model)
        {
            
            // The busy flag and message wrap a synchronous member load. The result is stored on
            // the model itself, so Members and MembersHeight read it from there.
            IsBusy =true;
            BusyMessage = "Loading team members...";
            _model = model as Team;
            _model.Members = App.Instance.Svc.GetTeamMembers(_model.ID);
            NotifyPropertyChanged(() => Members);
            BusyMessage = "";
            IsBusy =false;
            App.Instance.Svc.AddToRecent(model);
           

        }

        public string Name {get { return _model.Name; }}
        public string T3Code {get { return _model.T3Code; }}

        public bool IsFavourite
        {
            get { return _model.IsFavourite; }
            set
            {
                // Setting the value it already has returns early, so no change notifications fire.
                if (value == IsFavourite)
                    return;
                _model.IsFavourite = value;
                NotifyPropertyChanged(() => IsFavourite);
                NotifyPropertyChanged(() => AddRemoveFavouriteText);
            }
        }

        public string AddRemoveFavouriteText
        {
            get { return IsFavourite ? "Remove from favourites" : "Add to favourites"; }
        }

        public List<ContactMethod> Contacts
        {
            get { return _model.ContactMethods; }
        }

        public List<Person> Members
        {
            get { return _model.Members; }
        }

        public int ContactsHeight
        {
            get
            {
                // Each row is 60 units tall, or 80 on Android. For example, 3 contact methods on
                // Android give 3 * 80 = 240.
                int height = 60;
              
                if(Device.OS == TargetPlatform.Android)
                    height+=20;
                return _model.ContactMethods.Count * height;
            }
            
        }

        public int MembersHeight
        {
            get
            {
                int height = 60;
            
                if(Device.OS == TargetPlatform.Android)
                    height+=20;
                return _model.Members.Count * height;
            }
            
        }

        public ICommand ToggleFavouriteCommand
        {
            get
            {
                return _toggleFavouriteCommand ??
                    (_toggleFavouriteCommand = new Command(async () =>
                        {
                            // The flag is flipped locally first, which updates the label through
                            // the setter. Only then is the model sent to the service.
                            IsFavourite = !IsFavourite;
                            await App.Instance.Svc.UpdateFavourite(_model);

                        }));
            }
        }


    }
}
