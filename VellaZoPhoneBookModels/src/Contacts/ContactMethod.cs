/*
 * One way to reach a contact: the method kind, a display label and the raw value.
 */
namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    public class ContactMethod
    {
        public string Method { get; set; }
        public string DisplayText { get; set; }
        public string Value { get; set; }
    }
}
