// Stands in for the SimpleJSON library (namespace SimpleJSON). Working replacement: parsing is
// handed on to Newtonsoft.Json and each node wraps a JToken. A key or index that is not there gives
// a "missing" node (Value "", AsInt 0, equal to null), as SimpleJSON's lazily created nodes do.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>Entry point that parses JSON text into nodes.</summary>
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    /// <summary>A JSON value: object, array, string, number, bool, null, or a missing entry.</summary>
    public class JSONNode
    {
        private readonly JToken _token;

        internal JSONNode(JToken token)
        {
            _token = token;
        }

        /// <summary>Null for empty text or plain text without brackets, as SimpleJSON gives.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return null;
            }

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(aJSON)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Decimal;
                    return Wrap(JToken.ReadFrom(reader));
                }
            }
            catch (JsonReaderException e)
            {
                if (aJSON.IndexOf('{') < 0 && aJSON.IndexOf('[') < 0)
                {
                    return null;
                }

                throw new Exception("JSON Parse: " + e.Message, e);
            }
        }

        internal static JSONNode Wrap(JToken token)
        {
            return token is JArray ? new JSONArray((JArray)token) : new JSONNode(token);
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JObject obj = _token as JObject;
                JToken value;
                if (obj != null && aKey != null && obj.TryGetValue(aKey, out value))
                {
                    return Wrap(value);
                }

                return new JSONNode(null);
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                JArray array = _token as JArray;
                if (array != null && aIndex >= 0 && aIndex < array.Count)
                {
                    return Wrap(array[aIndex]);
                }

                JObject obj = _token as JObject;
                if (obj != null && aIndex >= 0 && aIndex < obj.Count)
                {
                    int i = 0;
                    foreach (JProperty property in obj.Properties())
                    {
                        if (i++ == aIndex)
                        {
                            return Wrap(property.Value);
                        }
                    }
                }

                return new JSONNode(null);
            }
        }

        /// <summary>Text of a string, number or bool; "null" for JSON null; "" otherwise.</summary>
        public string Value
        {
            get
            {
                JValue value = _token as JValue;
                if (value == null)
                {
                    return string.Empty;
                }

                switch (value.Type)
                {
                    case JTokenType.Null:
                        return "null";
                    case JTokenType.Boolean:
                        return (bool)value.Value ? "true" : "false";
                    case JTokenType.String:
                        return (string)value.Value;
                    default:
                        return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public int Count
        {
            get
            {
                JContainer container = _token as JContainer;
                return container == null ? 0 : container.Count;
            }
        }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }

                return (int)AsDouble;
            }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        /// <summary>The array, an empty array for a missing entry, null for any other value.</summary>
        public JSONArray AsArray
        {
            get
            {
                if (_token == null)
                {
                    return new JSONArray(new JArray());
                }

                return this as JSONArray;
            }
        }

        /// <summary>Compact JSON text; "" for a missing entry.</summary>
        public override string ToString()
        {
            return _token == null ? string.Empty : _token.ToString(Formatting.None);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && !ReferenceEquals(a, null) && a._token == null)
            {
                return true;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>A JSON array node.</summary>
    public class JSONArray : JSONNode
    {
        internal JSONArray(JArray array) : base(array)
        {
        }
    }
}
