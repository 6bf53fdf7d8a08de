/*
 * Plain settable properties pairing one contact entity with search, grouping, detail and sort
 * values, with no logic and no change notification.
 */
using VellaZo.PhoneBook.Data.Models.Contacts;

namespace VellaZo.PhoneBook.ViewModels
{
    public class ContactSummaryViewModel
    {
        public ContactBase Entity { get; set; }
        public string SearchText { get; set; }
        public string GroupName { get; set; }
        public string GroupSummary { get; set; }
        public string PrimaryDetail { get; set; }
        public string SecondaryDetail { get; set; }

        public int SortOrder { get; set; }
    }
}
