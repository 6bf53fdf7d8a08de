using System.Collections.Generic;
using Newtonsoft.Json;

namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    public class Person : ContactBase
    {
        public Person()
        {
            ContactMethods = new List<ContactMethod>();
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name => $"{FirstName} {LastName}";

        public string Role { get; set; }

        public string T4Code { get; set; }

        public long? TeamId { get; set; }

        /// <summary>
        /// Linked on the device from TeamId; not stored, since the team lists its members.
        /// </summary>
        [JsonIgnore]
        public Team Team { get; set; }

        public bool IsActive { get; set; }

        public List<ContactMethod> ContactMethods { get; set; }
    }
}
