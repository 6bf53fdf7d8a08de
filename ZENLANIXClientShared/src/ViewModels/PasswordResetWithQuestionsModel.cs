using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Sets a new password by answering the user's security questions; success signs the user in.
    /// </summary>
    public class PasswordResetWithQuestionsModel : PasswordFormModel
    {
        private List<ChallengeAnswer> questions;

        public PasswordResetWithQuestionsModel()
        {
            LoadQuestionsCommand = new SimpleCommand(async () => await LoadQuestions(), true);
            ResetCommand = new SimpleCommand(async () => await Reset(), true);
        }

        public SimpleCommand LoadQuestionsCommand { get; private set; }

        public SimpleCommand ResetCommand { get; private set; }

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
            if (await Change(Questions != null && Questions.All(q => q.IsDate || !string.IsNullOrWhiteSpace(q.Text)), "Please answer every question and enter a new password.",
                () => AuthService.Instance.UpdatePasswordWithChallenge(Email.Trim(), NewPassword, Questions.Select(q => q.ToAnswer()).ToList())))
                Authenticator.Shared.AuthenticateAndStartInUIThread();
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
