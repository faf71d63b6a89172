/*
 * Collects header name and value pairs that SendHttpRequest copies onto the client's default
 * headers; every subclass setter goes through Add.
 */
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Api.Headers
{
    public abstract class BaseApiHeader
    {
        private readonly Dictionary<string , string> _dictionary = new Dictionary<string , string>();
        public List<KeyValuePair<string , string>> All => _dictionary.ToList();

        public bool HasHeaders() => All.Count > 0;
        
        protected void Add(string key , string value)
        {
            // Null or empty removes the key, and a second non-empty value for a key already
            // present makes Dictionary.Add throw.
            if (string.IsNullOrEmpty(value))
            {
                if (_dictionary.ContainsKey(key))
                {
                    _dictionary.Remove(key);
                }

                return;
            }
            
            _dictionary.Add(key, value);
        }
    }
}
