/*
 * Stores any object in the session as a JSON string and reads it back; a missing key yields
 * default(T), null for reference types, rather than an exception.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace CalviVel.Infrastructure
{
    public static class SessionExtensions
    {
        public static void SetJson(this ISession session, string key, object value)
        {
            session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static T GetJson<T>(this ISession session, string key)
        {
            var sessionData = session.GetString(key);
            return sessionData == null ? default(T) : JsonConvert.DeserializeObject<T>(sessionData);
        }
    }
}
