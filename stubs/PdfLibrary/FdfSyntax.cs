// Part of the PDF library stand-in (see Library.cs): reads and writes the PDF syntax an FDF file is
// made of, which PDFsharp's reader does not take (an FDF file has no cross-reference table).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// Objects: dictionaries (keys without the slash, in file order), lists, names (FdfSyntax.Name),
    /// text (strings), numbers (double), booleans, null, references (FdfSyntax.Reference) and
    /// streams (FdfSyntax.Stream).
    /// </summary>
    internal class FdfSyntax
    {
        internal sealed class Name
        {
            public Name(string value) { Value = value; }
            public string Value { get; }
            public override string ToString() => Value;
        }

        internal sealed class Reference
        {
            public Reference(int number) { Number = number; }
            public int Number { get; }
        }

        internal sealed class Stream
        {
            public Stream(Dictionary<string, object> dictionary, byte[] data) { Dictionary = dictionary; Data = data; }
            public Dictionary<string, object> Dictionary { get; }
            public byte[] Data { get; }
        }

        private readonly byte[] _data;
        private int _position;

        private FdfSyntax(byte[] data)
        {
            _data = data;
        }

        /// <summary> The numbered objects of the file and its trailer dictionary. </summary>
        public static Dictionary<int, object> Read(byte[] data, out Dictionary<string, object> trailer)
        {
            var reader = new FdfSyntax(data);
            var objects = new Dictionary<int, object>();
            trailer = null;
            while (reader.SkipSpace())
            {
                int start = reader._position;
                string token = reader.PeekWord();
                if (token == "trailer")
                {
                    reader._position += token.Length;
                    trailer = reader.ReadValue() as Dictionary<string, object>;
                    continue;
                }
                if (token.Length > 0 && char.IsDigit(token[0]))
                {
                    object number = reader.ReadValue();
                    reader.SkipSpace();
                    object generation = reader.ReadValue();
                    reader.SkipSpace();
                    if (number is double n && generation is double && reader.PeekWord() == "obj")
                    {
                        reader._position += 3;
                        object value = reader.ReadValue();
                        reader.SkipSpace();
                        if (reader.PeekWord() == "stream" && value is Dictionary<string, object> dictionary) value = reader.ReadStream(dictionary, objects);
                        objects[(int)n] = value;
                        reader.SkipSpace();
                        if (reader.PeekWord() == "endobj") reader._position += 6;
                        continue;
                    }
                    reader._position = start;
                }
                reader._position = start + Math.Max(1, token.Length);
            }
            if (trailer == null) throw new InvalidDataException("The FDF data has no trailer.");
            return objects;
        }

        /// <summary> Writes an FDF file: the objects in number order, then the trailer naming the root. </summary>
        public static byte[] Write(IDictionary<int, object> objects, int root)
        {
            using (var output = new MemoryStream())
            {
                void Put(string text) { byte[] bytes = Latin1(text); output.Write(bytes, 0, bytes.Length); }
                Put("%FDF-1.2\n%\u00e2\u00e3\u00cf\u00d3\n");
                foreach (KeyValuePair<int, object> item in objects.OrderBy(item => item.Key))
                {
                    Put(item.Key.ToString(CultureInfo.InvariantCulture) + " 0 obj\n");
                    if (item.Value is Stream stream)
                    {
                        stream.Dictionary["Length"] = (double)stream.Data.Length;
                        Put(Format(stream.Dictionary) + "\nstream\n");
                        output.Write(stream.Data, 0, stream.Data.Length);
                        Put("\nendstream");
                    }
                    else Put(Format(item.Value));
                    Put("\nendobj\n");
                }
                Put("trailer\n<</Root " + root.ToString(CultureInfo.InvariantCulture) + " 0 R>>\n%%EOF\n");
                return output.ToArray();
            }
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case null: return "null";
                case bool flag: return flag ? "true" : "false";
                case double number: return number == Math.Floor(number) && Math.Abs(number) < 1e15 ? ((long)number).ToString(CultureInfo.InvariantCulture) : number.ToString("0.######", CultureInfo.InvariantCulture);
                case Name name: return "/" + EscapeName(name.Value);
                case Reference reference: return reference.Number.ToString(CultureInfo.InvariantCulture) + " 0 R";
                case string text: return FormatString(text);
                case List<object> list: return "[" + string.Join(" ", list.Select(Format)) + "]";
                case Dictionary<string, object> dictionary:
                    return "<<" + string.Concat(dictionary.Select(entry => "/" + EscapeName(entry.Key) + " " + Format(entry.Value))) + ">>";
                default: return "null";
            }
        }

        /// <summary> Plain ASCII text as a literal string; other text as UTF-16BE with a byte order mark. </summary>
        private static string FormatString(string text)
        {
            if (text.All(c => c >= 32 && c < 127 || c == '\n' || c == '\r' || c == '\t'))
            {
                var literal = new StringBuilder("(");
                foreach (char c in text)
                {
                    if (c == '(' || c == ')' || c == '\\') literal.Append('\\');
                    literal.Append(c == '\n' ? "\\n" : c == '\r' ? "\\r" : c == '\t' ? "\\t" : c.ToString());
                }
                return literal.Append(')').ToString();
            }
            var hex = new StringBuilder("<FEFF");
            foreach (char c in text) hex.Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
            return hex.Append('>').ToString();
        }

        private static string EscapeName(string name)
        {
            var escaped = new StringBuilder();
            foreach (char c in name)
            {
                if (c <= 32 || c >= 127 || "()<>[]{}/%#".IndexOf(c) >= 0) escaped.Append('#').Append(((int)c & 0xFF).ToString("X2", CultureInfo.InvariantCulture));
                else escaped.Append(c);
            }
            return escaped.ToString();
        }

        private static byte[] Latin1(string text)
        {
            return Encoding.Latin1.GetBytes(text);
        }

        #region Reading
        private bool SkipSpace()
        {
            while (_position < _data.Length)
            {
                byte b = _data[_position];
                if (b == '%')
                {
                    while (_position < _data.Length && _data[_position] != '\n' && _data[_position] != '\r') _position++;
                }
                else if (b == ' ' || b == '\n' || b == '\r' || b == '\t' || b == '\f' || b == 0) _position++;
                else return true;
            }
            return false;
        }

        private static bool IsDelimiter(byte b)
        {
            return b == ' ' || b == '\n' || b == '\r' || b == '\t' || b == '\f' || b == 0 || "()<>[]{}/%".IndexOf((char)b) >= 0;
        }

        private string PeekWord()
        {
            int end = _position;
            while (end < _data.Length && !IsDelimiter(_data[end])) end++;
            return Encoding.ASCII.GetString(_data, _position, end - _position);
        }

        private object ReadValue()
        {
            SkipSpace();
            if (_position >= _data.Length) return null;
            byte b = _data[_position];
            if (b == '/') return new Name(ReadName());
            if (b == '(') return ReadLiteral();
            if (b == '<' && _position + 1 < _data.Length && _data[_position + 1] == '<')
            {
                _position += 2;
                var dictionary = new Dictionary<string, object>();
                while (SkipSpace() && !(_data[_position] == '>' && _position + 1 < _data.Length && _data[_position + 1] == '>'))
                {
                    if (_data[_position] != '/') { _position++; continue; }
                    string key = ReadName();
                    dictionary[key] = ReadValue();
                }
                _position += 2;
                return dictionary;
            }
            if (b == '<') return ReadHex();
            if (b == '[')
            {
                _position++;
                var list = new List<object>();
                while (SkipSpace() && _data[_position] != ']') list.Add(ReadValue());
                _position++;
                return list;
            }
            string word = PeekWord();
            if (word.Length == 0)
            {
                _position++;
                return null;
            }
            _position += word.Length;
            if (word == "true" || word == "false") return word == "true";
            if (word == "null") return null;
            if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                // "n g R" is a reference.
                int mark = _position;
                SkipSpace();
                string generation = PeekWord();
                if (number == Math.Floor(number) && generation.Length > 0 && generation.All(char.IsDigit))
                {
                    _position += generation.Length;
                    SkipSpace();
                    if (PeekWord() == "R")
                    {
                        _position += 1;
                        return new Reference((int)number);
                    }
                }
                _position = mark;
                return number;
            }
            return word;
        }

        private string ReadName()
        {
            _position++;
            var name = new StringBuilder();
            while (_position < _data.Length && !IsDelimiter(_data[_position]))
            {
                if (_data[_position] == '#' && _position + 2 < _data.Length)
                {
                    name.Append((char)Convert.ToByte(Encoding.ASCII.GetString(_data, _position + 1, 2), 16));
                    _position += 3;
                }
                else name.Append((char)_data[_position++]);
            }
            return name.ToString();
        }

        private string ReadLiteral()
        {
            _position++;
            var bytes = new List<byte>();
            int depth = 1;
            while (_position < _data.Length)
            {
                byte b = _data[_position++];
                if (b == '\\' && _position < _data.Length)
                {
                    byte next = _data[_position++];
                    switch (next)
                    {
                        case (byte)'n': bytes.Add((byte)'\n'); break;
                        case (byte)'r': bytes.Add((byte)'\r'); break;
                        case (byte)'t': bytes.Add((byte)'\t'); break;
                        case (byte)'b': bytes.Add(8); break;
                        case (byte)'f': bytes.Add(12); break;
                        case (byte)'\r': if (_position < _data.Length && _data[_position] == '\n') _position++; break;
                        case (byte)'\n': break;
                        default:
                            if (next >= '0' && next <= '7')
                            {
                                int value = next - '0';
                                for (int count = 0; count < 2 && _position < _data.Length && _data[_position] >= '0' && _data[_position] <= '7'; count++)
                                    value = value * 8 + (_data[_position++] - '0');
                                bytes.Add((byte)value);
                            }
                            else bytes.Add(next);
                            break;
                    }
                    continue;
                }
                if (b == '(') depth++;
                if (b == ')' && --depth == 0) break;
                bytes.Add(b);
            }
            return Decode(bytes.ToArray());
        }

        private string ReadHex()
        {
            _position++;
            var digits = new StringBuilder();
            while (_position < _data.Length && _data[_position] != '>')
            {
                char c = (char)_data[_position++];
                if (Uri.IsHexDigit(c)) digits.Append(c);
            }
            _position++;
            if (digits.Length % 2 == 1) digits.Append('0');
            var bytes = new byte[digits.Length / 2];
            for (int index = 0; index < bytes.Length; index++) bytes[index] = Convert.ToByte(digits.ToString(index * 2, 2), 16);
            return Decode(bytes);
        }

        /// <summary> UTF-16BE (with its byte order mark) or UTF-8 (with its mark) text, else PDFDocEncoding read as Latin-1. </summary>
        private static string Decode(byte[] bytes)
        {
            if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);
            if (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
            return Encoding.Latin1.GetString(bytes);
        }

        private Stream ReadStream(Dictionary<string, object> dictionary, Dictionary<int, object> objects)
        {
            _position += 6;
            if (_position < _data.Length && _data[_position] == '\r') _position++;
            if (_position < _data.Length && _data[_position] == '\n') _position++;
            int length = dictionary.TryGetValue("Length", out object value) && value is double number ? (int)number : -1;
            if (length < 0 || _position + length > _data.Length)
            {
                int end = IndexOf("endstream", _position);
                length = (end < 0 ? _data.Length : end) - _position;
            }
            byte[] data = new byte[length];
            Array.Copy(_data, _position, data, 0, length);
            _position += length;
            int close = IndexOf("endstream", _position);
            if (close >= 0) _position = close + 9;
            return new Stream(dictionary, data);
        }

        private int IndexOf(string word, int from)
        {
            byte[] pattern = Encoding.ASCII.GetBytes(word);
            for (int index = from; index <= _data.Length - pattern.Length; index++)
            {
                int match = 0;
                while (match < pattern.Length && _data[index + match] == pattern[match]) match++;
                if (match == pattern.Length) return index;
            }
            return -1;
        }
        #endregion
    }
}
