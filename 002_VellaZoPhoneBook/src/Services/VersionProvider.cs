using System;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Services;
using Xamarin.Forms;
using ZENLANIX.Client.Shared;
using Newtonsoft.Json;

namespace VellaZo.PhoneBook.Services
{
    public class VersionProvider : IVersionProvider
    {
        /// <summary>
        /// Hands the client-certificate data to the shared client library; the same string is
        /// returned on every call.
        /// </summary>
        public string GetCertData()
        {
            return "<CLIENT_CERTIFICATE_DATA>";
        }

        public string GetVersion()
        {
            throw new NotSupportedException();
        }
    }
}
