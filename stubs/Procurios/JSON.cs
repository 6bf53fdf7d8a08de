// Replacement for Procurios.Public's JSON decoder: parses with Newtonsoft.Json into the plain shapes the
// decoder returns (List<object> for arrays, Dictionary<string, object> for objects, values as they are).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Procurios.Public
{
    public static class JSON
    {
        /// <summary>
        /// Null for null, empty or malformed text.
        /// </summary>
        public static object JsonDecode(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : ToPlain(JToken.Parse(json));
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
