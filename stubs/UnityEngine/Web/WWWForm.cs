// Stands in for UnityEngine.WWWForm.
// Working replacement: the fields as an application/x-www-form-urlencoded body.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>Form fields to POST with WWW.</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The encoded body: name=value pairs joined by '&amp;'.</summary>
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));

        /// <summary>A fresh dictionary each time, holding the body's Content-Type.</summary>
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" },
        };
    }

    /// <summary>The asset bundle cache: always ready.</summary>
    public static class Caching
    {
        public static bool ready => true;
    }
}
