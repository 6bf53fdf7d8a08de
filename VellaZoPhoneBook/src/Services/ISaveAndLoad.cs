namespace VellaZo.PhoneBook.Services
{
    /// <summary>
    /// Text files in the app's storage on the device; a missing file loads as null.
    /// </summary>
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);

        string LoadText(string filename);
    }
}
