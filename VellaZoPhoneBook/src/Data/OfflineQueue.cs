using System.Collections.Generic;
using Newtonsoft.Json;
using VellaZo.PhoneBook.Data.Models.Contacts;

namespace VellaZo.PhoneBook.Data
{
    /// <summary>
    /// Changes made while offline, kept until the server takes them. Contacts are stored with their
    /// type, so they come back from the file as Person and Team.
    /// </summary>
    public class OfflineQueue
    {
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public List<ContactBase> RecentContacts { get; set; } = new List<ContactBase>();

        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public List<ContactBase> FavouriteContacts { get; set; } = new List<ContactBase>();

        public List<long> ReadAlerts { get; set; } = new List<long>();

        /// <summary>
        /// Number of reads per story ID.
        /// </summary>
        public Dictionary<long, int> ReadStories { get; set; } = new Dictionary<long, int>();

        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
    }
}
