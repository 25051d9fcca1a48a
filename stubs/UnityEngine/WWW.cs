// Stand-in for the engine's WWW and WWWForm (UnityEngine): real HTTP requests through System.Net.Http, finishing in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	// Fields are sent url-encoded, as the engine does for a form without files.
	public class WWWForm {
		readonly StringBuilder body = new StringBuilder();
		public void AddField(string fieldName, string value) {
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	// A GET (no post data) or POST request; isDone turns true when the answer or an error is in (a coroutine yielding it waits for that).
	// Response header names are upper-cased.
	public class WWW {
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		volatile bool done;
		string err;
		byte[] body = new byte[0];
		Dictionary<string, string> heads = new Dictionary<string, string>();
		public readonly string url;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			Dictionary<string, string> h = headers == null ? null : new Dictionary<string, string>(headers);
			Task.Run(() => Fetch(postData, h));
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? body : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return done ? heads : new Dictionary<string, string>(); } }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers) {
			try {
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers) {
						if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
						else if (req.Content != null) { req.Content.Headers.Remove("Content-Type"); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
					}
				using (HttpResponseMessage res = await client.SendAsync(req)) {
					body = await res.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> hs = new Dictionary<string, string>();
					hs["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
					// A header sent several times keeps its last value, as the engine's WWW did.
					foreach (var h in res.Headers) foreach (string val in h.Value) hs[h.Key.ToUpperInvariant()] = val;
					foreach (var h in res.Content.Headers) foreach (string val in h.Value) hs[h.Key.ToUpperInvariant()] = val;
					heads = hs;
					if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			} catch (Exception e) {
				err = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			done = true;
		}
	}
}
