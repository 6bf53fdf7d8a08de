/*
 * Gives phone book services a base that looks up a device security helper when constructed and
 * sends each HTTP request through one shared authentication service instance.
 */
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace VellaZo.PhoneBook.Services
{
    public abstract class PhoneBookSvcBaseModernHttp
    {
        public PhoneBookSvcBaseModernHttp()
        {
            DeviceSecurity = DependencyService.Get<IDeviceSecurity>();
        }

        public IDeviceSecurity DeviceSecurity { get; set; }

        /// <summary>
        /// Passes every argument through unchanged and returns the awaited result, so the defaults
        /// of no query, no body and no zipping are set here.
        /// </summary>
        protected async Task<ApiResponse<T>> Execute<T>(string path, HttpMethod method, Dictionary<string, string> queryStringParams = null, object body = null, bool zipContent = false)
        {
            return await AuthService.Instance.Execute<T>(path, method, queryStringParams, body, zipContent);
        }
    }
}
