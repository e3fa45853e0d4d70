// Stand-in for the vendor's client library and feed server (wire format shared by both); not the
// real protocol. One JSON object per line, UTF-8, "\n" terminated. Requests:
// {"type":"GetHistory","id":7,...arguments}; answers: {"type":"HistoryOHLCResult","id":7,
// "comment":"...","data":{...result object...}}. Realtime answers carry id 0. Times travel as
// wall-clock ISO text without offset (the kind of a DateTime is dropped).
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace nimbleStreamClient
{
    internal static class Protocol
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        internal static JObject Parse(string line)
        {
            return JsonConvert.DeserializeObject<JObject>(line, Settings);
        }

        internal static JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }

        internal static T Get<T>(JObject message, string name)
        {
            JToken token = message[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return default(T);
            }
            return token.ToObject<T>(Serializer);
        }

        /// <summary>Writes one message as one line; the lock serializes writers of one socket.</summary>
        internal static void Write(TextWriter writer, object writeLock, JObject message)
        {
            string line = message.ToString(Formatting.None) + "\n";
            lock (writeLock)
            {
                writer.Write(line);
                writer.Flush();
            }
        }
    }
}
