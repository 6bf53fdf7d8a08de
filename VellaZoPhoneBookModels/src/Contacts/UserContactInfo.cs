/*
 * Holds one user's favourite and recent contacts and teams as arrays of long values, beside lists
 * of Person and Team records. No member is initialised, so all start null.
 */
using System.Collections.Generic;

namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    public class UserContactInfo
    {
        public long CurrentUserId { get; set; }
        public long[] FavouriteContacts { get; set; }
        public long[] FavouriteTeams { get; set; }
        public long[] RecentContacts { get; set; }
        public long[] RecentTeams { get; set; }
        public List<Person> People { get; set; }
        public List<Team> Teams { get; set; }
    }
}
