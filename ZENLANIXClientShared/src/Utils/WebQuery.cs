using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZENLANIX.Client.Shared.Utils
{
    /// <summary>
    /// One request to the server: query string, JSON body, headers and client certificate. A
    /// response other than success surfaces as a WebException carrying the HttpWebResponse.
    /// </summary>
    public class WebQuery
    {
        private readonly string url;
        private readonly Dictionary<string, string> query = new Dictionary<string, string>();
        private X509Certificate2 certificate;

        private WebQuery(string url)
        {
            this.url = url;
            Headers = new Dictionary<string, string>();
            Method = HttpMethod.Get;
        }

        public Dictionary<string, string> Headers { get; private set; }

        public HttpMethod Method { get; set; }

        /// <summary>
        /// Sent as JSON; null sends no body.
        /// </summary>
        public object Body { get; set; }

        public static WebQuery Create(string url)
        {
            return new WebQuery(url);
        }

        public void SetX509Cert(byte[] data, string password)
        {
            certificate = new X509Certificate2(data, password);
        }

        public void AddRange(Dictionary<string, string> values)
        {
            if (values == null)
                return;
            foreach (var value in values)
                query[value.Key] = value.Value;
        }

        public async Task<T> QueryJsonAsync<T>()
        {
            var queryString = string.Join("&", query.Select(q => WebUtility.UrlEncode(q.Key) + "=" + WebUtility.UrlEncode(q.Value ?? "")));
            var request = WebRequest.CreateHttp(queryString.Length == 0 ? url : url + "?" + queryString);
            request.Method = Method.Method;
            request.Accept = "application/json";
            foreach (var header in Headers)
                request.Headers[header.Key] = header.Value;
            if (certificate != null)
                request.ClientCertificates.Add(certificate);

            if (Body != null)
            {
                var content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Body));
                request.ContentType = "application/json";
                using (var stream = await request.GetRequestStreamAsync())
                    await stream.WriteAsync(content, 0, content.Length);
            }
            else if (Method != HttpMethod.Get)
            {
                request.ContentLength = 0;
            }

            using (var response = await request.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }
    }
}
