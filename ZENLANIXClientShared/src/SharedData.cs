using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace ZENLANIX.Client.Shared
{
    /// <summary>
    /// The signed-in user's data, kept on the device across starts: the device token, the email and
    /// a hash of the PIN.
    /// </summary>
    public static class SharedData
    {
        public static string DeviceAuthToken
        {
            get { return GlobalSharedData.Get(nameof(DeviceAuthToken)); }
            set { GlobalSharedData.Set(nameof(DeviceAuthToken), value); }
        }

        public static string UserEmail
        {
            get { return GlobalSharedData.Get(nameof(UserEmail)); }
            set { GlobalSharedData.Set(nameof(UserEmail), value); }
        }

        /// <summary>
        /// The name read from the email, e.g. "jane.citizen@company.example" gives "Jane Citizen".
        /// </summary>
        public static string InferredName
        {
            get
            {
                var email = UserEmail;
                if (string.IsNullOrEmpty(email))
                    return email;
                var words = email.Split('@')[0].Split('.', '_', '-').Where(w => w.Length > 0);
                return string.Join(" ", words.Select(w => char.ToUpper(w[0]) + w.Substring(1)));
            }
        }

        /// <summary>
        /// Null forgets the PIN.
        /// </summary>
        public static void SetPin(string pin)
        {
            GlobalSharedData.Set("PinHash", pin == null ? null : Hash(pin));
        }

        public static bool MatchPin(string pin)
        {
            var hash = GlobalSharedData.Get("PinHash");
            return hash != null && pin != null && hash == Hash(pin);
        }

        private static string Hash(string pin)
        {
            using (var sha = SHA256.Create())
                return System.Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(pin)));
        }
    }

    /// <summary>
    /// Holds the shared data read from the device's file in memory; ClearCache drops that copy so
    /// it is read again.
    /// </summary>
    public static class GlobalSharedData
    {
        private const string DataFile = "shared_data.json";
        private static readonly object locker = new object();
        private static Dictionary<string, string> values;

        private static IFileSystem Folder
        {
            get { return DependencyService.Get<IDeviceFolders>().AppData; }
        }

        public static void ClearCache()
        {
            lock (locker)
                values = null;
        }

        internal static string Get(string key)
        {
            lock (locker)
            {
                string value;
                Load().TryGetValue(key, out value);
                return value;
            }
        }

        internal static void Set(string key, string value)
        {
            lock (locker)
            {
                if (value == null)
                    Load().Remove(key);
                else
                    Load()[key] = value;
                FileSystem.SetJson(Folder, DataFile, values, FileFlags.Write);
            }
        }

        private static Dictionary<string, string> Load()
        {
            return values ?? (values = FileSystem.GetJson<Dictionary<string, string>>(Folder, DataFile, FileFlags.Read) ?? new Dictionary<string, string>());
        }
    }
}
