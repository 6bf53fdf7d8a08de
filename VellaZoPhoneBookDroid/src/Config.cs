/*
 * Stores a GCM registration in app settings as one newline-joined string and reads it back,
 * rejecting stale or incomplete entries. GCMTokenInfo.AsString turns the four fields into that
 * string and back. Config.GcmDeviceTokenInfo uses AsString to load and save the entry under
 * "Gcm.DeviceToken". The device's Android ID comes from the Forms context.
 */
using System;

namespace VellaZo.PhoneBook.Droid
{
    public class GCMTokenInfo
    {
        public string GoogleSenderId;
        public string TokenId;
        public string InstanceId;
        public DateTime RegistrationDate;
        /// <summary>
        /// These defaults stay in place whenever the AsString setter ignores its input.
        /// </summary>
        public GCMTokenInfo()
        {
            GoogleSenderId = Config.GcmSenderId;
            RegistrationDate = DateTime.Now;
        }
        public string AsString
        {
            // The fields are joined in the order sender, instance, token, then date in the
            // culture's "G" format, and the setter reads them back in that order.
            get { return String.Format("{0}\n{1}\n{2}\n{3:G}", GoogleSenderId, InstanceId, TokenId, RegistrationDate); }
            set
            {
                if (value == null)
                    return;
                var tokens = value.Split('\n');
                // Any field containing a newline changes the part count, so such a string is
                // ignored on read.
                if (tokens.Length != 4)
                    return;
                GoogleSenderId = tokens[0];
                InstanceId = tokens[1];
                TokenId = tokens[2];
                // If parsing fails, RegistrationDate becomes DateTime.MinValue rather than keeping
                // the constructor's value.
                DateTime.TryParse(tokens[3], out RegistrationDate);
            }
        }
    }

    public static class Config
    {
        public const string GcmSenderId = "YOUR_GCM_SENDER_ID";

        public const string ExtraKeys_AlertId = "AlerId";

        public static string UniqueDeviceID
        {
            get
            {
                return Android.Provider.Settings.Secure.GetString(Xamarin.Forms.Forms.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
        }

        public static GCMTokenInfo GcmDeviceTokenInfo
        {
            get
            {
                var deviceTokenStr = App.Instance.Svc.GetSetting("Gcm.DeviceToken", null);
                if (String.IsNullOrEmpty(deviceTokenStr))
                    return null;
                var tokenInfo = new GCMTokenInfo();
                tokenInfo.AsString = deviceTokenStr;
                // An entry saved under a different sender id is treated as if no token were
                // stored.
                if (tokenInfo.GoogleSenderId != Config.GcmSenderId)
                    return null; // old version
                if (tokenInfo.GoogleSenderId == null || tokenInfo.TokenId == null)
                    return null;
                return tokenInfo;
            }
            set
            {
                // Assigning null passes null to SaveSetting.
                App.Instance.Svc.SaveSetting("Gcm.DeviceToken", value?.AsString);
            }
        }
    }
}
