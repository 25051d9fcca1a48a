// Stand-in for MiniJSON (MiniJSON.Json): JSON text to Dictionary<string,object> / List<object> / string / int (long if larger) / double / bool / null, and back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not valid JSON, as MiniJSON does.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
			} catch (JsonException) { return null; }
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Read(p.Value);
				return d;
			case JsonValueKind.Array:
				List<object> l = new List<object>();
				foreach (JsonElement i in e.EnumerateArray()) l.Add(Read(i));
				return l;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number:
				if (e.TryGetInt32(out int n)) return n;
				if (e.TryGetInt64(out long ln)) return ln;
				return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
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
