/*
 * Shared base for the view models: it forwards property-change events to the XLabs ViewModel, lets
 * setters omit the property name, and adds a busy message with a scoped BeginBusy.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Windows.Input;
using ZENLANIX.Client.Shared.Utils;

namespace VellaZo.PhoneBook.ViewModels
{
    public abstract class BaseViewModel : ViewModel
    {
        private string _busyMessage;
    
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Hides the base overload. When it is called with no argument from a setter, the compiler
        /// supplies that setter's property name.
        /// </summary>
        protected new void OnPropertyChanged([CallerMemberName] string property = "")
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(property));
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value, () => BusyMessage); }
        }

        /// <summary>
        /// Sets IsBusy and BusyMessage now and clears both when the returned object is disposed.
        /// There is no nesting count, so disposing any one of several overlapping scopes clears the
        /// busy state.
        /// </summary>
        public IDisposable BeginBusy(string message = null)
        {
            IsBusy = true;
            this.BusyMessage = message;

            return new DisposableAction(() =>
            {
                this.IsBusy = false;
                this.BusyMessage = null;
            });
        }

        public bool IsTitleVisible
        {
            get { return Device.Idiom == TargetIdiom.Tablet; }
        }
    }
}
