using System.Collections.Generic;

namespace VellaZo.PhoneBook.Models.Contacts
{
    public class Team
    {
        /// <summary>
        /// ContactMethods starts empty rather than null, but the setter can still assign null.
        /// </summary>
        public Team()
        {
            ContactMethods = new List<ContactMethod>();
        }

        public long ID { get; set; }

        public bool IsActive { get; set; }

        public string Name { get; set; }

        public string T3Code { get; set; }

        public List<ContactMethod> ContactMethods { get; set; }
    }
}
