using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Sets a new password by answering the user's security questions; success signs the user in.
    /// </summary>
    public class PasswordResetWithQuestionsModel : ViewModel
    {
        private string email = SharedData.UserEmail;
        private string newPassword;
        private string confirmPassword;
        private List<ChallengeAnswer> questions;

        public PasswordResetWithQuestionsModel()
        {
            LoadQuestionsCommand = new SimpleCommand(async () => await LoadQuestions(), true);
            ResetCommand = new SimpleCommand(async () => await Reset(), true);
        }

        public SimpleCommand LoadQuestionsCommand { get; private set; }

        public SimpleCommand ResetCommand { get; private set; }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set { SetProperty(ref newPassword, value); }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { SetProperty(ref confirmPassword, value); }
        }

        public List<ChallengeAnswer> Questions
        {
            get { return questions; }
            private set { SetProperty(ref questions, value); }
        }

        public async Task LoadQuestions()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                await MessageBox.ShowDialog("Please enter your email.", "Problem");
                return;
            }

            IsBusy = true;
            var challenges = await AuthService.Instance.GetAuthQuestions(Email.Trim());
            IsBusy = false;

            if (challenges == null)
                await MessageBox.ShowDialog("Couldn't get your security questions.", "Problem");
            else
                Questions = challenges.Select(c => new ChallengeAnswer(c)).ToList();
        }

        public async Task Reset()
        {
            if (Questions == null || Questions.Any(q => !q.IsDate && string.IsNullOrWhiteSpace(q.Text)) || string.IsNullOrEmpty(NewPassword))
            {
                await MessageBox.ShowDialog("Please answer every question and enter a new password.", "Problem");
                return;
            }
            if (NewPassword != ConfirmPassword)
            {
                await MessageBox.ShowDialog("New Password and Confirm Password are different!", "Problem");
                return;
            }

            IsBusy = true;
            var result = await AuthService.Instance.UpdatePasswordWithChallenge(Email.Trim(), NewPassword, Questions.Select(q => q.ToAnswer()).ToList());
            IsBusy = false;

            if (result.Payload)
            {
                await MessageBox.ShowDialog("Your password has been updated.", "Password Reset");
                Authenticator.Shared.AuthenticateAndStartInUIThread();
            }
            else
            {
                await MessageBox.ShowDialog("Failed to update password.\r\n" + result.Error, "Problem");
            }
        }
    }

    /// <summary>
    /// One security question and the answer being typed, or picked as a date for DATE questions.
    /// </summary>
    public class ChallengeAnswer
    {
        private readonly Challenge challenge;

        public ChallengeAnswer(Challenge challenge)
        {
            this.challenge = challenge;
            Date = DateTime.Today;
        }

        public string Question
        {
            get { return challenge.Question; }
        }

        public bool IsDate
        {
            get { return challenge.Type == VellaZo.PhoneBook.Models.Auth.ChallengeAnswerType.DATE; }
        }

        public bool IsText
        {
            get { return !IsDate; }
        }

        public string Text { get; set; }

        public DateTime Date { get; set; }

        public Answer ToAnswer()
        {
            return new Answer
            {
                ChallengeId = challenge.Id,
                StringAnswer = IsDate ? null : Text.Trim(),
                DateAnswer = IsDate ? Date : (DateTime?)null
            };
        }
    }
}
