/*
 * Collects in-app feedback (a section, a thumbs up or down, and free-text comments) and emails it
 * through the app's service. The constructor preselects the first section and builds SendCommand.
 * Send disables that command while it runs and builds the subject from the section, the platform
 * version and the thumbs value. On success it clears the comments and returns to the root page.
 */
using System;
using ZENLANIX.Client.Shared.Services;
using ZENLANIX.Client.Shared.Utils;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using ZENLANIX.Client.Shared.Auth;

namespace VellaZo.PhoneBook.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        private string _selectedSection;
        private string[] sections = new[] {"Contacts", "News", "Alerts", "Email", "Settings", "Password Reset", "Other"};
        private bool _thumbsUp = true;
        private string _comments;

        public FeedbackViewModel()
        {
            SelectedSection = Sections.FirstOrDefault();
            SendCommand = new SimpleCommand(async () => await Send(), true);

        }

        public string[] Sections { get { return sections; }}

        public SimpleCommand SendCommand { get; private set; }

        public async Task Send()
        {
            // Disabled while sending so that a second tap cannot send twice; it is enabled again
            // after the busy block.
            SendCommand.IsEnabled = false;
            var to = "dl.staffappfeedback@company.example";
            // For example, "News - <platform version> - Thumbs DOWN".
            var subject = string.Format("{0} - {1} - Thumbs {2}", SelectedSection, DependencyService.Get<IPlatformVersionProvider>().GetVersion(), ThumbsUp ? "UP" : "DOWN");
            using (BeginBusy("Contacting Email Service..."))
            {
                var resp = await App.Instance.Svc.SendEmail(to, subject, Comments);

                if (resp.Success)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Email Sent.", "OK");
                    Comments = "";
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    // The failure alert appears only when device security reports an authenticated
                    // user. Otherwise the failure passes silently.
                    if(DependencyService.Get<IDeviceSecurity>().IsAuthenticated)
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Problem", 
                            String.Format("Couldn't send email successfully.\r\n{0}", resp.FaultInfo?.Message), 
                            "OK");
                }
            }
            SendCommand.IsEnabled = true;

        }

        public string SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                SetProperty(ref _selectedSection, value);
            }
        }


        public bool ThumbsUp
        {
            get { return _thumbsUp; }
            set
            {
                SetProperty(ref _thumbsUp, value);
            }
        }
        

        public string Comments
        {
            get { return _comments; }
            set
            {
                SetProperty(ref _comments, value);
            }
        }
    }
}
