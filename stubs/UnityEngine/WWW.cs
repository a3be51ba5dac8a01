// Stand-in for the Unity 4 engine's WWW and WWWForm: real HTTP through HttpClient; $WWW_HOST_MAP (host=127.0.0.1:port,...) redirects host names.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
namespace UnityEngine
{
	public class WWWForm
	{
		List<string> mFields = new List<string>();
		public void AddField(string fieldName, string value) => mFields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", mFields));
	}

	public class WWW
	{
		static HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static List<Task> sPending = new List<Task>();
		Task mTask;
		byte[] mBytes;
		string mError;
		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		public WWW(string url, byte[] postData)
		{
			// Host names listed in WWW_HOST_MAP are redirected before sending, which Unity's WWW
			// does not do.
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, MapHost(url));
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				req.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			mTask = Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage r = await sClient.SendAsync(req))
					{
						byte[] b = await r.Content.ReadAsByteArrayAsync();
						if (!r.IsSuccessStatusCode) mError = (int)r.StatusCode + " " + r.ReasonPhrase;
						mBytes = b;
					}
				}
				catch (Exception e) { mError = (e.InnerException ?? e).Message; mBytes = new byte[0]; }
			});
			lock (sPending) sPending.Add(mTask);
		}
		static Uri MapHost(string url)
		{
			var b = new UriBuilder(url);
			foreach (string pair in (Environment.GetEnvironmentVariable("WWW_HOST_MAP") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Trim().Split('=');
				if (kv.Length != 2 || !string.Equals(kv[0], b.Host, StringComparison.OrdinalIgnoreCase)) continue;
				string[] hp = kv[1].Split(':');
				b.Host = hp[0];
				if (hp.Length > 1) b.Port = int.Parse(hp[1]);
			}
			return b.Uri;
		}
		internal static void WaitPending()
		{
			Task[] t;
			lock (sPending) { t = sPending.ToArray(); sPending.Clear(); }
			if (t.Length > 0) Task.WaitAll(t, TimeSpan.FromSeconds(30));
		}
		public bool isDone => mTask.IsCompleted;
		public string error => isDone ? mError : null;
		public string text => isDone && mBytes != null ? Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF') : "";
		/// <summary>
		/// Always a new 8 by 8 texture here, unlike Unity, which decodes the downloaded bytes into
		/// the texture.
		/// </summary>
		public Texture2D texture => new Texture2D(8, 8);
	}
}
