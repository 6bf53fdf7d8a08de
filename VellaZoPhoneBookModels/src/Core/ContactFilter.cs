namespace VellaZo.PhoneBook.Data.Models.Core
{
    /// <summary>
    /// The contact list's filters, in the order of the segmented control.
    /// </summary>
    public enum ContactFilter
    {
        All,
        Favs,
        Recents
    }
}
