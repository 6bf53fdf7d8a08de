/*
 * A single named setting, with its value held as a string.
 */
namespace VellaZo.PhoneBook.Data.Models.Settings
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
