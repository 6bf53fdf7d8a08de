using System;
using System.IO;
using VellaZo.PhoneBook.Services;

namespace VellaZo.PhoneBook.Droid
{
    /// <summary>
    /// Text files in the app's private storage.
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        public void SaveText(string filename, string text)
        {
            File.WriteAllText(PathOf(filename), text);
        }

        public string LoadText(string filename)
        {
            var path = PathOf(filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static string PathOf(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
        }
    }
}
