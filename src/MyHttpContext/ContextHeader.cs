using System.Collections.Generic;
using System.Threading;

namespace PELDEBEX.ServerCluster.MyHttpContext
{
    /// <summary>
    /// The headers of the current call, which the server sets for each call; they flow with the
    /// call and not to other calls.
    /// </summary>
    public static class ContextHeader
    {
        private static readonly AsyncLocal<IReadOnlyDictionary<string, object>> _headers = new AsyncLocal<IReadOnlyDictionary<string, object>>();

        /// <summary>
        /// The header's value, or the type's default where the call has none.
        /// </summary>
        public static T GetHeader<T>(string key)
        {
            return _headers.Value != null && _headers.Value.TryGetValue(key, out var value) ? (T)value : default;
        }

        public static void SetHeader(string key, object value)
        {
            var headers = _headers.Value == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(_headers.Value);
            headers[key] = value;
            _headers.Value = headers;
        }
    }
}
