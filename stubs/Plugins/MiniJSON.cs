// Stand-in for MiniJSON (MiniJSON.Json): JSON text to Dictionary<string,object> / List<object> / string / int (long if larger) / double / bool / null, and back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not valid JSON. Numbers are read leniently, as the game's data writes them ("-.02").
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			int at = 0;
			try {
				object v = Read(json, ref at);
				Skip(json, ref at);
				return at == json.Length ? v : null;
			} catch (FormatException) { return null; } catch (IndexOutOfRangeException) { return null; }
		}

		static void Skip(string j, ref int at) { while (at < j.Length && char.IsWhiteSpace(j[at])) at++; }

		static object Read(string j, ref int at)
		{
			Skip(j, ref at);
			char c = j[at];
			if (c == '{') {
				Dictionary<string, object> d = new Dictionary<string, object>();
				at++; Skip(j, ref at);
				if (j[at] == '}') { at++; return d; }
				while (true) {
					Skip(j, ref at);
					if (j[at] != '"') throw new FormatException();
					string key = ReadString(j, ref at);
					Skip(j, ref at);
					if (j[at++] != ':') throw new FormatException();
					d[key] = Read(j, ref at);
					Skip(j, ref at);
					char n = j[at++];
					if (n == '}') return d;
					if (n != ',') throw new FormatException();
				}
			}
			if (c == '[') {
				List<object> l = new List<object>();
				at++; Skip(j, ref at);
				if (j[at] == ']') { at++; return l; }
				while (true) {
					l.Add(Read(j, ref at));
					Skip(j, ref at);
					char n = j[at++];
					if (n == ']') return l;
					if (n != ',') throw new FormatException();
				}
			}
			if (c == '"') return ReadString(j, ref at);
			int start = at;
			while (at < j.Length && ",]} \t\r\n".IndexOf(j[at]) < 0) at++;
			string word = j.Substring(start, at - start);
			if (word == "true") return true;
			if (word == "false") return false;
			if (word == "null") return null;
			// An integer that fits in int comes back as int in this stub, and only larger ones as
			// long, unlike MiniJSON, which gives long for every integer.
			if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ln)) return ln >= int.MinValue && ln <= int.MaxValue ? (object)(int)ln : ln;
			return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static string ReadString(string j, ref int at)
		{
			StringBuilder sb = new StringBuilder();
			at++;
			while (j[at] != '"') {
				char c = j[at++];
				if (c != '\\') { sb.Append(c); continue; }
				c = j[at++];
				switch (c) {
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u': sb.Append((char)Convert.ToInt32(j.Substring(at, 4), 16)); at += 4; break;
				default: sb.Append(c); break;
				}
			}
			at++;
			return sb.ToString();
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object v)
		{
			if (v == null) sb.Append("null");
			else if (v is string s) WriteString(sb, s);
			else if (v is char c) WriteString(sb, c.ToString());
			else if (v is bool b) sb.Append(b ? "true" : "false");
			else if (v is IDictionary d) {
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry en in d) {
					if (!first) sb.Append(',');
					first = false;
					WriteString(sb, en.Key.ToString());
					sb.Append(':');
					Write(sb, en.Value);
				}
				sb.Append('}');
			}
			else if (v is IEnumerable list) {
				sb.Append('[');
				bool first = true;
				foreach (object o in list) {
					if (!first) sb.Append(',');
					first = false;
					Write(sb, o);
				}
				sb.Append(']');
			}
			else if (v is float f) sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
			else if (v is double db) sb.Append(db.ToString("R", CultureInfo.InvariantCulture));
			else if (v is int || v is uint || v is long || v is ulong || v is short || v is ushort || v is byte || v is sbyte || v is decimal)
				sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else WriteString(sb, v.ToString());
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}
	}
}
