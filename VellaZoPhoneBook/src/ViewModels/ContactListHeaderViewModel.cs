/*
 * Two settable strings with no logic and no change notification.
 */
namespace VellaZo.PhoneBook.ViewModels
{
    public class ContactListHeaderViewModel
    {
        public string Heading { get; set; }
        public string GroupSummary { get; set; }
    }
}
