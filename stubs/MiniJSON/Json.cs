// Stand-in for MiniJSON (the single-file JSON parser and writer) with the project's Json.AsyncParser addition; parsing is handed to System.Text.Json.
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
		/// <summary>Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, whole numbers long, other numbers double; bad input gives null.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				// Input nested more than 64 levels deep makes JsonDocument throw, so this stub
				// returns null for it, while MiniJSON's recursive parser sets no depth limit.
				using (var doc = JsonDocument.Parse(json.TrimStart('\uFEFF'), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
					return Convert(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var d = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
				return d;
			case JsonValueKind.Array:
				var l = new List<object>();
				foreach (var i in e.EnumerateArray()) l.Add(Convert(i));
				return l;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			case JsonValueKind.Number:
				long n;
				if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out n)) return n;
				return e.GetDouble();
			default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			var b = new StringBuilder();
			Write(b, obj);
			return b.ToString();
		}

		static void Write(StringBuilder b, object v)
		{
			if (v == null) b.Append("null");
			else if (v is string s) WriteString(b, s);
			else if (v is bool f) b.Append(f ? "true" : "false");
			else if (v is IList list) {
				b.Append('[');
				for (int i = 0; i < list.Count; i++) {
					if (i > 0) b.Append(',');
					Write(b, list[i]);
				}
				b.Append(']');
			} else if (v is IDictionary dict) {
				b.Append('{');
				bool first = true;
				foreach (DictionaryEntry kv in dict) {
					if (!first) b.Append(',');
					WriteString(b, kv.Key.ToString());
					b.Append(':');
					Write(b, kv.Value);
					first = false;
				}
				b.Append('}');
			} else if (v is char c) WriteString(b, c.ToString());
			else if (v is float fl) b.Append(fl.ToString("R", CultureInfo.InvariantCulture));
			else if (v is int || v is uint || v is long || v is sbyte || v is byte || v is short || v is ushort || v is ulong)
				b.Append(((IFormattable)v).ToString(null, CultureInfo.InvariantCulture));
			else if (v is double || v is decimal) b.Append(System.Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture));
			else WriteString(b, v.ToString());
		}

		static void WriteString(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': b.Append("\\\""); break;
				case '\\': b.Append("\\\\"); break;
				case '\b': b.Append("\\b"); break;
				case '\f': b.Append("\\f"); break;
				case '\n': b.Append("\\n"); break;
				case '\r': b.Append("\\r"); break;
				case '\t': b.Append("\\t"); break;
				default:
					if (c >= 32 && c <= 126) b.Append(c);
					else b.Append("\\u").Append(((int)c).ToString("x4"));
					break;
				}
			}
			b.Append('"');
		}

		public static class AsyncParser
		{
			/// <summary>Parses in one slice: the first MoveNext hands the result to onDone and ends.</summary>
			public static IEnumerator BeginParse(string json, Action<object> onDone, float sliceBudget)
			{
				onDone(Deserialize(json));
				yield break;
			}
		}
	}
}
