using System;

namespace VellaZo.PhoneBook.Data.Models.Contacts
{
    /// <summary>
    /// What people and teams share: favourites and recents are kept by ID and runtime type.
    /// </summary>
    public abstract class ContactBase
    {
        public long ID { get; set; }

        public bool IsFavourite { get; set; }

        public DateTime LastAccessed { get; set; }
    }
}
