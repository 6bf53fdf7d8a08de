// Replacement for XLabs.Platform (not served by NuGet): the e-mail and phone services. The e-mail composer
// and the dialer are device apps: these stand-ins record the draft or the number instead of opening them.
using System.Collections.Generic;

namespace XLabs.Platform.Services
{
    public interface IPhoneService
    {
        void DialNumber(string number);
    }

    public class PhoneService : IPhoneService
    {
        public static readonly List<string> Dialled = new List<string>();

        public void DialNumber(string number)
        {
            Dialled.Add(number);
        }
    }
}

namespace XLabs.Platform.Services.Email
{
    public interface IEmailService
    {
        bool CanSend { get; }

        void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments = null);
    }

    public class EmailService : IEmailService
    {
        public static readonly List<string[]> Drafts = new List<string[]>();

        public bool CanSend
        {
            get { return true; }
        }

        public void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments = null)
        {
            Drafts.Add(new[] { to, subject, body });
        }
    }
}
