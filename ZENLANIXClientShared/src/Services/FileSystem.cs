using System.IO;
using Newtonsoft.Json;

namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Reads and writes objects as JSON files in a file system.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// A missing file gives default(T).
        /// </summary>
        public static T GetJson<T>(IFileSystem fs, string file, FileFlags access)
        {
            if (!fs.File.Exists(file))
                return default(T);
            using (var reader = new StreamReader(fs.File.OpenStream(file, access)))
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
        }

        public static void SetJson<T>(IFileSystem fs, string file, T value, FileFlags access)
        {
            using (var writer = new StreamWriter(fs.File.OpenStream(file, access)))
                writer.Write(JsonConvert.SerializeObject(value));
        }
    }
}
