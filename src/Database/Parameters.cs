using System.Collections;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// The named values of one command. A name binds with or without its leading "@".
    /// </summary>
    public class Parameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            _parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
