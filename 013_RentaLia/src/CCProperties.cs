using System;
using System.Collections.Generic;

namespace RentaLia
{
    /// <summary>
    /// The parts of a certificate name such as "CN=Example, O=Org, C=US", split on the given
    /// separator; the indexer gives a part's value, or an empty string when the name lacks it.
    /// </summary>
    public class CCProperties
    {
        private readonly Dictionary<string, string> _parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CCProperties(string text, string separator)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (var part in text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                if (equals <= 0) continue;
                var key = part.Substring(0, equals).Trim();
                // The first occurrence wins, as the most specific part comes first.
                if (!_parts.ContainsKey(key)) _parts[key] = part.Substring(equals + 1).Trim();
            }
        }

        public string this[string key] => _parts.TryGetValue(key, out var value) ? value : string.Empty;
    }
}
