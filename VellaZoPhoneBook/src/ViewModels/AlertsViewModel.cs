using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VellaZo.PhoneBook.Data.Models.Alerts;

namespace VellaZo.PhoneBook.ViewModels
{
    /// <summary>
    /// Read-only wrapper over an Alert; opening it marks it read.
    /// </summary>
    public class AlertViewModel : BaseViewModel
    {
        private readonly Alert _alert;

        public AlertViewModel(Alert alert)
        {
            _alert = alert;
        }

        public long ID { get { return _alert.ID; } }
        public string Title { get { return _alert.Title; } }
        public string Message { get { return _alert.Message; } }
        public DateTime CreateDate { get { return _alert.CreateDate; } }
        public bool IsNew { get { return _alert.IsNew; } }
        public Alert Entity { get { return _alert; } }

        /// <summary>
        /// Marks an unread alert read on the device and on the server (queued while offline), and
        /// lowers the unread count.
        /// </summary>
        public async Task MarkAsRead()
        {
            if (!_alert.IsNew)
                return;
            _alert.IsNew = false;
            NotifyPropertyChanged(() => IsNew);
            App.Instance.UnreadAlertCount--;
            await App.Instance.Svc.ReadAlert(_alert);
        }
    }

    public class AlertsViewModel : BaseViewModel
    {
        private List<AlertViewModel> _alerts;

        /// <summary>
        /// Reloads the alerts, newest first; fetching them also sets the unread count.
        /// </summary>
        public async Task Initialise()
        {
            IsBusy = true;
            var alerts = await App.Instance.Svc.GetAlerts();
            Alerts = alerts.OrderByDescending(a => a.CreateDate).Select(a => new AlertViewModel(a)).ToList();
            IsBusy = false;
        }

        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();

            await Initialise();
        }

        public List<AlertViewModel> Alerts
        {
            get { return _alerts; }
            set
            {
                _alerts = value;
                NotifyPropertyChanged("Alerts");
                NotifyPropertyChanged("LauncherAlertDesc");
                LauncherAlertDescChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler LauncherAlertDescChanged;

        /// <summary>
        /// Title of the newest alert, or null when there are none.
        /// </summary>
        public string LauncherAlertDesc
        {
            get { return Alerts?.FirstOrDefault()?.Title; }
        }
    }
}
