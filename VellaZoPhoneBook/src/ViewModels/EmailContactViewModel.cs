/*
 * Holds the fields of an email form and sends them through the app's service. Setting To, Subject
 * or Body recomputes whether SendEmailCommand is enabled, so sending is possible only when all
 * three hold non-blank text. SendEmail then calls the service. On success it confirms and returns
 * to the root page; on failure it shows the fault message.
 */
using System;
using System.Threading.Tasks;
using ZENLANIX.Client.Shared.Services;
using ZENLANIX.Client.Shared.Utils;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.ViewModels
{
    public class EmailContactViewModel : BaseViewModel
    {        
        private string _to;
        private string _subject;
        private string _body;

        private SimpleCommand _sendEmailCmd;

        #region Methods

        public string To
        {
            get { return _to; }
            set
            {
                SetProperty(ref _to, value);
                NotifyPropertyChanged("_to");
                UpdateCanSend();
            }
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                SetProperty(ref _subject, value);
                NotifyPropertyChanged("_subject");
                UpdateCanSend();
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                SetProperty(ref _body, value);
                NotifyPropertyChanged("_body");
                UpdateCanSend();
            }
        }

        /// <summary>
        /// Whitespace-only values count as blank, so a subject of "   " keeps sending disabled.
        /// </summary>
        private void UpdateCanSend()
        {
            SendEmailCommand.IsEnabled = !string.IsNullOrWhiteSpace(To) 
                                      && !string.IsNullOrWhiteSpace(Subject)
                                      && !string.IsNullOrWhiteSpace(Body);
        }

        #endregion        
        #region Commands


        public SimpleCommand SendEmailCommand
        {
            get
            {
                // Built with false as its second argument. UpdateCanSend sets IsEnabled once the
                // fields are filled.
                return _sendEmailCmd ??
                       (_sendEmailCmd =
                           new SimpleCommand(async () => await SendEmail(), false));
            }
        }
        

        public async Task SendEmail()
        {
            // Also guards calls made directly rather than through the command.
            if (!SendEmailCommand.CanExecute(null))
                return;
            // The busy state lasts for the whole using block, covering both the service call and
            // the alert that follows.
            using (BeginBusy("Contacting Email Service..."))
            {
                var resp = await App.Instance.Svc.SendEmail(To, Subject, Body);

                if (resp.Success)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Email Sent.", "OK");
                    await this.Navigation.PopToRootAsync();
                }
                else
                {
                    // When FaultInfo is null, the null-conditional leaves only the first line of
                    // the message.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Problem", 
                        String.Format("Couldn't send email successfully.\r\n{0}", resp.FaultInfo?.Message), 
                        "OK");
                }
            }
        }

        #endregion
    }
}
