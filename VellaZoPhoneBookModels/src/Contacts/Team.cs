/*
 * A team contact with its own contact methods and member people. The constructor creates an empty
 * ContactMethods list but leaves Members null until it is assigned.
 */
using System.Collections.Generic;

namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    public class Team : ContactBase
    {
        public Team()
        {
            ContactMethods = new List<ContactMethod>();
        }

        public bool IsActive { get; set; }

        public string Name { get; set; }

        public string T3Code { get; set; }

        public List<ContactMethod> ContactMethods { get; set; }

        public List<Person> Members { get; set; }
    }
}
