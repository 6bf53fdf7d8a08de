/*
 * Bundles lists of people and teams with total counts. The constructor starts both lists empty, so
 * callers can add to them without null checks.
 */
using System.Collections.Generic;

namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    public class PhoneBookSummary
    {
        public PhoneBookSummary()
        {
            People = new List<Person>();
            Teams = new List<Team>();
        }

        public List<Person> People { get; set; }

        public List<Team> Teams { get; set; }

        public int TotalPeople { get; set; }

        public int TotalTeams { get; set; }
    }
}
