// Stand-in for Unity 4's WWW and WWWForm: the request completes in the constructor (file:// read; http:// through
// HttpClient, a POST of the form's fields or a GET), so isDone is true at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Fetches a URL synchronously, keeping the body bytes and any error text; text strips a
	/// leading byte-order mark, and assetBundle parses once only when no error was recorded.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly byte[] data = new byte[0];
		readonly string err;
		AssetBundle bundle;
		bool bundleRead;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("file://"))
				{
					string path = Uri.UnescapeDataString(url.Substring(7));
					if (File.Exists(path)) data = File.ReadAllBytes(path);
					else err = "Couldn't open file " + path;
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
				using (HttpResponseMessage res = client.SendAsync(req).GetAwaiter().GetResult())
				{
					data = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = "Couldn't connect to host (" + e.Message + ")";
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return true; } }
		public string error { get { return err; } }
		public byte[] bytes { get { return data; } }
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(data); return t; } }
		// The bundle's name is the file name without its extension (the loader's id).
		public AssetBundle assetBundle
		{
			get
			{
				if (!bundleRead && err == null) { bundleRead = true; bundle = AssetBundle.Parse(data, Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath)); }
				return bundle;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(data); }
		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}
}
