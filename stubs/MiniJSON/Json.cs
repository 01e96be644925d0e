// Stand-in for MiniJSON (Calvin Rien's Json.cs): a JSON reader and writer. Deserialize gives Dictionary<string,object>,
// List<object>, long (whole numbers), double, bool, string or null (also for null or malformed text); Serialize writes
// IDictionary, IList, strings, numbers (invariant culture), bool and null, and any other object as its ToString() string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                return new Parser(json).ParseValue();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                bool first = true;
                builder.Append('{');
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                bool first = true;
                builder.Append('[');
                foreach (object item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    WriteValue(builder, item);
                    first = false;
                }
                builder.Append(']');
            }
            else if (value is char)
            {
                WriteString(builder, value.ToString());
            }
            else if (value is float)
            {
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short
                     || value is ushort || value is ulong)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is double || value is decimal)
            {
                builder.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c >= 32 && c <= 126)
                        {
                            builder.Append(c);
                        }
                        else
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        // Reads one value from the start of the text (what follows it is ignored, as MiniJSON does).
        private sealed class Parser
        {
            private readonly string _json;
            private int _index;

            public Parser(string json)
            {
                _json = json;
            }

            public object ParseValue()
            {
                SkipWhitespace();
                char c = Peek();
                switch (c)
                {
                    case '{':
                        return ParseObject();
                    case '[':
                        return ParseArray();
                    case '"':
                        return ParseString();
                    case 't':
                        return ParseWord("true", true);
                    case 'f':
                        return ParseWord("false", false);
                    case 'n':
                        return ParseWord("null", null);
                }
                if (c == '-' || (c >= '0' && c <= '9'))
                {
                    return ParseNumber();
                }
                throw new FormatException("Unexpected character in JSON at " + _index);
            }

            private Dictionary<string, object> ParseObject()
            {
                Dictionary<string, object> table = new Dictionary<string, object>();
                _index++;
                SkipWhitespace();
                if (Peek() == '}')
                {
                    _index++;
                    return table;
                }
                while (true)
                {
                    SkipWhitespace();
                    if (Peek() != '"')
                    {
                        throw new FormatException("Expected a key in JSON at " + _index);
                    }
                    string key = ParseString();
                    SkipWhitespace();
                    Expect(':');
                    table[key] = ParseValue();
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _index++;
                        continue;
                    }
                    Expect('}');
                    return table;
                }
            }

            private List<object> ParseArray()
            {
                List<object> array = new List<object>();
                _index++;
                SkipWhitespace();
                if (Peek() == ']')
                {
                    _index++;
                    return array;
                }
                while (true)
                {
                    array.Add(ParseValue());
                    SkipWhitespace();
                    if (Peek() == ',')
                    {
                        _index++;
                        continue;
                    }
                    Expect(']');
                    return array;
                }
            }

            private string ParseString()
            {
                StringBuilder builder = new StringBuilder();
                _index++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            if (_index + 4 > _json.Length)
                            {
                                throw new FormatException("Short \\u escape in JSON");
                            }
                            builder.Append((char)int.Parse(_json.Substring(_index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            _index += 4;
                            break;
                        default: builder.Append(c); break;
                    }
                }
            }

            private object ParseNumber()
            {
                int start = _index;
                while (_index < _json.Length && "0123456789+-.eE".IndexOf(_json[_index]) >= 0)
                {
                    _index++;
                }
                string number = _json.Substring(start, _index - start);
                long whole;
                if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0
                    && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    return whole;
                }
                double real;
                if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    return real;
                }
                throw new FormatException("Bad number in JSON: " + number);
            }

            private object ParseWord(string word, object value)
            {
                if (string.CompareOrdinal(_json, _index, word, 0, word.Length) != 0)
                {
                    throw new FormatException("Unexpected word in JSON at " + _index);
                }
                _index += word.Length;
                return value;
            }

            private void SkipWhitespace()
            {
                while (_index < _json.Length && char.IsWhiteSpace(_json[_index]))
                {
                    _index++;
                }
            }

            private char Peek()
            {
                return _index < _json.Length ? _json[_index] : '\0';
            }

            private char Next()
            {
                if (_index >= _json.Length)
                {
                    throw new FormatException("Unexpected end of JSON");
                }
                return _json[_index++];
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                {
                    throw new FormatException("Expected '" + c + "' in JSON at " + _index);
                }
                _index++;
            }
        }
    }
}
